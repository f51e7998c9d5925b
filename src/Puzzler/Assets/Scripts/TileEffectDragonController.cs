using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base for dragons whose power pops one random basic tile of RuneFaction. It then tags nearby
/// basic tiles with DragonPowerEffectState instead of popping them. Subclasses only supply
/// RuneFaction.
/// </summary>
public abstract class TileEffectDragonController : DragonController
{
    //======================================================================
    // IMPLEMENT THE ABSTRACT METHODS of DragonController
    //======================================================================
    public override IEnumerator ExecutePower(Grid grid, DragonAge age)
    {
        // Determine the level of the effect
        int powerLevel = 1 + (int)age;
        
        // The list of cells we're going to update
        List<GridCell> updatedCells = new List<GridCell>();

        // Find cells that have basic tiles and match the controller's faction filter
        GridCell[] matchingCells = grid.GetCellsByTileTypeAndFaction(TileType.BASIC, RuneFaction);
            
        // Found at least one cell we can pop
        if (matchingCells.Length > 0)
        {
            // Pick the cell to pop
            GridCell cell = matchingCells[Utils.Random.Next(matchingCells.Length)];

            // Create the line effect
            StartCoroutine(CreateLineEffect(grid, cell));

            // Create the power effect at the center cell
            CreatePowerEffect(cell.CenterWorldPosition(RenderOrder.EFFECTS));
            
            // Play the power sound effect
            GlobalAudio.Play(PowerAudioEffect);

            // Wait a bit until we pop the center cell
            yield return new WaitForSeconds(DragonController.powerEffectDelay);

            // Pop the center cell
            yield return StartAndWaitFor(cell.ProcessPop(RuneFaction, PopType.SPECIAL, 0));
            // Only the centre cell is reported as updated. Area tiles are tagged, not popped.
            updatedCells.Add(cell);

            // Get the cells within area of effect
            GridCell[] areaCells = grid.GetActiveAreaCells(cell.GridPosition, powerLevel);
            
            // powerLevel is 1 + age, so area size grows by one per age step.
            foreach(var areaCell in areaCells)
            {
                // Only basic tiles that are poppable by a match get the state. Other tiles in the
                // area are left unchanged.
                if (    areaCell.HasTile && 
                        areaCell.Tile.IsPoppable(PopType.MATCH) && 
                        areaCell.Tile.Type == TileType.BASIC)
                {
                    // Any state already on the tile is overwritten with this dragon's faction.
                    areaCell.Tile.DragonPowerEffectState = RuneFaction;
                }
            }
        }
        
        // Return the list of updated cells
        yield return updatedCells.ToArray();
        
        // Done!
    }
}
