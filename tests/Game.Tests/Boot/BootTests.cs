using Xunit;

namespace Tests.Boot
{
    public class BootTests : GameTest
    {
        [Fact]
        public void BootsThroughTheAgeGateToTheMainMenu()
        {
            Launch();
            Run("seconds 5");
            Assert.Equal(MenuScene.MenuType.MENU_AGE_GATE, TopMenu);

            Run("set MenuAgeGate.m_inputAge 30");
            Run("set MenuAgeGate.m_genderMale true");
            Run("press MenuAgeGate.OnAgeValueEndEdit");
            Run("press MenuAgeGate.OnAcceptPressed");
            Run("seconds 5");

            Assert.Equal(MenuScene.MenuType.MENU_MAIN, TopMenu);
            string screen = Screen();
            Assert.Contains("PLAY", screen);
            Assert.Contains("3,000", screen);
            NoExceptions();
        }
    }
}
