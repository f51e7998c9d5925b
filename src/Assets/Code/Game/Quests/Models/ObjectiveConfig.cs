using System.Collections.Generic;

/// <summary>
/// A level's goals as its data gives them: the scores for one, two and three stars, whether the goo
/// must be cleared, and how many tiles of each kind must be collected.
/// </summary>
public class ObjectiveConfig
{
    public ObjectiveConfig()
    {
        TileCounts = new KeyValuePair<TileConfig, int>[0];
    }

    public int[] ScoreRanks { get; private set; }
    public bool ClearCells { get; private set; }
    public KeyValuePair<TileConfig, int>[] TileCounts { get; private set; }

    public bool HasCharms()
    {
        foreach (var tileCount in TileCounts)
        {
            TileType type = tileCount.Key.Type;
            if (tileCount.Value != 0 && (type == TileType.CHARM || type == TileType.CHARM1 || type == TileType.CHARM2))
            {
                return true;
            }
        }
        return false;
    }
}
