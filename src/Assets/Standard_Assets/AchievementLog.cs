using System.Collections.Generic;

/// <summary>
/// The player's progress toward each achievement, kept in the public player state by achievement id.
/// </summary>
public class AchievementLog
{
    public AchievementLog()
    {
        Achievements = new Dictionary<string, AchievementRecord>();
    }

    public Dictionary<string, AchievementRecord> Achievements { get; set; }

    public AchievementRecord GetRecord(string id)
    {
        AchievementRecord record;
        if (!Achievements.TryGetValue(id, out record))
        {
            record = new AchievementRecord { Id = id };
            Achievements[id] = record;
        }
        return record;
    }
}

public class AchievementRecord
{
    public string Id { get; set; }
    public int Progress { get; set; }
    public bool Unlocked { get; set; }
}
