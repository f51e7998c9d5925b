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
    }
}
