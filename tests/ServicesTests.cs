using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidPlugins;
using ClientSDK.Renrevel;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ServicesTests
    {
        // A board's events reach the achievement tracker and the stat counter that GameController joins to them.
        [Fact]
        public void GameEventsUnlockAnAchievementAtItsThreshold()
        {
            using (TestGame.AtMap())
            {
                GameController board = TestGame.PlayLevel("test_win", QuestUtils.GetLastActiveMilestone());
                AchievementRecord record = Account.Instance.PublicData.AchievementLog.GetRecord("bomb_maker");
                for (int i = 1; i <= 3; i++)
                {
                    Assert.False(record.Unlocked);
                    board.GameEventManager.FireEvent(new GameEvent(GameEventType.TILEMATCH, new Dictionary<string, int> { { "ABOMB", 1 } }));   // as the grid's T-match
                }
                Assert.True(record.Unlocked);
                Assert.Equal(3, Account.Instance.PrivateData.StatCounter.LifeStats.Get(GameEventType.TILEMATCH, "ABOMB"));
            }
        }

        // A won board's start and end reach the server as analytics events, the end with the game's score.
        [Fact]
        public void ABoardsAnalyticsEventsReachTheServer()
        {
            using (TestGame.AtMap())
            {
                GameController board = TestGame.PlayLevel("test_win", QuestUtils.GetLastActiveMilestone());
                board.OnPlayerMove(board.Grid.GetAvailableMoves().First());
                Func<string, JObject> sent = name => Player.Program.Server.Events.FirstOrDefault(e => (string)e["Event"] == name);
                TestGame.RunUntil(() => sent("level_ended") != null);
                Assert.NotNull(sent("level_started"));
                Assert.Equal(board.ScoreTracker.Score, (int)sent("level_ended")["Properties"]["score"]);
                Assert.True((bool)sent("level_ended")["Properties"]["success"]);
            }
        }

        // Login puts the account in a group of each experiment; a non-dynamic experiment keeps the account's saved group
        // while the data still has it, and gives a new one of the data's groups when not.
        [Fact]
        public void AnExperimentKeepsAnAccountInItsGroup()
        {
            using (TestGame.AtMap())
            {
                var groups = Account.Instance.PrivateData.ExperimentGroups;
                string other = groups["iAd"] == "control" ? "ad_tip" : "control";
                groups["iAd"] = other;
                Assert.Equal(other, ExperimentManager.GetExperimentGroup("iAd", IAPInterface.AppStore.APPLE, Account.Instance).Id);
                groups["iAd"] = "removed";
                string group = ExperimentManager.GetExperimentGroup("iAd", IAPInterface.AppStore.APPLE, Account.Instance).Id;
                Assert.Contains(group, new[] { "control", "ad_tip" });
                Assert.Equal(group, groups["iAd"]);
            }
        }

        [Fact]
        public void ANewUserGetsTheDailyNotificationsScheduled()
        {
            LocalNotificationManager.Scheduled.Clear();
            using (TestGame.AtMap())
            {
                Assert.Equal(Enumerable.Range(1, 7), LocalNotificationManager.Scheduled.Select(n => n.Id).OrderBy(id => id));
                Assert.InRange((LocalNotificationManager.Scheduled.First(n => n.Id == 7).FireAtUtc - DateTime.UtcNow).TotalDays, 6.9, 7.1);
            }
        }

        [Fact]
        public void TheMessageOfTheDayShowsOnce()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                game.Run();   // the data the server sends names its image on the asset server, at the server's port
                MOTDManager motd = MOTDManager.Instance;
                game.Run();
                int shown = 0;
                for (int i = 0; i < 3; i++)
                {
                    motd.StartCoroutine(motd.DisplayMOTD());
                    game.Run(50);
                    MOTDDialog dialog = UnityEngine.Object.FindObjectOfType<MOTDDialog>();
                    if (dialog != null) { shown++; dialog.OnClose(); }
                    game.Run();
                }
                Assert.Equal(1, shown);
            }
        }

        // The app quitting sends what analytics has tracked since the last level change (the settings' puns toggle).
        [Fact]
        public void QuittingSendsTheLastAnalyticsBatch()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                game.Run();
                OpenSettings(game).PunCheckbox.Tap();
                TestGame.RunUntil(() => false, 1);
                Func<bool> sent = () => Player.Program.Server.Events.Any(e => (string)e["Event"] == "click");
                Assert.False(sent());
                Player.Program.Quit();
                Assert.True(sent());
            }
        }

        // A player past the first quest registers for push on the map: the account keeps GCM's registration id.
        [Fact]
        public void APlayerPastTheFirstQuestRegistersForPush()
        {
            Assert.Equal(new[] { "googleplay:gcm-" + SystemInfo.deviceUniqueIdentifier }, DeviceIdsPastTheFirstQuest());
        }

        // An Amazon build (its build settings say so) runs on an Amazon device, which has no GCM: it registers with ADM.
        [Fact]
        public void OnAnAmazonBuildAPlayerPastTheFirstQuestRegistersWithADM()
        {
            string resources = Host.ResourcesPath, amazon = Path.Combine(Path.GetTempPath(), "da-amazon-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(amazon, Path.GetRelativePath(resources, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            File.WriteAllText(Path.Combine(amazon, "Config", "ChaosBuildSettings.json"), "{\"BuildVersion\": \"1.0.0\", \"IsAmazonBuild\": true}");
            Host.ResourcesPath = amazon;
            try { Assert.Equal(new[] { "amazon:adm-" + SystemInfo.deviceUniqueIdentifier }, DeviceIdsPastTheFirstQuest()); }
            finally
            {
                Host.ResourcesPath = resources;
                Directory.Delete(amazon, true);
            }
        }

        // The account's device ids once a player past the first quest reaches the map.
        static List<string> DeviceIdsPastTheFirstQuest()
        {
            using (TestGame game = TestGame.AtMap())
            {
                QuestUtils.GetQuestHistory(QuestUtils.GetQuest(1)).Unlock();   // as the admin dialog opens a quest
                Account.SaveLocal(true);
                Account.Reset();
                Player.Program.Start(game.DataPath, false, false, 0);
                TestGame.RunUntil(() => UnityEngine.Object.FindObjectOfType<LevelInfoDialog>() != null, 100000);   // on quest 2's map, downloaded
                return Account.Instance.DeviceIds;
            }
        }

        // The settings dialog's puns choice outlives a restart.
        [Fact]
        public void SettingsAreKeptAcrossARestart()
        {
            using (var game = new TestGame(buildLevels: true))
            {
                game.Run();
                SettingsDialog dialog = OpenSettings(game);
                Assert.Equal("Puns: Eggnabled", dialog.PunText.Text);
                dialog.PunCheckbox.Tap();
                dialog.CloseButton.Tap();
                game.Run();
                Player.Program.Start(game.DataPath, false, false, 0);
                game.Run();
                Assert.Equal("Puns: Disabled", OpenSettings(game).PunText.Text);
            }
        }

        // The map's menu: its Sound and Music buttons turn them off, their icons showing the choice, and it outlives a restart.
        [Fact]
        public void TheMenuTurnsSoundAndMusicOffForGood()
        {
            using (TestGame game = TestGame.AtMap())
            {
                MenuDropdownController menu = UnityEngine.Object.FindObjectOfType<MenuDropdownController>();
                UIScript.CurrentDialog.AnimateOut();   // the map's greeting
                game.Run(30);
                menu.GetComponent<UIButton>().Tap();
                game.Run(30);
                menu.SoundButton.Tap();
                Assert.Equal("SoundOff", menu.SoundButton.StateName);
                menu.SoundButton.Tap();
                Assert.Equal("SoundOn", menu.SoundButton.StateName);
                menu.SoundButton.Tap();
                menu.MusicButton.Tap();
                Assert.Equal("MusicOff", menu.MusicButton.StateName);
                Player.Program.Start(game.DataPath, false, false, 0);
                game.Run();
                Assert.Equal(0f, GlobalAudio.Instance.SoundFxVolume);
                Assert.Equal(0f, GlobalAudio.Instance.MusicVolume);
            }
        }

        static SettingsDialog OpenSettings(TestGame game)
        {
            UnityEngine.Object.FindObjectOfType<LoginController>().OnSettingsPressed();
            game.Run(100);
            return UnityEngine.Object.FindObjectOfType<SettingsDialog>();
        }
    }
}
