using System.Linq;
using Xunit;

namespace AllaVel.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        private readonly GameFixture game;

        public MenuTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void StartShowsMainMenuOverItsBackground()
        {
            game.ToMainMenu();
            Assert.IsType<BackgroundScreen>(game.Screens[0]);
            MainMenu menu = game.Top<MainMenu>();
            Assert.Equal(new[] { "Play", "Options", "Credits" }, game.Get(() => menu.Buttons().Select(b => b.Text).ToArray()));
        }
    }
}
