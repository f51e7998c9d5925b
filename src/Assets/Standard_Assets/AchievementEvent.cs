/// <summary>
/// Sent by the AchievementTracker when an achievement progresses or unlocks.
/// </summary>
public class AchievementEvent
{
    public AchievementEvent(AchievementSpec spec, int progress, bool unlocked)
    {
        Spec = spec;
        Progress = progress;
        Unlocked = unlocked;
    }

    public AchievementSpec Spec { get; private set; }
    public int Progress { get; private set; }
    public bool Unlocked { get; private set; }
}
