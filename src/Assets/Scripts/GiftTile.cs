/*
 * Gift tile with no faction that never matches and can only be popped by a special effect or a
 * booster. Popping it gives the player 15 extra seconds on a timed level or 3 extra moves
 * otherwise, unless the game is paused.
 */
using UnityEngine;
using System.Collections;

public class GiftTile : Tile
{
    public GiftTile()
    {
    }

    public override bool HasFaction
    {
        get
        {
            return false;
        }
    }

    public override bool CanMatchWithType(TileType type)
    {
        return false;
    }

    public override bool IsPoppable(PopType popType)
    {
        return popType == PopType.SPECIAL || popType == PopType.BOOSTER;
    }
    
    public override IEnumerator ProcessPopSpecial(GameFaction popFaction, PopType popType, int depth)
    {
        Grid grid = Cell.Grid;

        // When it pops, increase time or move count...
        if (!grid.Game.IsPaused())
        {
            Constraints constraints = grid.Game.Constraints;
            // A level with a time limit gets seconds, and any other level gets moves.
            if (constraints.HasTimeConstraint)
            {
                grid.Game.AddEarnedTime(15);
            }
            else
            {
                grid.Game.AddEarnedMoves(3);
            }
        }

        yield break;
    }
}
