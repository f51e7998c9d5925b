using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.TestGame;
using Object = UnityEngine.Object;

namespace Tests
{
    // Each test leaves no account in memory: its progress is not the next test's.
    public class ProgressTests : IDisposable
    {
        /// <summary>
        /// The admin theory may leave the build environment at PRODUCTION, so it is set back here
        /// along with the account.
        /// </summary>
        public void Dispose() { Account.Reset(); BuildConfig.ActiveEnvironment = BuildConfig.BuildEnvironment.DEVELOPMENT; }   // as the admin test found it

        // A new account on the map, as a fresh process has it.
        static TestGame AtMap()
        {
            // Reset before the game starts, so the account it loads is new even if another test
            // class ran first.
            Account.Reset();
            // The campaign book test closes its dialog through DialogManager.AnywhereClosesBtn,
            // which this turns on.
            DialogManager.EnableAnywhereCloses();
            var game = new TestGame(buildLevels: true);
            game.Run();
            // First throws if there is no PlayButton, so a missing button fails the test here
            // rather than in a later wait.
            Object.FindObjectsOfType<UIButton>().First(b => b.name == "PlayButton").Tap();
            RunUntil(() => Object.FindObjectOfType<MilestonePOI>() != null);
            // In the experiments' groups where quest 1's gate needs 4 stars and campaign "aqua" is bought.
            Account.Instance.PrivateData.AddToExperimentGroup("quest_stars", "control");
            Account.Instance.PrivateData.AddToExperimentGroup("campaign_access", "paid");
            // A condition that never holds just runs the game for the whole count: a fixed wait
            // for the map to settle after the groups change.
            RunUntil(() => false, 300);
            return game;
        }

        // Plays the one-move level (tests/Levels) as the given milestone, as the map starts it; wins or loses by its score
        // ranks, then goes on from the result dialog back to the map.
        static void Play(Milestone milestone, int[] ranks, bool won = true)
        {
            // ranks must fit in the level's ScoreRanks, or CopyTo throws. With 1, 2, 3 the one
            // move passes all three ranks (3 stars). With 1, 100000, 200000 it passes only the
            // first (1 star). From 100000 up it passes none, so the game is lost.
            GameController game = PlayLevel("test_win", milestone, level => ranks.CopyTo(level.Objectives.ScoreRanks, 0));
            game.OnPlayerMove(game.Grid.GetAvailableMoves().First());
            // A loss goes through two dialogs before the map, a win through one.
            foreach (string button in won ? new[] { "ContinueButton" } : new[] { "EndGameButton", "EndButton" }) Tap(button);
            RunUntil(() => Object.FindObjectOfType<MilestonePOI>() != null, 5000);
            RunUntil(() => false, 600);
        }

        // Once the dialog has popped in, a tap on its button of that name.
        static void Tap(string name)
        {
            // The button is found first, then 60 more frames let the dialog finish popping in
            // before the tap.
            RunUntil(() => GameObject.Find(name) != null, 5000);
            RunUntil(() => false, 60);
            GameObject.Find(name).GetComponent<AutoSpriteControlBase>().Tap();
        }

        /// <summary>
        /// Quest and index count from 0, so MilestoneAt(0, 0) is main_001, quest 1's first level.
        /// </summary>
        static Milestone MilestoneAt(int quest, int index) { return QuestUtils.GetMilestone("main", quest, index); }

        [Fact]
        public void AWonGameUnlocksTheNextMilestoneAndKeepsTheBestStars()
        {
            using (TestGame game = AtMap())
            {
                Play(MilestoneAt(0, 0), new[] { 1, 2, 3 });
                MilestoneResult result = QuestUtils.GetMilestoneResult(MilestoneAt(0, 0));
                Assert.Equal(3, result.StarsEarned);
                // Winning the first level makes the second the one the map starts from.
                Assert.Equal("main_002", QuestUtils.GetLastActiveMilestone().Id);
                Assert.Equal("Quests", game.LevelsAsked.Last());

                // A lower score wins again with 1 star. The 3 stars stay and the completion is
                // counted again. result is not fetched anew, so it is read as the live record.
                Play(MilestoneAt(0, 0), new[] { 1, 100000, 200000 });
                Assert.Equal(3, result.StarsEarned);
                Assert.Equal(2, result.CompletionCount);
            }
        }

