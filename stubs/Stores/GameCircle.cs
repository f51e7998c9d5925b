// Stand-in for Amazon GameCircle (AGSClient, profiles, achievements, leaderboards, Whispersync; outside library; no
// network): the service is ready once initialised, the local test player signs in, progress, scores and synced data
// are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AGSProfile
{
    public string alias;
    public string playerId;
}

public static class AGSClient
{
    static bool s_ready;

    public static event Action ServiceReadyEvent;
    public static event Action<string> ServiceNotReadyEvent;

    public static bool IsServiceReady() { return s_ready; }

    /// <summary>
    /// The flags are ignored and the service is ready at once, with no sign-in; the real client
    /// reports readiness or failure once it connects.
    /// </summary>
    public static void Init(bool supportsLeaderboards, bool supportsAchievements, bool supportsWhispersync)
    {
        s_ready = true;
        if (ServiceReadyEvent != null)
            ServiceReadyEvent();
    }
}

public static class AGSProfilesClient
{
    public static event Action<AGSProfile> PlayerAliasReceivedEvent;
    public static event Action<string> PlayerAliasFailedEvent;

    public static void RequestLocalPlayerProfile()
    {
        if (!AGSClient.IsServiceReady())
        {
            if (PlayerAliasFailedEvent != null)
                PlayerAliasFailedEvent("GameCircle is not initialised");
        }
        else if (PlayerAliasReceivedEvent != null)
            PlayerAliasReceivedEvent(new AGSProfile { alias = "TestPlayer", playerId = "amzn1.gc.local-test-player" });
    }
}

public static class AGSAchievementsClient
{
    static readonly Dictionary<string, float> s_progress = new Dictionary<string, float>();

    public static void UpdateAchievementProgress(string achievementId, float progress)
    {
        float old;
        if (!s_progress.TryGetValue(achievementId, out old) || progress > old)
            s_progress[achievementId] = progress;
    }

    /// <summary>
    /// Nothing is shown on screen; the progress is only written to the log.
    /// </summary>
    public static void ShowAchievementsOverlay()
    {
        Debug.Log("GameCircle achievements: " + string.Join(", ", s_progress.Select(p => p.Key + " " + p.Value + "%").ToArray()));
    }
}

public static class AGSLeaderboardsClient
{
    static readonly Dictionary<string, long> s_best = new Dictionary<string, long>();

    public static void SubmitScore(string leaderboardId, long score)
    {
        long old;
        if (!s_best.TryGetValue(leaderboardId, out old) || score > old)
            s_best[leaderboardId] = score;
    }
}

public static class AGSWhispersyncClient
{
    static readonly AGSGameDataMap s_data = new AGSGameDataMap();

    public static AGSGameDataMap GetGameData() { return s_data; }
}

public class AGSGameDataMap
{
    readonly Dictionary<string, AGSSyncableString> _strings = new Dictionary<string, AGSSyncableString>();

    public AGSSyncableString GetLatestString(string name)
    {
        AGSSyncableString s;
        if (!_strings.TryGetValue(name, out s))
            _strings[name] = s = new AGSSyncableString();
        return s;
    }
}

public class AGSSyncableString
{
    string _value;

    public void Set(string value) { _value = value; }

    public string GetValue() { return _value; }
}
