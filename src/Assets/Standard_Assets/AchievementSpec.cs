using ClientSDK.Renrevel;

/// <summary>
/// An achievement of the static data ("Achievements/achievements"): the stat it counts (a StatCounter key such as
/// "TILEPOP.BASIC") within a scope (one move, one game or the player's whole life) and the count that unlocks it.
/// </summary>
public class AchievementSpec : DataObject
{
    public static AchievementSpec GetSpec(string id)
    {
        return DataCache.Find<AchievementSpec>(id);
    }

    public string Id { get; private set; }
    public string Name { get; private set; }

    /// <summary>
    /// The Facebook story published when it unlocks; empty for a plain achievement.
    /// </summary>
    public string Story { get; private set; }

    public string Stat { get; private set; }
    public StatCounter.Scope Scope { get; private set; }
    public int Goal { get; private set; }

    /// <summary>
    /// Whether its progress is reported on the way to the goal, not only when it unlocks.
    /// </summary>
    public bool Incremental { get; private set; }
}
