/*
 * Base for objectives that read a grid, giving subclasses the grid and the account's game stat
 * counters.
 */
using UnityEngine;

public abstract class GridObjective : BaseObjective
{
    protected Grid _grid;
    public GridObjective(Grid grid)
    {
        _grid = grid;
    }

    protected StatData Stats
    {
        get { return Account.Instance.PrivateData.StatCounter.GameStats; }
    }
    public bool ClearAll { get; protected set; }
}
