using System.Collections.Generic;

/**
 Used to structure the guiding actions that should be performed when a specified
 move is reached.
 */
public class MoveGuideSet
{
	/// <summary>
	/// Compared for equality with MovesUsed; if several sets share a count, the first listed wins.
	/// </summary>
	public int MoveCount { get; set; }
    public Dictionary<string, Dictionary<string, object>> Guides { get; set; }
}
