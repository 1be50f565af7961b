using Xunit;

namespace Tests.Economy
{
    // Each test starts the game as a new process would, in its own data folder, and goes to the main menu as a
    // new player.
    public abstract class MainMenuTest : GameTest
    {
        protected MainMenuTest()
        {
            LaunchToMainMenu();
            Assert.Equal(MenuScene.MenuType.MENU_MAIN, TopMenu);
        }
    }
}
