/*
 * Key tile with no faction that never matches and pops only through a SWAP pop.
 */
using UnityEngine;

public class KeyTile : Tile
{
    public KeyTile()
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
        return popType == PopType.SWAP;
    }
}
