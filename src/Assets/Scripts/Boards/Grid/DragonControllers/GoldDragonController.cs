/*
 * Gold dragon power runs once per age step plus one. Each pass picks a random orange basic tile
 * and pushes tiles outward along eight lines from it: four straight lines and four that zig-zag.
 * The tile swaps happen at once while the lines are being built. The queued coroutines then
 * animate the moves and pop tiles after the beam, burst and delay, and the centre tile is popped
 * last.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GoldDragonController : DragonController
{
    public GameObject PowerTileEffectPrefab;

    public override GameFaction RuneFaction
    {
        get
        {
            return GameFaction.ORANGE;
        }
    }

    public override IEnumerator ExecutePower(Grid grid, DragonAge age)
    {
        int iterations = 1 + (int)age;
        for (int i = 0; i < iterations; i++)
        {
            yield return StartAndWaitFor(ExecutePower(grid));
        }
    }

    protected IEnumerator ExecutePower(Grid grid)
    {
        List<GridCell> updatedCells = new List<GridCell>();

        GridCell[] matchingCells = grid.GetCellsByTileTypeAndFaction(TileType.BASIC, GameFaction.ORANGE);
        if (matchingCells.Length > 0)
        {
            GlobalAudio.Play(this.PowerAudioEffect);
            GridCell cell = matchingCells[Utils.Random.Next(matchingCells.Length)];

            GridCell curCell = null;

            List<IEnumerator> dirOps = new List<IEnumerator>();

            // The j == 0 pass builds the stepped lines: each step moves one cell in dir and then
            // to the next neighbor counter-clockwise. The j == 1 pass builds plain straight lines.
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    Tile tile = null;
                    List<IEnumerator> cellOps = new List<IEnumerator>();
                    GridDirection dir = (GridDirection)i;
                    curCell = cell.GetNeighbor(dir);

                    if (j == 0 && curCell != null)
                    {
                        curCell = curCell.GetNextNeighbor(dir, Winding.CCW);
                    }

                    do
                    {
                        // The carried tile starts as null, so the first cell is emptied and its
                        // tile is carried outward. For example, with tiles a, b and then an empty
                        // cell: the first cell gets null and a is carried, the second gets a and b
                        // is carried, the third gets b and nothing is carried, and the loop ends.
                        if (curCell != null && curCell.IsTileMovementAllowed && curCell.IsTileMatchable)
                        {
                            // swap - use temp tile to ensure that we're not counting a null for next pop
                            Tile tmp = curCell.Tile;
                            curCell.Tile = tile;
                            tile = tmp;

                            // A push animation is queued only when a tile was actually placed, not
                            // for the emptied first cell.
                            if (curCell.Tile != null)
                            {
                                cellOps.Add(PushCell(grid, curCell));
                            }

                            updatedCells.Add(curCell);
                        }
                        else
                        {
                            // When the line hits the edge or a cell that cannot take the tile, the
                            // carried tile is popped instead of being placed.
                            if (tile != null)
                            {
                                cellOps.Add(tile.ProcessPop(GameFaction.ORANGE, PopType.SPECIAL));
                            }
                            break;
                        }

                        curCell = curCell.GetNeighbor(dir);

                        if (j == 0 && curCell != null)
                        {
                            curCell = curCell.GetNextNeighbor(dir, Winding.CCW);
                        }
                    } while (tile != null);

                    // Each line becomes one merged coroutine, and all eight run in parallel after
                    // the delay.
                    dirOps.Add(ParallelMerge(cellOps, 0f, 0.05f));
                }
            }

            // create a beam that hits cell
            this.StartCoroutine(this.CreateLineEffect(grid, cell));

            // create burst effect on the cell
            this.CreatePowerEffect(cell.CenterWorldPosition(RenderOrder.EFFECTS));

            // delay while effects happen
            yield return new WaitForSeconds(DragonController.powerEffectDelay);

            yield return StartAndWaitForParallelExecution(dirOps, 0f, 0f);

            // The centre tile is popped only after every line has finished.
            yield return StartAndWaitFor(cell.ProcessPop(GameFaction.ORANGE, PopType.SPECIAL));
        }

        yield return updatedCells.ToArray();

        yield break;
    }

    /// <summary>
    /// Spawns the tile effect, then waits while the grid moves the cell's new tile to the cell's
    /// position.
    /// </summary>
    private IEnumerator PushCell(Grid grid, GridCell cell)
    {
        this.CreateObject(this.PowerTileEffectPrefab, cell.gameObject, cell, RenderOrder.EFFECTS);

        yield return StartAndWaitFor(grid.MoveTileToCellPosition(cell, RenderOrder.TILE));
    }
}
