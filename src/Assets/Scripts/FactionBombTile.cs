/*
 * Faction bomb that pops every tile of one faction at once: after a short delay it takes the pop's
 * faction, or a random one when the pop has none. It asks the grid for every cell whose tile has
 * that faction and pops them all in parallel, waiting until all have finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FactionBombTile : SpecialTile
{
    public FactionBombTile()
    {
    }

    public override bool HasFaction
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// A SWAP pop does nothing, so swapping this bomb into place does not set it off.
    /// </summary>
    public override IEnumerator ProcessPopSpecial(GameFaction popFaction, PopType popType, int depth)
    {
        if (popType == PopType.SWAP)
        {
            yield break;
        }

        yield return new WaitForSeconds(.1f);

        // NONE means the pop carried no faction, so the grid picks one at random and a blast
        // always has a target faction.
        if (popFaction == GameFaction.NONE)
        {
            popFaction = Cell.Grid.RandomFaction();
        }

        GridCell[] factionCells = Cell.Grid.GetCellsByTileFaction(popFaction);
        List<IEnumerator> ops = new List<IEnumerator>();
        foreach (GridCell factionCell in factionCells)
        {
            // Each cell is popped as SPECIAL with the same depth, so the score multiplier does not
            // grow along this chain.
            ops.Add(factionCell.ProcessPop(popFaction, PopType.SPECIAL, depth));
        }

        yield return StartAndWaitForParallelExecution(ops);
    }

    /// <summary>
    /// With no faction, the sprite always shows frame 0 of the default animation.
    /// </summary>
    public override void UpdateAnimation()
    {
        Sprite.SetFrame(0, 0);
    }
}
