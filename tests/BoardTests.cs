using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class BoardTests
    {
        static void RunUntil(Func<bool> done, int maxFrames = 5000)
        {
            for (int i = 0; i < maxFrames && !done(); i++) Host.Frame();
        }

        [Fact]
        public void Scratch()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                game.Run();
                UnityEngine.Object.FindObjectsOfType<UIButton>().First(b => b.name == "PlayButton").Tap();
                game.Run(3000);
                GameController.JumpToFirstBoard();
                GameController controller = null;
                RunUntil(() => (controller = UnityEngine.Object.FindObjectOfType<GameController>()) != null && controller.IsInitialized() && !controller.IsProcessing());
                Console.WriteLine("SCRATCH initialized " + controller?.IsInitialized() + " frames " + Host.FrameCount);
                PlayerMove move = controller.Grid.GetAvailableMoves()[0];
                Vector3 a = Camera.main.WorldToScreenPoint(move.Cell1.CenterWorldPosition(RenderOrder.TILE));
                Vector3 b = Camera.main.WorldToScreenPoint(move.Cell2.CenterWorldPosition(RenderOrder.TILE));
                Console.WriteLine("SCRATCH move " + move.Cell1.GridPosition.X + "," + move.Cell1.GridPosition.Y + " -> " + move.Cell2.GridPosition.X + "," + move.Cell2.GridPosition.Y + " screen " + a + " " + b + " score " + controller.ScoreTracker.Score);
                var f = typeof(GameController).GetField("_isTileSelected", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                var f2 = typeof(GameController).GetField("_tapSelectionEnabled", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                foreach (string line in new[] { "wait 1", "wait 1", $"press {a.x} {a.y}", $"move {b.x} {b.y}", "release", "wait 200" })
                {
                    Player.Program.Run(new System.IO.StringReader(line), true, 1);
                    Console.WriteLine("SCRATCH " + line + " sel " + f.GetValue(controller) + " tap " + f2.GetValue(controller) + " down " + Input.GetMouseButton(0) + " pos " + controller.Grid.ScreenToGridPosition(Input.mousePosition)?.X + " proc " + controller.IsProcessing() + " paused " + controller.IsPaused());
                }
                RunUntil(() => !controller.IsProcessing(), 2000);
                for (int i = 0; i < 30 && !controller.IsGameOver(); i++)
                {
                    RunUntil(() => !controller.IsProcessing() && !controller.IsPaused(), 3000);
                    PlayerMove[] ms = controller.Grid.GetAvailableMoves();
                    Console.WriteLine("SCRATCH moves left " + controller.Constraints.MovesRemaining + " avail " + ms.Length + " score " + controller.ScoreTracker.Score);
                    if (ms.Length > 0) controller.OnPlayerMove(ms[0]);
                    RunUntil(() => !controller.IsProcessing(), 3000);
                }
                RunUntil(() => false, 600);
                Console.WriteLine("SCRATCH after score " + controller.ScoreTracker.Score + " moves " + controller.Constraints.MovesUsed);
            }
        }
    }
}
