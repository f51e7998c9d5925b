/*
 * Records one found match: its faction, the cell it was found from, its axis, and the matched
 * cells in order. It reports the match's ends and length, and whether all its cells are still
 * unpopped.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileMatch
{
    public TileMatch(GameFaction faction, GridCell origin, GridAxis axis, List<GridCell> cells)
    {
        Faction = faction;
        Origin = origin;
        Axis = axis;
        Cells = cells;
    }

    public GameFaction Faction { get; private set; }
    public GridCell Origin { get; private set; }
    public GridAxis Axis { get; private set; }
    public List<GridCell> Cells { get; private set; }

    /// <summary>
    /// Assumes at least one cell; an empty list makes the List indexer throw.
    /// </summary>
    public GridCell FirstCell
    {
        get
        {
            return Cells[0];
        }
    }

    public GridCell LastCell
    {
        get
        {
            return Cells[Cells.Count - 1];
        }
    }

    public int Length
    {
        get
        {
            return Cells.Count;
        }
    }

    /// <summary>
    /// A match that overlaps any cell already popped, for example by an earlier match, is no longer
    /// poppable. An empty match counts as poppable.
    /// </summary>
    public bool IsPoppable
    {
        get
        {
            foreach (GridCell cell in Cells)
            {
                if (cell.IsPopped)
                {
                    return false;
                }
            }
            return true;
        }
    }

public override string ToString()
    {
        // The header is followed by the cell positions, separated by commas.
        string value = string.Format("[TileMatch: Faction={0}, Origin={1}, Axis={2}]:", Faction, Origin, Axis);
        string delim = string.Empty;
        foreach (GridCell cell in Cells)
        {
            value += delim + cell.GridPosition.ToString();
            delim = ", ";
        }
        return value;
    }
}
