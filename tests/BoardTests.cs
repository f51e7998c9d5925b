/*
 * Plays boards through a fresh TestGame per test, built with its levels: LogIn taps the Login
 * screen's Play, a board is started, Lay replaces its tiles with a known pattern, and Swap drives
 * a move through the player's input lines at the cells' screen points. The checks then read the
 * grid, the move count, the score, the objectives and the result dialogs. Lay must run after the
 * board is ready and before the swap, and Record must be called before the swap to catch its
 * events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.TestGame;

namespace Tests
{
    public class BoardTests
    {
        // Logs in and plays the map's first board (main_001) as the map starts it.
        static GameController PlayFirstBoard(TestGame game)
        {
            LogIn(game);
            GameController.JumpToFirstBoard();
            return Ready();
        }

        // Plays a test level (tests/Levels) from the map's first milestone, as the map starts a milestone's level.
        static GameController PlayTestLevel(TestGame game, string name)
        {
            LogIn(game);
            return PlayLevel(name, QuestUtils.GetLastActiveMilestone());
        }

        static void LogIn(TestGame game)
        {
            game.Run();
            // The tap on the Login screen's Play leads toward the map; Run(3000) lets that play
            // out before any board is started.
            UnityEngine.Object.FindObjectsOfType<UIButton>().First(b => b.name == "PlayButton").Tap();
            game.Run(3000);
        }

        // The player's input lines: press on one cell, move onto the other, release.
        static void Swap(GameController game, GridCell from, GridCell to)
        {
            // Points are taken at the cell centres at the tile render order, so the input lands on
            // the tiles where a player would touch them.
            Vector3 a = Camera.main.WorldToScreenPoint(from.CenterWorldPosition(RenderOrder.TILE));
            Vector3 b = Camera.main.WorldToScreenPoint(to.CenterWorldPosition(RenderOrder.TILE));
            Player.Program.Run(new StringReader($"press {a.x} {a.y}\nmove {b.x} {b.y}\nrelease\n"), true, 3);
            // Waits until the move has settled (no more processing) or a dialog has paused the
            // game, so the checks see the board after its pops and falls.
            RunUntil(() => !game.IsProcessing() || game.IsPaused());
        }

        // Lays tiles over the board: rows from the top, R O G B V basic tiles, h v a red bombs, f a faction bomb; '.'
        // and cells beyond the rows take diagonal stripes of the five factions, which leave no match and no move.
        static void Lay(Grid grid, params string[] rows)
        {
            foreach (GridCell cell in grid.GetCells())
            {
                // Y counts up from the bottom, so rows[0] is the top row. With two rows, a cell at
                // Y 0 reads rows[1], Y 1 reads rows[0], and Y 2 gives row -1 and falls to '.'.
                int x = cell.GridPosition.X, row = rows.Length - 1 - cell.GridPosition.Y;
                char c = row >= 0 && row < rows.Length && x < rows[row].Length ? rows[row][x] : '.';
                // Filler faction by diagonal: at (3, 4), (3 + 4) % 5 = 2 gives 'G'.
                if (c == '.') c = "ROGBV"[(x + cell.GridPosition.Y) % 5];
                // A letter found in "hvaf" picks the bomb at that index; any other letter lays a
                // basic tile.
                TileType type = "hvaf".IndexOf(c) < 0 ? TileType.BASIC : new[] { TileType.HBOMB, TileType.VBOMB, TileType.ABOMB, TileType.FBOMB }["hvaf".IndexOf(c)];
                // The old tile is destroyed first, so each cell ends up holding only the laid
                // tile.
                cell.DestroyTile();
                // A basic tile's faction is its letter's index in "ROGBV"; bombs are always red.
                cell.Tile = grid.CreateTile(type, cell, type == TileType.BASIC ? (GameFaction)"ROGBV".IndexOf(c) : GameFaction.RED);
                cell.Tile.Show();
            }
        }

        /// <summary>
        /// A tile held from before a move counts as popped once it compares equal to null.
        /// </summary>
        static bool Gone(Tile tile) { return tile == null; }

        static string TextOf(string name) { return UnityEngine.Object.FindObjectsOfType<SpriteText>().First(t => t.name == name).Text; }

        // Once the dialog has popped in, the player's press and release on the named button.
        static void Tap(string name)
        {
            // The condition is never true, so this only runs out its limit of 60, letting the
            // dialog finish popping in.
            RunUntil(() => false, 60);
            Vector3 p = Camera.main.WorldToScreenPoint(GameObject.Find(name).transform.position);
            Player.Program.Run(new StringReader($"press {p.x} {p.y}\nrelease\n"), true, 2);
        }

        static List<GameEvent> Record(GameController game)
        {
            var events = new List<GameEvent>();
            // Only events raised after this call are caught, so it has to come before the swap.
            game.GameEventManager.AddGameEventHandler(events.Add);
            return events;
        }

        [Fact]
        public void ASwapFromTheMapsFirstBoardMatchesPopsFallsAndScores()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                GameController controller = PlayFirstBoard(game);
                Grid grid = controller.Grid;
                List<GridPosition> guided = controller._restrictedMovePositions;
                // Takes the lowest-placed available move. When the board restricts moves to guided
                // positions, both of the move's cells must be among them; a null list means any
                // move will do.
                PlayerMove move = grid.GetAvailableMoves().OrderBy(m => m.Cell1.GridPosition.Y)
                    .First(m => guided == null || guided.Contains(m.Cell1.GridPosition) && guided.Contains(m.Cell2.GridPosition));
                Tile[] swapped = { move.Cell1.Tile, move.Cell2.Tile };
                // Each tile's place before the swap. This needs every cell to hold a tile, or the
                // keys would repeat.
                Dictionary<Tile, GridPosition> before = grid.GetCells().ToDictionary(c => c.Tile, c => c.GridPosition);

                Swap(controller, move.Cell1, move.Cell2);

                Tile[] popped = before.Keys.Where(Gone).ToArray();
                Assert.True(popped.Length >= 3);
                Assert.Contains(swapped, Gone);
                Assert.All(grid.GetCells(), c => Assert.NotNull(c.Tile));
                // Picks the column of a popped tile that was not swapped and that column's lowest
                // popped row. Every surviving tile above it must now be lower: if (4, 2) popped, a
                // tile from (4, 5) ends below Y 5.
                int column = before[popped.First(t => !swapped.Contains(t))].X;
                int bottom = popped.Where(t => before[t].X == column && !swapped.Contains(t)).Min(t => before[t].Y);
                Assert.All(before.Keys.Where(t => !Gone(t) && before[t].X == column && before[t].Y > bottom && !swapped.Contains(t)),
                    t => Assert.True(t.Cell.GridPosition.Y < before[t].Y));
                Assert.Equal(1, controller.Constraints.MovesUsed);
                Assert.True(controller.ScoreTracker.Score > 0);
                // On this board the first primary objective follows the score.
                Assert.Equal(controller.ScoreTracker.Score, controller.Objectives.PrimaryObjectives[0].Current);
            }
        }

        // The rows below are the board's two bottom rows; each test but the first swaps (2, 1) down onto (2, 0).
        [Fact]
        public void AnIllegalSwapIsSwappedBackAndCostsNoMove()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                GameController controller = PlayTestLevel(game, "test_board");
                Grid grid = controller.Grid;
                Lay(grid, "OGRVROG", "RRGBVRO");
                // Here (5, 1) holds O and (5, 0) holds R. Swapped, neither tile makes a line of
                // three, so the board undoes the swap.
                Tile above = grid.GetCell(5, 1).Tile, below = grid.GetCell(5, 0).Tile;

                Swap(controller, grid.GetCell(5, 1), grid.GetCell(5, 0));

                Assert.Same(above, grid.GetCell(5, 1).Tile);
                Assert.Same(below, grid.GetCell(5, 0).Tile);
                Assert.Equal(0, controller.Constraints.MovesUsed);
                Assert.Equal(0, controller.ScoreTracker.Score);
            }
        }

        /// <summary>
        /// Swapping (2, 1)'s R down makes the bottom row RRRRVRO, four reds, which makes a vertical
        /// bomb; RRGRROO becomes RRRRROO, five reds, which makes a faction bomb.
        /// </summary>
        [Theory]
        [InlineData("RRGRVRO", "VBOMB")]
        [InlineData("RRGRROO", "FBOMB")]
        public void AMatchOfFourOrFiveMakesItsBomb(string bottom, string bomb)
        {
            using (var game = new TestGame(buildLevels: true))
            {
                GameController controller = PlayTestLevel(game, "test_board");
                Lay(controller.Grid, "OGRVROG", bottom);
                List<GameEvent> events = Record(controller);

                Swap(controller, controller.Grid.GetCell(2, 1), controller.Grid.GetCell(2, 0));

                Assert.Contains(events, e => e.Type == GameEventType.TILEMATCH && e.Properties.ContainsKey(bomb));
            }
        }

        [Theory]
        [InlineData("ORGvVRO", "column")]
        [InlineData("ORGhVRO", "row")]
        [InlineData("ORGaVRO", "area")]
        [InlineData("ROfBVRO", "faction")]
        public void EachBombPopsWhatItShould(string bottom, string reach)
        {
            using (var game = new TestGame(buildLevels: true))
            {
                GameController controller = PlayTestLevel(game, "test_board");
                Lay(controller.Grid, "OGRVROG", bottom);
                Grid grid = controller.Grid;
                // The swap exchanges (2, 0) and (2, 1), so the tile that the bomb reaches at (2,
                // y) is the one now at (2, 1 - y). For "row", (2, 0) reaches today's (2, 1).
                Tile[] reached = grid.GetCells().Where(c => Reaches(reach, c)).Select(c => c.GridPosition.X != 2 || c.GridPosition.Y > 1 ? c.Tile
                    : grid.GetCell(2, 1 - c.GridPosition.Y).Tile).ToArray();

                Swap(controller, grid.GetCell(2, 1), grid.GetCell(2, 0));

                Assert.All(reached, t => Assert.True(Gone(t)));
            }
        }

        // What a bomb at (3, 0) reaches: its column, its row, the area around it (and two cells further each way, as
        // far as the board goes), or, for the faction bomb swapped with a red tile, every red tile.
        static bool Reaches(string reach, GridCell cell)
        {
            int dx = Math.Abs(cell.GridPosition.X - 3), y = cell.GridPosition.Y;
            switch (reach)
            {
                case "column": return dx == 0;
                case "row": return y == 0;
                // The 3x3 square around (3, 0), cut at the bottom edge, plus the cells whose
                // distance is 2: (1, 0), (5, 0) and (3, 2). (4, 2) is left out, since 1 + 2 = 3.
                case "area": return dx <= 1 && y <= 1 || dx + y == 2;
                default: return cell.Tile.Faction == GameFaction.RED;
            }
        }

        [Fact]
        public void ClearingTheGooCountsTowardItsObjectiveAndReachingTheObjectivesWins()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                GameController controller = PlayTestLevel(game, "test_board");
                // The swap turns the bottom row into O R R R V, one match of three, which this
                // test takes to clear the level's one goo.
                Lay(controller.Grid, "OGRVROG", "ORGRVRO");
                BaseObjective goo = controller.Objectives.CellFeatureObjectives.Single();
                Assert.Equal("0/1", goo.ProgressString);

                Swap(controller, controller.Grid.GetCell(2, 1), controller.Grid.GetCell(2, 0));
                RunUntil(() => GameObject.Find("WinRetry") != null, 5000);

                // A met objective's progress carries a colour tag before its count.
                Assert.Equal("[#00FF00]1/1", goo.ProgressString);
                Assert.True(controller.IsGameOver());
                Assert.Null(GameObject.Find("EndGameButton"));
                Assert.StartsWith("LEVEL ", TextOf("ResultLabel"));
                Assert.Equal("NEXT", TextOf("ContinueText"));
            }
        }

        [Fact]
        public void RunningOutOfMovesLoses()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                GameController controller = PlayTestLevel(game, "test_board");
                // The swap makes R R R in the bottom row, a legal move that leaves the goo, after
                // which the board loses for running out of moves.
                Lay(controller.Grid, "OGRVROG", "RRGBVRO");

                Swap(controller, controller.Grid.GetCell(2, 1), controller.Grid.GetCell(2, 0));
                RunUntil(() => GameObject.Find("EndGameButton") != null, 5000);
                Assert.Equal("You ran out of moves!", TextOf("Title"));
                Tap("EndGameButton");
                RunUntil(() => GameObject.Find("EndButton") != null, 5000);

                Assert.True(controller.IsGameOver());
                Assert.Equal(0, controller.Objectives.CellFeatureObjectives.Single().Current);
                Assert.Equal("TOTAL SCORE:", TextOf("ResultLabel"));
                Assert.Equal("RETRY", TextOf("ContinueText"));
            }
        }

        [Fact]
        public void ABoardWithNoMoveLeftShuffles()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                GameController controller = PlayTestLevel(game, "test_shuffle");

                // test_shuffle starts with no move, so the board shuffles once on starting, and
                // that shuffle is the only score so far.
                Assert.Equal(DragonAcademyController.ScoreConfig.ScoreMap["SHUFFLE"], controller.ScoreTracker.Score);
                Assert.NotEmpty(controller.Grid.GetAvailableMoves());
            }
        }
    }
}