        [Fact]
        public void ALostGameChangesNoProgress()
        {
            using (TestGame game = AtMap())
            {
                Play(MilestoneAt(0, 0), new[] { 100000, 200000, 300000 }, won: false);
                MilestoneResult result = QuestUtils.GetMilestoneResult(MilestoneAt(0, 0));
                // A loss counts the attempt and nothing else.
                Assert.Equal(1, result.AttemptCount);
                Assert.Equal(0, result.StarsEarned + result.CompletionCount);
                // The map still starts from the first level.
                Assert.Equal("main_001", QuestUtils.GetLastActiveMilestone().Id);
                Assert.Equal("Quests", game.LevelsAsked.Last());
            }
        }

        // The Book of Chapters (other campaigns) opens once the campaign's unlock level is won; 1 here, as the admin flag
        // sets it to 0, since campaign "main" has 4 levels.
        [Fact]
        public void TheCampaignBookUnlocksAtItsLevel()
        {
            // CAMPAIGNS_UNLOCK_LEVEL is static and outlives this test, so it is saved here and put
            // back in finally.
            int unlockLevel = QuestController.CAMPAIGNS_UNLOCK_LEVEL;
            try
            {
                QuestController.CAMPAIGNS_UNLOCK_LEVEL = 1;
                using (TestGame game = AtMap())
                {
                    QuestController quests = Object.FindObjectOfType<QuestController>();
                    // Before any win, the book shows its lock and not its key.
                    Assert.True(quests.CampaignLockIcon.activeSelf);
                    Assert.False(quests.CampaignKey.activeSelf);
                    quests.CampaignButton.Tap();
                    RunUntil(() => false, 60);
                    Assert.Contains("Find a key", Object.FindObjectOfType<ObjectiveModule>().DialogText.Text);
                    DialogManager.AnywhereClosesBtn.Tap();
                    Play(MilestoneAt(0, 0), new[] { 1, 2, 3 });
                    // The map is reloaded after a game, so the controller is found again.
                    quests = Object.FindObjectOfType<QuestController>();
                    Assert.True(quests.CampaignKey.activeSelf);
                    Assert.Contains("unlocked the [#FF0000]Book of Chapters", Object.FindObjectOfType<ObjectiveModule>().DialogText.Text);

                    // The book opens; campaign "aqua" must be bought, and the store answers unpaid: it stays locked.
                    quests.CampaignButton.Tap();
                    RunUntil(() => false, 60);
                    // First throws if the book has no "aqua" row.
                    Object.FindObjectsOfType<CampaignRow>().First(r => r.Data.Id == "aqua").RowButton.Tap();
                    Tap("GreenButton");
                    RunUntil(() => false, 300);
                    Assert.False(QuestUtils.GetCampaignHistory("aqua").IsUnlocked);
                    // The refused purchase leaves the player on campaign "main".
                    Assert.Equal("main", QuestController.CurrentCampaign.Id);
                }
            }
            finally { QuestController.CAMPAIGNS_UNLOCK_LEVEL = unlockLevel; }
        }

        // In the free group the book's "aqua" unlocks at a tap: its art is downloaded, its map opens and its board wears the art.
        [Fact]
        public void AFreeCampaignIsDownloadedFromTheBookAndThemesItsBoard()
        {
            int unlockLevel = QuestController.CAMPAIGNS_UNLOCK_LEVEL;
            try
            {
                QuestController.CAMPAIGNS_UNLOCK_LEVEL = 1;
                using (TestGame game = AtMap())
                {
                    // This replaces the "paid" group that AtMap put the account in.
                    Account.Instance.PrivateData.AddToExperimentGroup("campaign_access", "free");
                    Play(MilestoneAt(0, 0), new[] { 1, 2, 3 });
                    Object.FindObjectOfType<QuestController>().CampaignButton.Tap();
                    RunUntil(() => false, 60);
                    Object.FindObjectsOfType<CampaignRow>().First(r => r.Data.Id == "aqua").RowButton.Tap();
                    RunUntil(() => Object.FindObjectsOfType<MilestonePOI>().Any(poi => poi.Milestone?.Id == "aqua_001"), 5000);
                    Assert.Equal("aqua", QuestController.CurrentCampaign.Id);
                    PlayLevel("test_win", QuestController.CurrentCampaign.Quests[0].Milestones[0]);
                    GameUIController ui = Object.FindObjectOfType<GameUIController>();
                    // The art arrives by download, so this waits up to 600 frames for it.
                    RunUntil(() => ui.DefaultProgress.texture != null, 600);
                    Assert.NotNull(ui.DefaultGameboard.texture);
                }
            }
            finally
            {
                QuestController.CAMPAIGNS_UNLOCK_LEVEL = unlockLevel;
                // CurrentCampaign is static. Without this, later tests would start on "aqua".
                QuestController.CurrentCampaign = QuestUtils.GetCampaign("main");
            }
        }

