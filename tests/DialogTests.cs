using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClientSDK.Renrevel;
using UnityEngine;
using Xunit;
using static Tests.TestGame;
using Object = UnityEngine.Object;

namespace Tests
{
    // The dialogs of the map and the board, each control pressed as the player does: a press and a release at its place on
    // the screen. Each test leaves no account in memory, nor its board's last game, which the next map would show.
    public class DialogTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of this class for each test and disposes it afterwards, so
        /// this runs after every test, passed or failed.
        /// </summary>
        public void Dispose() { Account.Reset(); QuestController.LastGame = null; }

        // A new player on the map, its dialogs closed by a tap anywhere, as a fresh process has them.
        static TestGame Map()
        {
            DialogManager.EnableAnywhereCloses();
            return AtMap();
        }

        // Once the named control shows and its dialog has popped in, the player's press and release on it.
        static void Press(string name)
        {
            // The control may take a while to appear, so the wait for it is long.
            RunUntil(() => GameObject.Find(name) != null, 5000);
            // A condition that never holds runs all 60 frames, so the pop-in has ended before the
            // position is read. A control read mid-animation would be pressed at the wrong place.
            RunUntil(() => false, 60);
            // Unity's screen points start at the bottom left, the same origin the scripted presses
            // use.
            Vector3 p = Camera.main.WorldToScreenPoint(GameObject.Find(name).transform.position);
            Lines($"press {p.x} {p.y}\nrelease\nwait 30\n");
        }

        // The map's greeting, then the milestone at the given place, each pressed once it shows, until its level info is open.
        static void OpenLevelInfo(string milestone)
        {
            // Each round presses whatever is on top: the greeting's middle while it shows,
            // otherwise the milestone. After 8 rounds it returns whatever the state, so the
            // callers' asserts decide.
            for (int i = 0; i < 8; i++)
            {
                RunUntil(() => false, 60);
                // A level info that is open behind the greeting still needs the greeting closed
                // first, so both conditions must hold.
                if (Object.FindObjectOfType<GuideBasicDialog>() == null && Object.FindObjectOfType<LevelInfoDialog>() != null) break;
                Lines($"press {(Object.FindObjectOfType<GuideBasicDialog>() != null ? "320 480" : milestone)}\nrelease\nwait 30\n");
            }
        }

        static GameController Board() { return PlayLevel("test_board", QuestUtils.GetLastActiveMilestone()); }

        // The board of level 13 of "main", from which its hammer shows (level 12 won), the account owning these hammers.
        static GameController HammerBoard(int hammers)
        {
            foreach (Quest q in QuestUtils.GetCampaign("main").Quests.Take(4)) QuestUtils.GetQuestHistory(q).Unlock();
            QuestUtils.GetMilestoneResult(QuestUtils.GetMilestone("main", 3, 0)).CompletionCount = 1;
            // This sets the dictionary entry directly; Hammers() reads it back through
            // GetBoosterCount.
            Account.Instance.PrivateData.Boosters[BoosterType.HAMMER] = hammers;
            return PlayLevel("test_win", QuestUtils.GetLastActiveMilestone());
        }

        static int Hammers() { return Account.Instance.PrivateData.GetBoosterCount(BoosterType.HAMMER); }

        // Connect on the Login screen connects a new player to Facebook; a won game's result then shows the level's
        // leaderboard (Invite, with no friend on it) and NEXT goes back to the map.
        [Fact]
        public void AConnectedPlayersWonGameShowsTheLeaderboardAndNextGoesToTheMap()
        {
            // This test builds its own game to start at Login, so it does what Map() would do
            // before the launch.
            Account.Reset();
            DialogManager.EnableAnywhereCloses();
            using (var game = new TestGame(buildLevels: true))
            {
                game.Run();
                Press("ConnectButton");
                RunUntil(() => Object.FindObjectOfType<MilestonePOI>() != null);
                Assert.True(ChaosSocial.Instance.IsConnected(ProviderType.FACEBOOK));
                GameController board = PlayLevel("test_win", QuestUtils.GetLastActiveMilestone());
                // A single move ends test_win, and the result and its leaderboard follow.
                board.OnPlayerMove(board.Grid.GetAvailableMoves().First());
                RunUntil(() => Object.FindObjectOfType<LevelLeaderboards>() != null, 5000);
                Assert.Equal("Invite", Object.FindObjectOfType<LevelLeaderboards>().FacebookButtonText.Text);
                Press("ContinueButton");
                RunUntil(() => game.LevelsAsked.Last() == "Quests");
                Assert.Equal("Quests", game.LevelsAsked.Last());
            }
        }

