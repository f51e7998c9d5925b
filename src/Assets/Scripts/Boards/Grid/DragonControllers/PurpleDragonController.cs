/*
 * Purple dragon power runs once per age step plus one. Each pass targets a random violet basic
 * tile in the row with the largest Y. From there it melts downward through cells that are enabled
 * and not yet popped. Where the way down is blocked it spreads left and right, and each side keeps
 * going sideways until it can fall again. Every visited cell is recorded and popped, together with
 * the cells reached after it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PurpleDragonController : DragonController
{
    public GameObject PowerTileEffectPrefab;

    /// <summary>
    /// Nothing here sets this to true, so while it is false a cell's IsActive is not checked.
    /// </summary>
    bool _consideringActiveTiles = false;

    public override GameFaction RuneFaction
    {
        get
        {
            return GameFaction.VIOLET;
        }
    }

    public override IEnumerator ExecutePower(Grid grid, DragonAge age)
    {
        int iterations = 1 + (int)age;
        for (int i = 0; i < iterations; i++)
        {
            yield return StartAndWaitFor(ExecutePower(grid));
        }
    }

    protected IEnumerator ExecutePower(Grid grid)
    {
        List<GridCell> updatedCells = new List<GridCell>();

        List<GridCell> matchingCells = new List<GridCell>(grid.GetCellsByTileTypeAndFaction(TileType.BASIC, GameFaction.VIOLET));
        if (matchingCells.Count > 0)
        {
            GlobalAudio.Play(this.PowerAudioEffect);
            // The comparer returns -1 when x has the larger Y, so cells are sorted by descending
            // Y. For example, Y 5 comes before Y 2.
            matchingCells.Sort((x, y) =>
            {
                return x.GridPosition.Y == y.GridPosition.Y ? 0 : x.GridPosition.Y < y.GridPosition.Y ? 1 : -1;
            });

            // pick a cell with the top-most row
            int topRow = matchingCells[0].GridPosition.Y;
            List<GridCell> topRowCells = new List<GridCell>();
            foreach (GridCell cell in matchingCells)
            {
                if (cell.GridPosition.Y == topRow)
                {
                    topRowCells.Add(cell);
                }
            }

            // All cells that share that largest Y are candidates, and one is chosen at random.
            GridCell target = topRowCells[Utils.Random.Next(topRowCells.Count)];

            // create a beam that hits cell
            this.StartCoroutine(this.CreateLineEffect(grid, target));

            // create burst effect on the cell
            this.CreatePowerEffect(target.CenterWorldPosition(RenderOrder.EFFECTS));

            // delay while effects happen
            yield return new WaitForSeconds(DragonController.powerEffectDelay);

            // Starting with DOWN as the fallback allows sideways spreading the first time the way
            // down is blocked.
            yield return StartAndWaitFor(MeltDown(target, GameFaction.VIOLET, GridDirection.DOWN, updatedCells));
        }

        yield return updatedCells.ToArray();
    }

    /// <summary>
    /// backupDirection is DOWN when the cell was reached going down. On a sideways branch it is
    /// LEFT or RIGHT, and a blocked cell then keeps moving in that direction instead of splitting
    /// again.
    /// </summary>
    private IEnumerator MeltDown(GridCell cell, GameFaction faction, GridDirection backupDirection, List<GridCell> updatedCells)
    {
        List<IEnumerator> ops = new List<IEnumerator>();
        updatedCells.Add(cell);

        // melt tiles going down
        GridCell down = cell.GetNeighbor(GridDirection.DOWN);
        // A cell with no neighbor below does not spread sideways at all, so the melt ends there.
        if (down != null)
        {
            if ((!_consideringActiveTiles || down.IsActive) && down.IsEnabled && !down.IsPopped)
            {
                ops.Add(MeltDown(down, faction, GridDirection.DOWN, updatedCells));
            }
            else
            {
                // only expand left/right if we went down initially, else repeat in the direction we've been going
                if (backupDirection == GridDirection.DOWN)
                {
                    GridCell left = cell.GetNeighbor(GridDirection.LEFT);
                    if (left != null &&
                        (!_consideringActiveTiles || left.IsActive) && left.IsEnabled && !left.IsPopped)
                    {
                        ops.Add(MeltDown(left, faction, GridDirection.LEFT, updatedCells));
                    }

                    GridCell right = cell.GetNeighbor(GridDirection.RIGHT);
                    if (right != null &&
                        (!_consideringActiveTiles || right.IsActive) && right.IsEnabled && !right.IsPopped)
                    {
                        ops.Add(MeltDown(right, faction, GridDirection.RIGHT, updatedCells));
                    }
                }
                else
                {
                    GridCell next = cell.GetNeighbor(backupDirection);
                    if (next != null &&
                        (!_consideringActiveTiles || next.IsActive) && next.IsEnabled && !next.IsPopped)
                    {
                        ops.Add(MeltDown(next, faction, backupDirection, updatedCells));
                    }
                }
            }
        }

        // This cell's melt and the merged coroutines for the cells it reaches run together, so the
        // chain animates as a wave.
        yield return StartAndWaitForParallelExecution(0, 0.1f, MeltCell(cell, faction), ParallelMerge(ops));
    }

    /// <summary>
    /// Spawns the tile effect on the cell, then waits for its special pop.
    /// </summary>
    private IEnumerator MeltCell(GridCell cell, GameFaction faction)
    {
        this.CreateObject(this.PowerTileEffectPrefab, cell.gameObject, cell, RenderOrder.EFFECTS);
        yield return StartAndWaitFor(cell.ProcessPop(faction, PopType.SPECIAL));
    }
}
