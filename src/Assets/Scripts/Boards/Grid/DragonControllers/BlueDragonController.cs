/*
 * Blue dragon power: one blue basic tile is chosen at random, hit with a beam and a burst, then
 * popped, and two lightning lines run from it in opposite directions. At each blue basic tile a
 * line reaches it may split in two, with a chance that grows with the dragon's age. Each line is a
 * recursive coroutine that strikes one cell and then queues the next step, so every branch runs in
 * parallel with the others.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlueDragonController : DragonController
{
    public GameObject PowerTileEffectPrefab;

    public override GameFaction RuneFaction
    {
        get
        {
            return GameFaction.BLUE;
        }
    }

    /// <summary>
    /// Nothing happens when no blue basic tile exists. The beam coroutine is started without
    /// waiting, so the burst and the delay overlap it.
    /// </summary>
    public override IEnumerator ExecutePower(Grid grid, DragonAge age)
    {
        List<GridCell> matchingCells = new List<GridCell>(grid.GetCellsByTileTypeAndFaction(TileType.BASIC, GameFaction.BLUE));
        if (matchingCells.Count > 0)
        {
            GlobalAudio.Play(this.PowerAudioEffect);
            GridCell cell = matchingCells[Utils.Random.Next(matchingCells.Count)];

            // create a beam that hits cell
            this.StartCoroutine(this.CreateLineEffect(grid, cell));

            // create burst effect on the cell
            this.CreatePowerEffect(cell.CenterWorldPosition(RenderOrder.EFFECTS));

            // delay while effects happen
            yield return new WaitForSeconds(DragonController.powerEffectDelay);

            // convert blue tile into strike
            int powerLevel = 1 + (int)age;
            yield return StartAndWaitFor(ThunderStrike(cell, GameFaction.BLUE, powerLevel));
        }
    }

    private IEnumerator ThunderStrike(GridCell cell, GameFaction faction, int powerLevel)
    {
        List<IEnumerator> ops = new List<IEnumerator>();

        // The chosen cell is popped alongside the two lines rather than before them.
        ops.Add(cell.ProcessPop(faction, PopType.SPECIAL)); // strike directly on the cell

        List<IEnumerator> dirOps = new List<IEnumerator>();

        // Next(4) casts 0 to 3 into a GridDirection; the second line takes the opposite of that
        // direction, so both lines lie on one axis.
        GridDirection dir = (GridDirection)Utils.Random.Next(4);
        dirOps.Add(ThunderStrikeLine(cell, faction, dir, powerLevel));
        dir = Grid.GetOppositeDirection(dir);
        dirOps.Add(ThunderStrikeLine(cell, faction, dir, powerLevel));

        ops.Add(ParallelMerge(dirOps, 0f, 0f));

        yield return StartAndWaitForParallelExecution(ops, 0f, 0.1f);
    }

    /// <summary>
    /// Each call moves one neighbor in the given direction and strikes that cell, so a line ends at
    /// the grid edge or at a cell that is already popped.
    /// </summary>
    private IEnumerator ThunderStrikeLine(GridCell cell, GameFaction faction, GridDirection direction, int powerLevel)
    {
        List<IEnumerator> ops = new List<IEnumerator>();

        GridCell curCell = cell.GetNeighbor(direction);
        if (curCell != null && !curCell.IsPopped)
        {
            ops.Add(this.StrikeCell(curCell, faction));

            // Next(100) is below 30 times powerLevel, so power level 1 splits 30% of the time, and
            // power level 4 or higher gives 120 or more and always splits.
            if (curCell.HasTile && curCell.Tile.Type == TileType.BASIC && curCell.Tile.Faction == faction && (Utils.Random.Next(100) < 30 * powerLevel))
            {
                List<IEnumerator> cellOps = new List<IEnumerator>();

                // Starting from the reverse of the travel direction, one CCW step gives one side
                // direction and two more CCW steps give the direction facing it, so with the four
                // directions picked above the split goes out perpendicular on both sides.
                GridDirection newDir = Grid.GetOppositeDirection(direction);
                newDir = Grid.GetNextDirection(newDir, Winding.CCW);

                cellOps.Add(ThunderStrikeLine(curCell, faction, newDir, powerLevel));
                newDir = Grid.GetNextDirection(newDir, Winding.CCW);
                newDir = Grid.GetNextDirection(newDir, Winding.CCW);
                cellOps.Add(ThunderStrikeLine(curCell, faction, newDir, powerLevel));

                ops.Add(ParallelMerge(cellOps, 0f, 0f));
            }
            else
            {
                // Without a split, the line carries on straight from this cell.
                ops.Add(ThunderStrikeLine(curCell, faction, direction, powerLevel));
            }
        }

        yield return StartAndWaitForParallelExecution(ops, 0f, 0.1f);
    }

    /// <summary>
    /// Spawns the tile effect on the cell, then waits for the cell's special pop.
    /// </summary>
    private IEnumerator StrikeCell(GridCell cell, GameFaction faction)
    {
        this.CreateObject(this.PowerTileEffectPrefab, cell.gameObject, cell, RenderOrder.EFFECTS);
        yield return StartAndWaitFor(cell.ProcessPop(faction, PopType.SPECIAL));
    }
}
