/*
 * Checks that a fresh game shows the splash, which asks for the Launch level alone and is gone
 * once frames run idle, leaving the opening background.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SplashTests
    {
        [Fact]
        public void SplashAsksForLaunchAndIsDestroyedAfterIt()
        {
            using (var game = new TestGame())
            {
                Assert.NotNull(Object.FindObjectOfType(typeof(SplashController)));
                game.Run();
                // Without buildLevels, TestGame's level builder records the name and returns true
                // without building it.
                Assert.Equal(new[] { "Launch" }, game.LevelsAsked);
                Assert.Null(Object.FindObjectOfType(typeof(SplashController)));
                Assert.NotNull(Object.FindObjectOfType(typeof(OpeningBackground)));
            }
        }
    }
}
