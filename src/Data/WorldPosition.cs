/// <summary>
/// A point on a quest map, as the quest data places markers and milestones.
/// </summary>
public class WorldPosition {
    public float X { get; set; }
    public float Y { get; set; }
}
