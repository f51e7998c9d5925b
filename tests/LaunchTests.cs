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
                // A plain launch asks for exactly these three levels in this order.
                Assert.Equal(new[] { "Launch", "Transition", "Login" }, game.LevelsAsked);
                Assert.True(StaticData.HasData);
                Assert.NotNull(DragonAcademyController.DragonConfig.GetDragonMetadata(DragonConfig.RED));
            }
        }

        // A downloaded data file kept from an earlier run that can't be read leaves that data empty, and the launch still
        // loads the rest and asks for login.
        [Fact]
        public void AStoredDownloadThatCantBeReadStillLetsTheLaunchLoad()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                game.Run();
                // A stored download that isn't gzip. The second game shares this data path, so it
                // finds the value at launch.
                ClientSDK.Utils.LocalStorage.Instance.StoreString("download_products", "not gzip");
                using (var again = new TestGame(buildLevels: true, dataPath: game.DataPath))
                {
                    again.Run();
                    Assert.Equal(new[] { "Launch", "Transition", "Login" }, again.LevelsAsked);
                    Assert.True(StaticData.HasData);
                }
            }
        }

        // The debug build's launch offers the modes; Playthrough, after the login, goes through Home into the levels' boards,
        // which start with no milestone and no error, the score bar showing the first star's target; the board's menu opens.
        [Fact]
        public void PlaythroughFromTheDebugMenuPlaysTheLevelsBoards()
        {
            using (var game = Playthrough(false))
            {
                GameController board = TestGame.Ready();
                // The debug launch asks for other levels first, so the comparison starts at Home.
                Assert.Equal(new[] { "Home", "Transition", "Playthrough", "Transition", "Game" }, game.LevelsAsked.SkipWhile(l => l != "Home"));
                Assert.Null(GameController.Milestone);
                // The target carries a color tag before the first star's score.
                Assert.Equal("[#000000]" + GameController.LevelConfig.Objectives.ScoreRanks[0], board.UI.Target.Text);
                // 70 880 is the board's menu at the top left.
                TestGame.Lines("wait 100\npress 70 880\nrelease\nwait 30\n", 200);
                Assert.Equal(GameController.LevelConfig.Description, Object.FindObjectOfType<MenuDropdownController>().CenteredTitleText.Text);
                Assert.Empty(Exceptions);
            }
        }

        // In Playthrough only the timed board (level 21 of "main") ends, as its time runs out (the AutoPlayer moving): its
        // result shows, and its button goes on to the next board, from the saved index.
        [Fact]
        public void APlaythroughsTimedBoardEndsWithItsResultAndGoesOnToTheNext()
        {
            using (Playthrough(true, 21))
            {
                TestGame.RunUntil(() => Object.FindObjectOfType<GameResultDialog>() != null, 5000);
                // 320 590 is the result's button to the next board.
                TestGame.Lines("wait 200\npress 320 590\nrelease\n", 300);
                // From saved index 21, the next board is main_022.
                TestGame.RunUntil(() => GameController.LevelConfig.Id == "main_022");
                Assert.Empty(Exceptions);
            }
        }

        /// <summary>
        /// xUnit builds a new instance per test, so the list starts empty in each.
        /// </summary>
        readonly List<string> Exceptions = new List<string>();

        // The debug build's Playthrough (from the saved index, if given), after the Login screen's Play.
        TestGame Playthrough(bool autoPlay, int? index = null)
        {
            Account.Reset();
            var game = new TestGame(buildLevels: true, debug: true, autoPlay: autoPlay);
            game.Run();
            // The index is saved before Playthrough is pressed, so Playthrough reads it.
            if (index != null) PlayerPrefs.SetInt("playthrough_index", index.Value);
            Assert.True(ChaosUnity.ProtoUI.ProtoUIManager.Press("Playthrough"));
            game.Run();
            // Only exceptions logged from the Login's Play onward are collected.
            Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) Exceptions.Add(text); });
            Object.FindObjectOfType<LoginController>().Play();
            return game;
        }
    }
}
