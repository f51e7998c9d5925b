/*
 * Pops, in parallel, the grid's active area cells within 1 of this tile, plus the four cells two
 * steps away along each axis. Each of these pops uses the SPECIAL type at the same depth, and the
 * tile waits until all of them finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AreaBombTile : SpecialTile
{
	public AreaBombTile()
	{
	}

	public override IEnumerator ProcessPopSpecial(GameFaction popFaction, PopType popType, int depth)
	{
		// A pop caused by a swap does not set off the area.
		if (popType == PopType.SWAP)
		{
			yield break;
		}

		var areaCells = Cell.Grid.GetActiveAreaCells(Cell.GridPosition, 1);

		var ops = new List<IEnumerator>();

		foreach (var cell in areaCells)
        {
			ops.Add(cell.ProcessPop(popFaction, PopType.SPECIAL, depth));
        }

		var cornerCells = new List<GridCell>();

		// Null results from GetCell are skipped in the loop below, so the four outer cells may
		// contribute fewer than four pops.
		cornerCells.Add(Cell.Grid.GetCell(Cell.GridPosition.X - 2, Cell.GridPosition.Y));
		cornerCells.Add(Cell.Grid.GetCell(Cell.GridPosition.X, Cell.GridPosition.Y - 2));
		cornerCells.Add(Cell.Grid.GetCell(Cell.GridPosition.X + 2, Cell.GridPosition.Y));
		cornerCells.Add(Cell.Grid.GetCell(Cell.GridPosition.X, Cell.GridPosition.Y + 2));

		foreach (var cell in cornerCells)
		{
			if (cell != null)
			{
				ops.Add(cell.ProcessPop(popFaction, PopType.SPECIAL, depth));
			}
		}
		yield return StartAndWaitForParallelExecution(ops);
	}
}