        // A lost game's RETRY opens the level's info on the board, and its Play starts the level again.
        [Fact]
        public void RetryAfterALostGameOpensTheLevelInfoAndPlaysAgain()
        {
            using (TestGame game = Map())
            {
                // Raising the score ranks to 100000/200000/300000 makes the same single move fall
                // short, so the game is lost. CopyTo overwrites the first three entries and throws
                // if ScoreRanks holds fewer than three.
                GameController board = PlayLevel("test_win", QuestUtils.GetLastActiveMilestone(), level => new[] { 100000, 200000, 300000 }.CopyTo(level.Objectives.ScoreRanks, 0));
                board.OnPlayerMove(board.Grid.GetAvailableMoves().First());
                // EndGameButton ends the lost game, ContinueButton is its RETRY, and PlayButton is
                // on the level info it opens.
                Press("EndGameButton");
                Press("ContinueButton");
                Press("PlayButton");
                // The first board and the replay each ask for "Game" once, so two means the level
                // started again.
                RunUntil(() => game.LevelsAsked.Count(l => l == "Game") == 2);
                Assert.Equal(2, game.LevelsAsked.Count(l => l == "Game"));
            }
        }

        // The board menu's Back asks first and pauses the game: Cancel plays on, Exit leaves the board for the map.
        [Fact]
        public void TheBoardMenusBackAsksFirstThenExitLeavesForTheMap()
        {
            using (TestGame game = Map())
            {
                GameController board = Board();
                Press("Menu");
                Press("BackButton");
                Assert.True(board.IsPaused());
                Press("CancelButton");
                Assert.False(board.IsPaused());
                // The second round goes through Back again, this time to Exit.
                Press("Menu");
                Press("BackButton");
                Press("ExitButton");
                RunUntil(() => game.LevelsAsked.Last() == "Quests");
                Assert.Equal("Quests", game.LevelsAsked.Last());
            }
        }

