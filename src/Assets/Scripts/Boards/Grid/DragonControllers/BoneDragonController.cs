/*
 * Bone dragon power runs once per age step plus one, and each pass waits for the previous one to
 * end. A pass picks a random basic tile of the rune faction, plays the beam and burst, waits for
 * the shared delay, then pops every cell returned by the radius-1 area query around it, all at
 * once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BoneDragonController : DragonController
{
    public GameObject PowerTileEffectPrefab;

    public override GameFaction RuneFaction
    {
        get
        {
            return GameFaction.GREEN;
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

        // The faction comes from RuneFaction, which is GREEN here. A pass with no matching tile
        // does nothing.
        List<GridCell> matchingCells = new List<GridCell>(grid.GetCellsByTileTypeAndFaction(TileType.BASIC, RuneFaction));
        if (matchingCells.Count > 0)
        {
            GlobalAudio.Play(this.PowerAudioEffect);
            GridCell target = matchingCells[Utils.Random.Next(matchingCells.Count)];

            // create a beam that hits cell
            this.StartCoroutine(this.CreateLineEffect(grid, target));

            // create burst effect on the cell
            this.CreatePowerEffect(target.CenterWorldPosition(RenderOrder.EFFECTS));

            // delay while effects happen
            yield return new WaitForSeconds(DragonController.powerEffectDelay);


            // The cells come from the grid's active-area query at radius 1 around the target's
            // grid position, and every returned cell is popped with the rune faction.
            GridCell[] cells = grid.GetActiveAreaCells(target.GridPosition, 1);

            List<IEnumerator> ops = new List<IEnumerator>();
            foreach (GridCell cell in cells)
            {
                ops.Add(cell.ProcessPop(RuneFaction, PopType.SPECIAL));
            }

            yield return StartAndWaitForParallelExecution(ops, 0f, 0f);
        }

        yield return updatedCells.ToArray();

        yield break;
    }
}
