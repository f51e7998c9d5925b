/*
 * Vertical bomb that, when popped by anything but a swap, pops its column upward and downward from
 * its own cell in parallel and waits for both.
 */
using UnityEngine;
using System.Collections;

public class VerticalBombTile : SpecialTile
{
    public VerticalBombTile()
    {
    }

    public override IEnumerator ProcessPopSpecial(GameFaction popFaction, PopType popType, int depth)
    {
        if (popType == PopType.SWAP)
        {
            yield break;
        }
        yield return StartAndWaitForParallelExecution( new IEnumerator[] {
            PopCellLine(GridDirection.UP, depth),
            PopCellLine(GridDirection.DOWN, depth)
        });
    }
}
