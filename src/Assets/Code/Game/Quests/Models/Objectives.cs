/*
 * Builds a level's objectives from its config and answers whether they are met. Cell-feature and
 * tile objectives are the primary goals; the score objective, built from the first score rank, is
 * always in AllObjectives but is primary only when no other objective exists. Immediate completion
 * checks tile and cell goals alone, while end completion also needs the score target.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Objectives
{
    public Objectives(ObjectiveConfig objectiveConfig, Grid grid, ScoreTracker scoreTracker)
    {
        ScoreObjective = new ScoreObjective(objectiveConfig.ScoreRanks[0], scoreTracker);

        var cellFeatures = new List<CellFeatureObjective>();
        if(objectiveConfig.ClearCells)
        {
            // Clearing cells always means removing all GOO on the grid, signalled by the -1
            // target.
            cellFeatures.Add(new CellFeatureObjective(grid, CellFeature.GOO, -1));
        }
        CellFeatureObjectives = cellFeatures.ToArray();

        var tiles = new List<TileObjective>();
        foreach(var tileConfig in objectiveConfig.TileCounts)
        {
            // Entries with a zero count are skipped; a -1 count becomes a clear-all tile
            // objective.
            if(tileConfig.Value != 0)
            {
                tiles.Add(new TileObjective(grid, tileConfig.Key.Type, tileConfig.Key.Faction, tileConfig.Value));
            }
        }
        TileObjectives = tiles.ToArray();

        var primary = new List<BaseObjective>();
        primary.AddRange(cellFeatures.ToArray());
        primary.AddRange(tiles.ToArray());
        if(primary.Count == 0)
        {
            primary.Add(ScoreObjective);
        }
        PrimaryObjectives = primary.ToArray();
        // The list is reused, so it is cleared and refilled with the score objective appended
        // last.
        primary.Clear();

        primary.AddRange(cellFeatures.ToArray());
        primary.AddRange(tiles.ToArray());
        primary.Add(ScoreObjective);
        AllObjectives = primary.ToArray();
    }

    public ScoreObjective ScoreObjective { get; private set; }
    public TileObjective[] TileObjectives { get; private set; }
    public bool HasTileObjectives
    {
        get { return TileObjectives != null && TileObjectives.Length > 0; }
    }
    public CellFeatureObjective[] CellFeatureObjectives { get; private set; }
    public bool HasCellFeatureObjectives
    {
        get { return CellFeatureObjectives != null && CellFeatureObjectives.Length > 0; }
    }
    public BaseObjective[] PrimaryObjectives { get; private set; }
    public BaseObjective[] AllObjectives { get; private set; }

    public bool HasImmediateObjectives
    {
        get { return TileObjectives.Length > 0 || CellFeatureObjectives.Length > 0; }
    }
    public bool AreImmediateObjectivesComplete
    {
        get
        {
            // With no tile or cell objectives this reports false rather than vacuously true, so a
            // score-only level never counts as immediately complete.
            if (TileObjectives.Length == 0 && CellFeatureObjectives.Length == 0)
                return false;

            foreach(var tileObjective in TileObjectives)
            {
                if(!tileObjective.IsComplete)
                {
                    return false;
                }
            }

            foreach (var cellObjective in CellFeatureObjectives)
            {
                if (!cellObjective.IsComplete)
                {
                    return false;
                }
            }

            return true;
        }
    }
    public bool AreEndObjectivesComplete
    {
        get
        {
            // Unlike the immediate check, this requires the score target and returns true when
            // only the score objective exists.
            if (!ScoreObjective.IsComplete)
            {
                return false;
            }

            foreach (var tileObjective in TileObjectives)
            {
                if (!tileObjective.IsComplete)
                {
                    return false;
                }
            }

            foreach (var cellObjective in CellFeatureObjectives)
            {
                if (!cellObjective.IsComplete)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public bool HasTileObjectiveOfType(TileType type)
    {
        // Matches on tile type alone, whatever the faction.
        foreach(var tileObjective in TileObjectives)
        {
            if(tileObjective.Type == type)
            {
                return true;
            }
        }

        return false;
    }
}
