/*
 * Counts cleared tiles of one type, optionally of one faction, either against a fixed target read
 * from game stats or against all on the grid at construction.
 */
using UnityEngine;

public class TileObjective : GridObjective
{
    public TileObjective(Grid grid, TileType type, GameFaction faction, int target) : base(grid)
    {
        Type = type;
        Faction = faction;
        ClearAll = target == -1;
        string s = null;
        if (ClearAll)
        {
            Target = grid.GetTileCount(type, faction);
            s = "All";
        }
        else
        {
            Target = target;
            s = Target.ToString() ;
        }

        Label = Faction == GameFaction.NONE ? Utils.TileDisplayName(Type, Target != 1) :
            Utils.TileDisplayName(Type, Faction, Target != 1);
        // LOCK tiles are described as opened rather than cleared.
        Description = (Type == TileType.LOCK ? "Open " : "Clear ") + s + " " + Label;
    }
    public TileType Type { get; private set; }
    public GameFaction Faction { get; private set; }

    public override int Current
    {
        get
        {
            if (ClearAll)
            {
                // Progress is the starting count minus tiles still on the grid.
                return Target - _grid.GetTileCount(Type, Faction);
            }
            var key = StatCounter.CreateKey(GameEventType.TILEPOP, new object[] { Type });
            // With a faction the stat key includes it; GameFaction.NONE uses the type-only key.
            if(Faction != GameFaction.NONE)
            {
                key = StatCounter.CreateKey(GameEventType.TILEPOP, new object[] { Type, Faction });
            }
            return Stats.Get(key);
        }
    }
}