        // Quest 1's gate needs 4 stars or 3 keys (diplomas); its first milestone was won with 1 star, then the second is
        // won with 1 or 3.
        [Theory]
        [InlineData(1, 2, QuestGateState.LOCKED)]
        [InlineData(3, 2, QuestGateState.STARS)]
        [InlineData(1, 3, QuestGateState.DIPLOMAS)]
        public void AGateOpensOnlyWithItsStarsOrKeys(int stars, int keys, QuestGateState gate)
        {
            using (AtMap())
            {
                MilestoneResult first = QuestUtils.GetMilestoneResult(MilestoneAt(0, 0));
                // 1 star on the first level, plus 1 or 3 on the second, makes 2 or 4 stars against
                // the gate's 4. With 2 stars the dialog asks for 4 - 2 = 2 more.
                first.CompletionCount = first.StarsEarned = 1;
                // Two keys stay under the gate's 3, and three reach it.
                for (int i = 0; i < keys; i++) QuestUtils.GetCampaignHistory("main").AddDiploma();
                Play(MilestoneAt(0, 1), stars == 3 ? new[] { 1, 2, 3 } : new[] { 1, 100000, 200000 });
                Assert.Equal(gate, QuestUtils.GetQuestHistory(QuestUtils.GetQuest(0)).GateState);
                // Quest 1's gate state decides whether quest 2 opens.
                Assert.Equal(gate != QuestGateState.LOCKED, QuestUtils.GetQuestHistory(QuestUtils.GetQuest(1)).IsUnlocked);
                if (gate == QuestGateState.LOCKED)
                    Assert.Equal("Need 2 more stars", Object.FindObjectOfType<UnlockLevelsDialog>().RedButtonSubText.Text);
            }
        }

        // Quest 3's Wobblin: its cage fills by thirds of the quest's 15 stars. Quests 1 and 2 and level 7 done (2 stars each,
        // as the admin dialog leaves them), level 8 won with 3 stars makes 5: a third.
        [Fact]
        public void TheQuestsWobblinCageFillsAsItsStarsAreEarned()
        {
            using (AtMap())
            {
                foreach (Quest q in QuestUtils.GetCampaign("main").Quests.Take(3))
                {
                    QuestUtils.GetQuestHistory(q).Unlock();
                    // The gates of the first two quests are opened as the admin does. Quest 3's
                    // gate is left as it is.
                    if (q.QuestIndex < 2) QuestUtils.GetQuestHistory(q).UnlockGate(QuestGateState.ADMIN);
                    foreach (Milestone m in q.Milestones.Where(m => m.CampaignLevelNumber < 8))
                        QuestUtils.GetMilestoneResult(m).CompletionCount = QuestUtils.GetMilestoneResult(m).StarsEarned = 2;
                }
                Play(MilestoneAt(2, 1), new[] { 1, 2, 3 });
                WoblinCage cage = Object.FindObjectOfType<WoblinCage>();
                Assert.Equal(WoblinTypes.GREEN_ARMORED, cage.Woblin.AnimatedFamiliar.name);
                // The cage's fill is its y scale, compared to 1/3 to three decimal places.
                Assert.Equal(1f / 3, cage.Jiggleable.transform.localScale.y, 3);
            }
        }

