using System;
using System.Collections.Generic;
using ClientSDK.Renrevel;

/// <summary>
/// Counts the game's events toward the achievements of the static data, records the progress in the player's
/// AchievementLog and tells the listeners (the game's UI, the social networks) of each unlock and each step of
/// an incremental achievement.
/// </summary>
public class AchievementTracker
{
    public static event AchievementEventHandler OnAchievementEvent;

    private StatCounter _stats = new StatCounter();

    public void HandleGameEvent(GameEvent e)
    {
        List<AchievementSpec> specs = DataCache.Find<AchievementSpec>();
        int[] lifeBefore = specs.ConvertAll(spec => _stats.LifeStats.Get(spec.Stat)).ToArray();

        _stats.HandleGameEvent(e);

        AchievementLog log = Account.Instance.PublicData.AchievementLog;
        for (int i = 0; i < specs.Count; i++)
        {
            AchievementSpec spec = specs[i];
            AchievementRecord record = log.GetRecord(spec.Id);
            if (record.Unlocked)
            {
                continue;
            }

            // Life-long counts add up over sessions; a game's or a move's count keeps its best.
            int progress = spec.Scope == StatCounter.Scope.GAME ? Math.Max(record.Progress, _stats.GameStats.Get(spec.Stat))
                : spec.Scope == StatCounter.Scope.MOVE ? Math.Max(record.Progress, _stats.MoveStats.Get(spec.Stat))
                : record.Progress + _stats.LifeStats.Get(spec.Stat) - lifeBefore[i];
            progress = Math.Min(progress, spec.Goal);
            if (progress == record.Progress)
            {
                continue;
            }

            record.Progress = progress;
            record.Unlocked = progress >= spec.Goal;

            if ((record.Unlocked || spec.Incremental) && OnAchievementEvent != null)
            {
                OnAchievementEvent(new AchievementEvent(spec, record.Progress, record.Unlocked));
            }
        }
    }
}
