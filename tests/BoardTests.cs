using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ClientSDK.Utils;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BoardTests
    {
        // Logs in and plays the map's first board (main_001) as the map starts it.
        static GameController PlayFirstBoard(TestGame game)
        {
            game.Run();
            UnityEngine.Object.FindObjectsOfType<UIButton>().First(b => b.name == "PlayButton").Tap();
            game.Run(3000);
            GameController.JumpToFirstBoard();
            return Ready();
        }

        // Plays a test level (tests/Levels) in the level editor's mode, as HomeController.StartLevel does.
        static GameController PlayTestLevel(TestGame game, string name, [CallerFilePath] string here = "")
        {
            game.Run();
            UnityEngine.Object.FindObjectsOfType<UIButton>().First(b => b.name == "PlayButton").Tap();
            game.Run(3000);
            DragonAcademyController.Mode = DragonAcademyController.ConfigMode.EDITOR;
            LevelConfig level = Json.GetObjectFromJson<LevelConfig>(File.ReadAllText(Path.Combine(Path.GetDirectoryName(here), "Levels", name + ".json")));
            GameController.StartGame(DragonAcademyController.ScoreConfig, level, new PlayerConfig(Account.Instance.PrivateData.CurrentDragon, new BoosterType[0]), null);
            return Ready();
        }

        static GameController Ready()
        {
            GameController game = null;
            RunUntil(() => (game = UnityEngine.Object.FindObjectOfType<GameController>()) != null && game.IsInitialized() && !game.IsProcessing());
            RunUntil(() => false, 3);
            return game;
        }

        static void RunUntil(Func<bool> done, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames && !done(); i++) Host.Frame();
        }

        // The player's input lines: press on one cell, move onto the other, release.
        static void Swap(GameController game, GridCell from, GridCell to)
        {
            Vector3 a = Camera.main.WorldToScreenPoint(from.CenterWorldPosition(RenderOrder.TILE));
            Vector3 b = Camera.main.WorldToScreenPoint(to.CenterWorldPosition(RenderOrder.TILE));
            Player.Program.Run(new StringReader($"press {a.x} {a.y}\nmove {b.x} {b.y}\nrelease\n"), true, 3);
            RunUntil(() => !game.IsProcessing() || game.IsPaused());
        }

        // Lays tiles over the board: rows from the top, R O G B V basic tiles, h v a red bombs, f a faction bomb; '.'
        // and cells beyond the rows take diagonal stripes of the five factions, which leave no match and no move.
        static void Lay(Grid grid, params string[] rows)
        {
            foreach (GridCell cell in grid.GetCells())
            {
                int x = cell.GridPosition.X, row = rows.Length - 1 - cell.GridPosition.Y;
                char c = row >= 0 && row < rows.Length && x < rows[row].Length ? rows[row][x] : '.';
                if (c == '.') c = "ROGBV"[(x + cell.GridPosition.Y) % 5];
                TileType type = "hvaf".IndexOf(c) < 0 ? TileType.BASIC : new[] { TileType.HBOMB, TileType.VBOMB, TileType.ABOMB, TileType.FBOMB }["hvaf".IndexOf(c)];
                cell.DestroyTile();
                cell.Tile = grid.CreateTile(type, cell, type == TileType.BASIC ? (GameFaction)"ROGBV".IndexOf(c) : GameFaction.RED);
                cell.Tile.Show();
            }
        }

        static bool Gone(Tile tile) { return tile == null; }

        [Fact]
        public void ASwapFromTheMapsFirstBoardMatchesPopsFallsAndScores()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                GameController controller = PlayFirstBoard(game);
                Grid grid = controller.Grid;
                PlayerMove move = grid.GetAvailableMoves().OrderBy(m => m.Cell1.GridPosition.Y).First();
                Tile[] swapped = { move.Cell1.Tile, move.Cell2.Tile };
                Dictionary<Tile, GridPosition> before = grid.GetCells().ToDictionary(c => c.Tile, c => c.GridPosition);

                Swap(controller, move.Cell1, move.Cell2);

                Tile[] popped = before.Keys.Where(Gone).ToArray();
                Assert.True(popped.Length >= 3);
                Assert.Contains(popped, t => before[t].Equals(move.Cell1.GridPosition) || before[t].Equals(move.Cell2.GridPosition));
                Assert.All(grid.GetCells(), c => Assert.NotNull(c.Tile));
                int column = before[popped[0]].X, bottom = popped.Where(t => before[t].X == column).Min(t => before[t].Y);
                Assert.All(before.Keys.Where(t => !Gone(t) && before[t].X == column && before[t].Y > bottom && !swapped.Contains(t)),
                    t => Assert.True(t.Cell.GridPosition.Y < before[t].Y));
                Assert.Equal(1, controller.Constraints.MovesUsed);
                Assert.True(controller.ScoreTracker.Score > 0);
                Assert.Equal(controller.ScoreTracker.Score, controller.Objectives.PrimaryObjectives[0].Current);
            }
        }
    }
}