        // The map menu's Admin button shows only where the app's AdminFlags allow level skipping and the build config honours
        // them; its dialog's POI of level 4 completes levels 1-3 (2 stars each) and opens level 4.
        [Theory]
        [InlineData(BuildConfig.BuildEnvironment.DEVELOPMENT, true)]
        [InlineData(BuildConfig.BuildEnvironment.PRODUCTION, false)]
        public void TheAdminDialogSetsProgressWhereAdminFlagsAllowIt(BuildConfig.BuildEnvironment environment, bool allowed)
        {
            using (AtMap())
            {
                // The flag is always allowed here, so the environment alone decides whether the
                // button shows.
                DragonAcademyController.Instance.GetComponent<AdminFlags>().Flags = new[] { AdminFlags.LEVEL_SKIPPING };
                BuildConfig.ActiveEnvironment = environment;
                // Each dialog still up is animated out, with 60 frames between, until none is
                // current.
                for (BaseDialog d; (d = UIScript.CurrentDialog) != null; RunUntil(() => false, 60)) d.AnimateOut();   // greeting, level info
                MenuDropdownController menu = Object.FindObjectOfType<MenuDropdownController>();
                menu.GetComponent<UIButton>().Tap();
                RunUntil(() => false, 30);
                Assert.Equal(allowed, menu.AdminButton.gameObject.activeSelf);
                // In production the menu has no Admin button, so the test ends here.
                if (!allowed) return;
                menu.AdminButton.Tap();
                RunUntil(() => false, 60);
                // Index 3 is the POI of level 4, counting from 0.
                Object.FindObjectOfType<QuestAdminDialog>()._poiObjects[3].GetComponent<MilestonePOI>().Button.Tap();
                RunUntil(() => QuestController.LastGame == null, 100000);   // the map reloaded (its quest's map downloaded) has taken the admin's result
                Assert.Contains(Object.FindObjectsOfType<QuestScrollMap>(), m => m.name == "MOUNTAIN1(Clone)");
                // Levels 1 to 3 get 2 stars each, and level 4 is opened but still unplayed.
                Assert.Equal(new[] { 2, 2, 2, 0 }, new[] { MilestoneAt(0, 0), MilestoneAt(0, 1), MilestoneAt(1, 0), MilestoneAt(1, 1) }
                    .Select(m => QuestUtils.GetMilestoneResult(m).StarsEarned));
                Assert.Equal("main_004", QuestUtils.GetLastActiveMilestone().Id);
            }
        }

        // A tablet's map shows the quests beside the player's, from the maps' hi-res bundles: quest 2's MOUNTAIN1 is
        // downloaded and shown beside quest 1's map.
        [Fact]
        public void OnATabletTheMapDownloadsTheNextQuestsHiResMap()
        {
            // This calls TestGame's AtMap with a tablet-size screen, not this class's, so the
            // experiment groups are left as login set them.
            using (TestGame.AtMap((1920, 1080)))
            {
                RunUntil(() => Object.FindObjectsOfType<QuestScrollMap>().Length == 2, 100000);   // the fetching dialog stays 2 s
                // Names are sorted so the check doesn't depend on the order the objects are found
                // in.
                Assert.Equal(new[] { "FOREST1(Clone)", "MOUNTAIN1(Clone)" }, Object.FindObjectsOfType<QuestScrollMap>().Select(m => m.name).OrderBy(n => n));
            }
        }

        // The next quest's map is an external one (in the map manifest) that the asset server doesn't have.
        [Fact]
        public void AMapDownloadThatFailsLeavesTheMapUsable()
        {
            // The manifest is shared with every other test, so its shipped text is kept and
            // written back in finally.
            string manifest = Path.Combine(Host.ResourcesPath, "Config", "ExternalMapManifest.json"), shipped = File.ReadAllText(manifest);
            // MOUNTAIN1 is named as an external map.
            File.WriteAllText(manifest, "{ \"PrefabMap\": { \"MOUNTAIN1\": \"mountain1\" } }");
            try
            {
                using (AtMap())
                {
                    MilestoneResult first = QuestUtils.GetMilestoneResult(MilestoneAt(0, 0));
                    first.CompletionCount = first.StarsEarned = 1;
                    Play(MilestoneAt(0, 1), new[] { 1, 2, 3 });   // 4 stars open the gate
                    RunUntil(() => GameObject.Find("TryAgainButton") != null, 100000);   // the fetching dialog stays 2 s
                    Assert.StartsWith("Unable to download the next map.", GameObject.Find("FailText").GetComponent<SpriteText>().Text);
                    Tap("CloseButton");
                    RunUntil(() => false, 300);
                    Assert.True(QuestUtils.GetQuestHistory(QuestUtils.GetQuest(1)).IsUnlocked);
                    // The failed download leaves only quest 1's map on screen.
                    Assert.Equal(new[] { "FOREST1(Clone)" }, Object.FindObjectsOfType<QuestScrollMap>().Select(m => m.name));
                    // The map still answers a tap on a level.
                    Object.FindObjectsOfType<MilestonePOI>().First(p => p.Milestone.Id == "main_001").OnTap();
                    RunUntil(() => false, 60);
                    Assert.Equal("Level 1", Object.FindObjectOfType<LevelInfoDialog>().LevelId.Text);
                }
            }
            finally { File.WriteAllText(manifest, shipped); }
        }
    }
}
