/// <summary>
/// A level's limits as its data gives them: moves, seconds, and the time bombs' turns and minimum count.
/// </summary>
public class ConstraintConfig
{
    public int Moves { get; private set; }
    public int Seconds { get; private set; }
    public int TimeBombTurns { get; private set; }
    public int MinimumTimeBombs { get; private set; }
}
