using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LaunchTests
    {
        [Fact]
        public void LaunchLoadsTheDataAndAsksForLogin()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                game.Run();
                Assert.Equal(new[] { "Launch", "Transition", "Login" }, game.LevelsAsked);
                Assert.True(StaticData.HasData);
                Assert.NotNull(DragonAcademyController.DragonConfig.GetDragonMetadata(DragonConfig.RED));
            }
        }

        // The debug build's launch offers the modes; Playthrough, after the login, goes through Home into the levels' boards,
        // which start with no milestone and no error, the score bar showing the first star's target.
        [Fact]
        public void PlaythroughFromTheDebugMenuPlaysTheLevelsBoards()
        {
            Account.Reset();
            using (var game = new TestGame(buildLevels: true, debug: true))
            {
                game.Run();
                Assert.True(ChaosUnity.ProtoUI.ProtoUIManager.Press("Playthrough"));
                game.Run();
                var exceptions = new List<string>();
                Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); });
                Object.FindObjectOfType<LoginController>().Play();
                GameController board = TestGame.Ready();
                Assert.Equal(new[] { "Home", "Transition", "Playthrough", "Transition", "Game" }, game.LevelsAsked.SkipWhile(l => l != "Home"));
                Assert.Null(GameController.Milestone);
                Assert.Empty(exceptions);
                Assert.Equal("[#000000]" + GameController.LevelConfig.Objectives.ScoreRanks[0], board.UI.Target.Text);
            }
        }
    }
}
