/*
 * Time bomb tile with a faction. It matches like a special tile and shows a countdown that drops
 * by one after each move and stops at 0. Only a pop of type NONE sets off its blast, which pops
 * the active cells within radius 1 around it in parallel. Swap and neighbour pops cannot pop it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TimeBombTile : Tile
{
    public SpriteText CounterText;
    private int _counter;

    public TimeBombTile()
    {
    }

    /// <summary>
    /// The setter also updates the text on the tile, so every change to the count is shown.
    /// </summary>
    public int Counter
    {
        get
        {
            return _counter;
        }
        set
        {
            _counter = value;
            CounterText.Text = _counter.ToString();
        }
    }

    public override bool HasFaction
    {
        get
        {
            return true;
        }
    }

    public override bool CanMatchWithType(TileType type)
    {
        return
            type == TileType.NONE ||
            type == TileType.ABOMB ||
            type == TileType.BASIC ||
            type == TileType.FBOMB ||
            type == TileType.HBOMB ||
            type == TileType.VBOMB ||
            type == TileType.TIMEBOMB;
    }

    public override bool IsPoppable(PopType popType)
    {
        return
            popType == PopType.SPECIAL ||
            popType == PopType.NONE ||
            popType == PopType.BOOSTER;
    }

    /// <summary>
    /// Runs the base dragon-power countdown first, then lowers the counter and never takes it below
    /// 0. For example, 2 goes to 1, 0 and stays at 0.
    /// </summary>
    public override void OnPostMove()
    {
        base.OnPostMove();
        if (Counter > 0)
        {
            --Counter;
        }
        CounterText.Text = Counter.ToString();
    }

    /// <summary>
    /// SPECIAL and BOOSTER pops remove the tile without a blast. A NONE pop sets off the blast,
    /// which passes the pop's faction and depth to every cell in the 3×3 area.
    /// </summary>
    public override IEnumerator ProcessPopSpecial(GameFaction popFaction, PopType popType, int depth)
    {
        if (popType != PopType.NONE)
        {
            yield break;
        }
        GridCell[] areaCells = Cell.Grid.GetActiveAreaCells(Cell.GridPosition, 1);
        List<IEnumerator> ops = new List<IEnumerator>();
        foreach (GridCell areaCell in areaCells)
        {
            ops.Add(areaCell.ProcessPop(popFaction, PopType.SPECIAL, depth));
        }
        yield return StartAndWaitForParallelExecution(ops);
    }
}
