/*
 * Counts cleared instances of one cell feature, either against a fixed target read from game stats
 * or against all present at construction.
 */
using UnityEngine;

public class CellFeatureObjective : GridObjective
{
    public CellFeatureObjective(Grid grid, CellFeature feature, int target) : base(grid)
    {
        Feature = feature;
        // A target of -1 means clear all, fixing Target at the current grid count.
        ClearAll = target == -1;
		string s = null;
		if (ClearAll)
		{
            Target = grid.GetCellFeatureCount(feature);
            s = "All";
        }
		else
		{
            Target = target;
            s = target.ToString();
        }

        Label = Utils.CellFeatureDisplayName(Feature, Target != 1);
        Description = "Clear " + s + " " + Label;
    }
    public CellFeature Feature { get; private set; }
    
    public override int Current
    {
        get
        {
            if(ClearAll)
            {
                // For example, 12 at start and 5 left gives 7.
                return Target - _grid.GetCellFeatureCount(Feature);
            }
            var key = StatCounter.CreateKey(GameEventType.CELLPOP, new object[] { Feature});
            return Stats.Get(key);
        }
    }
}
