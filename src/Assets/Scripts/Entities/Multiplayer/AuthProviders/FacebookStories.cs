using System.Collections.Generic;
using ClientSDK.Utils;
using Facebook;

/// <summary>
/// Publishes the game's Open Graph stories on the player's Facebook timeline: a level played, friends' scores beaten
/// and the achievements that come with a story.
/// </summary>
public static class FacebookStories
{
    private const string OBJECT_URL = "http://assets.portal-host.example/10/html/{0}/{1}.html";

    /// <summary>
    /// The Facebook ids of the friends whose score on the level the player has beaten, with their scores.
    /// </summary>
    public static Dictionary<string, int> FriendScores { get; set; }

    /// <summary>
    /// Publishes that the player beat the friends whose scores are below this score; false when there was none to tell.
    /// </summary>
    public static bool BeatScores(LevelConfig level, int score)
    {
        List<string> beaten = new List<string>();
        if (FriendScores != null)
        {
            foreach (KeyValuePair<string, int> pair in FriendScores)
            {
                if (pair.Value < score)
                {
                    beaten.Add(pair.Key);
                }
            }
        }

        return beaten.Count > 0 && Publish("beat", "level", "levels", level.Id,
            new Dictionary<string, string> { { "tags", string.Join(",", beaten.ToArray()) } });
    }

    public static void Play(string levelId)
    {
        Publish("play", "level", "levels", levelId, new Dictionary<string, string>());
    }

    /// <summary>
    /// Publishes the achievement's story (the spec's Story names the story's action).
    /// </summary>
    public static void Achieve(AchievementSpec spec)
    {
        Publish(spec.Story, "achievement", "achievements", spec.Id, new Dictionary<string, string>());
    }

    private static bool Publish(string action, string objectType, string folder, string id, Dictionary<string, string> form)
    {
        if (!FB.IsLoggedIn)
        {
            return false;
        }

        form[objectType] = string.Format(OBJECT_URL, folder, id);
        FB.API("/me/dragonacademy:" + action, HttpMethod.POST,
            delegate(FBResult response)
            {
                if (!string.IsNullOrEmpty(response.Error))
                {
                    Logger.LogError("FB story " + action + " error: " + response.Error);
                }
                else
                {
                    Logger.Log("FB story " + action + " published: " + response.Text);
                }
            },
            form);
        return true;
    }
}
