using System;
using System.Collections.Generic;
using System.IO;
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

        public TestGame(bool buildLevels = false, string dataPath = null)
        {
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "da-tests-" + Guid.NewGuid().ToString("N"));
            Player.Program.Start(DataPath, false, false, 0);
            Host.LevelBuilder = level =>
            {
                LevelsAsked.Add(level);
                return !buildLevels || Player.Levels.Build(level);
            };
        }

        public int Run(int maxFrames = 2000) { return Host.RunUntilIdle(maxFrames); }

        // A new player, signed in by the Login screen's Play, on the quest map.
        public static TestGame AtMap()
        {
            Account.Reset();
            var game = new TestGame(buildLevels: true);
            game.Run();
            UnityEngine.Object.FindObjectOfType<LoginController>().Play();
            game.Run(300);
            return game;
        }

        public void Dispose()
        {
            Host.Reset(DataPath);
            Player.Program.Server.Stop();
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }
}
