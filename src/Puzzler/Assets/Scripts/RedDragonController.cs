using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Red dragon power. It pops one random red basic tile, then spreads fire to its neighbours. The
/// spread is random and grows with the dragon's age.
/// </summary>
public class RedDragonController : DragonController
{
    // Serialized Fields
    public GameObject PowerTileEffectPrefab;

    // Power FIELDS/PROPERTIES
    public override GameFaction RuneFaction { get { return GameFaction.RED; } }

    //======================================================================
    // IMPLEMENT THE ABSTRACT METHODS of DragonController
    //======================================================================
    public override IEnumerator ExecutePower(Grid grid, DragonAge age)
    {
        // The list of cells we're going to update
        List<GridCell> updatedCells = new List<GridCell>();

        // Find cells that have basic tiles and match the controller's faction filter
        GridCell[] matchingCells = grid.GetCellsByTileTypeAndFaction(TileType.BASIC, RuneFaction);
            
        // Found at least one cell we can pop
        if (matchingCells.Length > 0)
        {
            // Play the power sound effect
            GlobalAudio.Play(PowerAudioEffect);

            // Determine the level of the effect
            int powerLevel = 1 + (int)age;
                
            // Choose the center cell to pop
            GridCell cell = matchingCells[Utils.Random.Next(matchingCells.Length)];

            // Create the line effect
            StartCoroutine(CreateLineEffect(grid, cell));

            // Create the power effect at the center cell
            CreatePowerEffect(cell.CenterWorldPosition(RenderOrder.EFFECTS));
            // Wait a bit until we pop the center cell
            yield return new WaitForSeconds(DragonController.powerEffectDelay);

            // Pop the center cell
            yield return StartAndWaitFor(cell.ProcessPop(RuneFaction, PopType.SPECIAL, 0));

            // Setup some parallel executions
            List<IEnumerator> wildFireOps = new List<IEnumerator>();
            
            // Pop all neighbors
            foreach (var neighbor in cell.GetNeighbors())
            {
                // Every direct neighbour of the centre gets a WildFire attempt with no Spread
                // roll. WildFire itself drops null or unpoppable cells.
                wildFireOps.Add(WildFire(neighbor, RuneFaction, updatedCells, powerLevel));
            }
            // Execute them all in parallel
            yield return StartAndWaitForParallelExecution(wildFireOps, 0f, 0f);
        }
        
        // Return the list of updated cells
        yield return updatedCells.ToArray();
        
        // Done!
    }
    /// <summary>
    /// Chance in percent that fire spreads from a tile of the given faction. Next(100) yields
    /// 0..99. Red tiles use 35 + 17.5 * level, so level 1 gives about 53% and level 4 gives 105,
    /// which always spreads. Other factions use 20 + 12.5 * level, so level 2 gives 45%.
    /// </summary>
    private bool Spread(GameFaction faction, int powerLevel)
    {
        return Utils.Random.Next(100) < (faction == GameFaction.RED ? 
            35f + (17.5f*powerLevel) : 
            20f + (12.5f*powerLevel));
    }

    /// <summary>
    /// Pops one cell, then starts a parallel WildFire on each poppable neighbour that wins a Spread
    /// roll. tileFaction is read before the pop, so the odds follow the faction the tile had before
    /// it was popped.
    /// </summary>
    private IEnumerator WildFire(GridCell cell, GameFaction faction, List<GridCell> updatedCells, int powerLevel)
    {
        // Skip bogus cells and cells that don't have a poppable tile into it
        if (cell == null || !cell.HasTile || !cell.Tile.IsPoppable(PopType.SPECIAL))
            yield break;

        // Some temp variables
        GameFaction tileFaction = cell.Tile.HasFaction ? cell.Tile.Faction : GameFaction.NONE;

        // Create the effect
        ScriptUtils.CreateObject(this, PowerTileEffectPrefab, cell.gameObject, cell, RenderOrder.EFFECTS);

        // Process this cell
        yield return StartAndWaitFor(cell.ProcessPop(faction, PopType.SPECIAL, 0));
        updatedCells.Add(cell);
        
        // Setup some parallel executions
        List<IEnumerator> wildFireOps = new List<IEnumerator>();

        // Recursivley pop neighbors
        foreach (var neighbor in cell.GetNeighbors())
        {
            if (neighbor != null && neighbor.HasTile && neighbor.Tile.IsPoppable(PopType.SPECIAL) && Spread(tileFaction, powerLevel) )
            {
                // The caster's faction is passed on unchanged, so every pop in the chain is done
                // as RuneFaction. Only the spread odds use the popped tile's own faction.
                wildFireOps.Add(WildFire(neighbor, faction, updatedCells, powerLevel));
            }
        }
        // Execute them all in parallel
        yield return StartAndWaitForParallelExecution(wildFireOps, 0.01f, 0f);
    }
}
