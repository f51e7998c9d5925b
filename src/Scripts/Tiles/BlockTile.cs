/*
 * A factionless tile that never matches and pops only from neighbor or booster pops.
 */
using UnityEngine;

public class BlockTile : Tile
{
	public BlockTile()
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
		return popType == PopType.NEIGHBOR || popType == PopType.BOOSTER;
	}
}
