using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using ClientSDK.Connection.Api;
using ClientSDK.Utils;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, as Unity's is: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Starts the game as the player does, in a fresh data folder (or the given one: a second start), and records the
    // levels that the code asks for.
    public sealed class TestGame : IDisposable
    {
        public readonly string DataPath;
        public readonly List<string> LevelsAsked = new List<string>();

        public TestGame(bool buildLevels = false, string dataPath = null, bool debug = false, (int, int)? screen = null, bool autoPlay = false)
        {
            // A new folder per game keeps one test's saved data out of the next.
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "da-tests-" + Guid.NewGuid().ToString("N"));
            ReachabilityManager.Reset();
            Player.Program.Start(DataPath, debug, autoPlay, 0, null, screen);
            // Set after Start, so levels asked for during Start are not recorded.
            Host.LevelBuilder = level =>
            {
                LevelsAsked.Add(level);
                // Without buildLevels the level is only recorded and reported as built.
                return !buildLevels || Player.Levels.Build(level);
            };
        }

        public int Run(int maxFrames = 2000) { return Host.RunUntilIdle(maxFrames); }

        // A new player, signed in by the Login screen's Play, on the quest map (on the device's screen if given).
        public static TestGame AtMap((int, int)? screen = null)
        {
            // Reset before the game starts, so the login signs in a new player.
            Account.Reset();
            var game = new TestGame(buildLevels: true, screen: screen);
            game.Run();
            UnityEngine.Object.FindObjectOfType<LoginController>().Play();
            game.Run(300);
            return game;
        }

        // The player's input lines, a line a frame, then the frames until the game is idle or quiet (maxFrames at most).
        public static void Lines(string lines, int maxFrames = 2000) { Player.Program.Run(new StringReader(lines), true, maxFrames); }

        // Runs frames until done holds or maxFrames ran.
        public static void RunUntil(Func<bool> done, int maxFrames = 3000)
        {
            // done is checked before each frame, so no frame runs if it already holds. Reaching
            // maxFrames does not fail; the test's asserts must catch it.
            for (int i = 0; i < maxFrames && !done(); i++) Host.Frame();
        }

        // The board once its game has started and settled.
        public static GameController Ready()
        {
            GameController game = null;
            RunUntil(() => (game = UnityEngine.Object.FindObjectOfType<GameController>()) != null && game.IsInitialized() && !game.IsProcessing());
            // Three more frames after the board settles.
            RunUntil(() => false, 3);
            return game;
        }

        // Plays a test level (tests/Levels, changed by adjust) as the given milestone, as the map starts a milestone's level.
        public static GameController PlayLevel(string name, Milestone milestone, Action<LevelConfig> adjust = null, [CallerFilePath] string here = "")
        {
            // CallerFilePath resolves Levels next to the calling test's source file.
            LevelConfig level = Json.GetObjectFromJson<LevelConfig>(File.ReadAllText(Path.Combine(Path.GetDirectoryName(here), "Levels", name + ".json")));
            adjust?.Invoke(level);
            var playerConfig = new PlayerConfig(Account.Instance.PrivateData.CurrentDragon, new BoosterType[0]);
            GameController.StartQuestMilestoneGame(DragonAcademyController.ScoreConfig, playerConfig, null, new TestMilestone(level, milestone));
            return Ready();
        }

        class TestMilestone : Milestone
        {
            public TestMilestone(LevelConfig level, Milestone of)
            {
                Id = level.Id;
                _level = level;
                level.Milestone = this;
                // Quest, index and campaign number are taken from the given milestone, so the
                // level plays as that milestone.
                Init(of.Quest, of.MilestoneIndex);
                Init(of.CampaignLevelNumber);
            }
        }

        public void Dispose()
        {
            Host.Reset(DataPath);
            Player.Program.Server.Stop();
            // Deleted last, after the host reset and server stop. A folder passed in for a second
            // start is deleted too.
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }
}