        // The board menu's Help pauses the game for three examples in turn; Next on the last closes it and play goes on.
        [Fact]
        public void HowToPlayShowsItsThreeExamplesAndPlayGoesOn()
        {
            using (Map())
            {
                GameController board = Board();
                Press("Menu");
                Press("HelpButton");
                // This is the same dialog for all three examples; it is read once and kept.
                HowToPlayDialog dialog = Object.FindObjectOfType<HowToPlayDialog>();
                var examples = new List<string>();
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(board.IsPaused());
                    examples.Add(dialog.SubtitleText.Text);
                    Press("NextButton");
                }
                // Three distinct subtitles show that each Next moved to a new example rather than
                // repeating one.
                Assert.Equal(3, examples.Distinct().Count());
                // Unity's overloaded == makes a destroyed object compare null, which Assert.Null
                // on the reference would not see.
                Assert.True(dialog == null);
                Assert.False(board.IsPaused());
            }
        }

        // With no life left, a milestone's Play offers lives instead of the board (README's inputs); Buy goes to the store.
        [Fact]
        public void WithNoLifeLeftPlayOffersLivesToBuy()
        {
            using (TestGame game = Map())
            {
                // One ExpendLife per life of the maximum leaves none.
                for (int i = 0; i < PrivatePlayerState.MAX_LIVES; i++) Account.Instance.PrivateData.ExpendLife();
                // The middle press closes the greeting and 200 480 is the first milestone. The
                // last press reaches its Play.
                Lines("wait 30\npress 320 480\nrelease\nwait 30\npress 200 480\nrelease\nwait 60\npress 320 480\nrelease\nwait 60\n");
                Assert.Equal("Out Of Lives!", Object.FindObjectOfType<OutOfLivesDialog>().HeaderText.Text);
                Press("BuyButton");
                Assert.Equal("Extra Lives", Object.FindObjectOfType<ItemUnlockDialog>().Title.Text);
                // No "Game" request shows that the board never loaded.
                Assert.DoesNotContain("Game", game.LevelsAsked);
            }
        }

        // The phone's back key closes the open dialog: the level info goes without starting its level, and its milestone
        // opens it again.
        [Fact]
        public void TheBackKeyClosesTheLevelInfoWithoutPlaying()
        {
            using (TestGame game = Map())
            {
                OpenLevelInfo("200 480");
                // The app root takes a back press 500 ms of real time (DateTime) after it started or took the last one.
                for (DateTime until = DateTime.Now.AddSeconds(2); DateTime.Now < until && Object.FindObjectOfType<LevelInfoDialog>() != null;) Lines("back\nwait 10\n");
                RunUntil(() => false, 60);
                Assert.Null(Object.FindObjectOfType<LevelInfoDialog>());
                // The same milestone press opens the first level's info again.
                Lines("press 200 480\nrelease\nwait 60\n");
                Assert.Equal("Level 1", Object.FindObjectOfType<LevelInfoDialog>().LevelId.Text);
                Assert.DoesNotContain("Game", game.LevelsAsked);
            }
        }

        // The dragon at the bottom left, pressed once its power bar is full, uses its power: the bar is spent, tiles pop and
        // no move is used.
        [Fact]
        public void TheDragonWithAFullPowerBarUsesItsPower()
        {
            using (Map())
            {
                GameController board = PlayLevel("test_win", QuestUtils.GetLastActiveMilestone());
                // The bar must be full for the press to use the power.
                board.FillDragonPower();
                // Tiles are taken before the press; afterwards some of these same references
                // compare null.
                Tile[] tiles = board.Grid.GetCells().Select(c => c.Tile).ToArray();
                // 120 90 is the dragon at the bottom left.
                Lines("press 120 90\nrelease\nwait 30\n");
                // Popping and refilling run for some frames, so the checks wait until the board
                // stops processing.
                RunUntil(() => !board.IsProcessing());
                Assert.Equal(0, board.DragonPower);
                Assert.Contains(tiles, t => t == null);
                Assert.Equal(0, board.Constraints.MovesUsed);
            }
        }

        // The hammer pressed, then a cell: the cell's tile is smashed and the account has one hammer fewer.
        [Fact]
        public void TheHammerSmashesTheTappedCellsTile()
        {
            using (Map())
            {
                GameController board = HammerBoard(2);
                // 180 550 in the script below is this cell's place on the screen.
                Tile tile = board.Grid.GetCell(1, 4).Tile;
                // 420 90 is the hammer.
                Lines("press 420 90\nrelease\nwait 30\npress 180 550\nrelease\nwait 30\n");
                RunUntil(() => !board.IsProcessing());
                Assert.True(tile == null);
                // The account started with 2 hammers, so one smash leaves 1.
                Assert.Equal(1, Hammers());
            }
        }

        // With no hammer owned, the hammer offers them from the store; Buy goes to the store, which answers unpaid.
        [Fact]
        public void WithNoHammerTheHammerOffersThemAndUnpaidGrantsNone()
        {
            using (Map())
            {
                GameController board = HammerBoard(0);
                Lines("press 420 90\nrelease\n");
                RunUntil(() => Object.FindObjectOfType<ItemUnlockDialog>() != null);
                ItemUnlockDialog offer = Object.FindObjectOfType<ItemUnlockDialog>();
                // With ?. a dialog that never showed fails this assert instead of throwing.
                Assert.Equal("Runic Hammer", offer?.Title.Text);
                // 320 380 is Buy; the store's unpaid answer keeps the offer open with the error.
                Lines("wait 60\npress 320 380\nrelease\nwait 60\n");
                Assert.Equal("We were unable to complete your purchase. Please try again later.", offer.Subtitle.Text);
                // The same place pressed again closes the offer, and play must not stay paused.
                Lines("press 320 380\nrelease\nwait 30\n");
                Assert.Equal(0, Hammers());
                Assert.False(board.IsPaused());
            }
        }

        // Winning level 11 of "main" unlocks Emma, the green dragon, and the unlock dialog says so before the result.
        [Fact]
        public void WinningLevelElevenUnlocksTheGreenDragon()
        {
            using (Map())
            {
                // A milestone of the first one's quest and index, set to 11, without moving the
                // account's progress.
                Milestone first = QuestUtils.GetLastActiveMilestone(), eleventh = new Milestone();
                eleventh.Init(first.Quest, first.MilestoneIndex);
                eleventh.Init(11);
                GameController board = PlayLevel("test_win", eleventh);
                board.OnPlayerMove(board.Grid.GetAvailableMoves().First());
                RunUntil(() => Object.FindObjectOfType<UnlockDragonDialog>() != null, 5000);
                Assert.Equal("Emma has joined you!", Object.FindObjectOfType<UnlockDragonDialog>().Subtitle.Text);
                Assert.True(Account.Instance.PrivateData.HasDragon("green"));
                // Closing the unlock dialog is what lets the result show.
                Press("GreenButton");
                RunUntil(() => Object.FindObjectOfType<GameResultDialog>() != null, 5000);
                Assert.Null(Object.FindObjectOfType<UnlockDragonDialog>());
            }
        }

        // Outside "main" the level info shows the dragon's buttons: the dragon select goes through the dragons (Next) to
        // Emma, owned, and Use makes her the player's dragon; the level info opens again with her. The next test is in "main".
        [Fact]
        public void TheLevelInfosDragonButtonPicksAnotherDragon()
        {
            using (Map())
            {
                Account.Instance.PrivateData.UnlockDragon("green");
                Campaign aqua = DataCache.Find<Campaign>("aqua");
                QuestUtils.GetCampaignHistory(aqua).Unlock();
                SceneTransition.SwitchCampaign(aqua);   // as the Book of Chapters does
                try
                {
                    RunUntil(() => Object.FindObjectsOfType<MilestonePOI>().Any(poi => poi.Milestone?.Id == "aqua_001"));
                    OpenLevelInfo("320 480");
                    Press("DragonButton");
                    DragonSelectDialog select = Object.FindObjectOfType<DragonSelectDialog>();
                    // The select writes her name with a color tag, and the level info writes it
                    // without one. At most 7 Nexts; if she is never reached, the asserts below
                    // fail.
                    for (int i = 0; i < 7 && select.DragonName.Text != "[#38B729]Emma"; i++) Press("NextArrow");
                    Press("GreenButton");
                    RunUntil(() => Object.FindObjectOfType<LevelInfoDialog>() != null);
                    Assert.Equal("green", Account.Instance.PrivateData.CurrentDragon.DragonId);
                    Assert.Equal("Emma", Object.FindObjectOfType<LevelInfoDialog>().DragonName.Text);
                }
                finally { QuestController.CurrentCampaign = DataCache.Find<Campaign>("main"); }
            }
        }
    }
}
