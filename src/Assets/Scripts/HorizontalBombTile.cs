/*
 * Horizontal bomb that, when popped by anything but a swap, pops its row leftward and rightward
 * from its own cell in parallel and waits for both.
 */
using UnityEngine;
using System.Collections;

public class HorizontalBombTile : SpecialTile
{
    public HorizontalBombTile()
    {
    }

    public override IEnumerator ProcessPopSpecial(GameFaction popFaction, PopType popType, int depth)
    {
        if (popType == PopType.SWAP)
        {
            yield break;
        }

        yield return StartAndWaitForParallelExecution( new IEnumerator[] {
            PopCellLine(GridDirection.LEFT, depth),
            PopCellLine(GridDirection.RIGHT, depth)
        });
    }
}
