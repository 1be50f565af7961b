/*
 * Launches with a device model set in the GAME_DEVICE_MODEL environment variable and checks the
 * graphics quality chosen for it. It then answers the age gate and expects the main menu, showing
 * PLAY and a starting balance of 3,000.
 */
using System;
using Xunit;

namespace Tests.Boot
{
    public class BootTests : GameTest
    {
        // customDevice lists the first model with 0 (LOW) and the second with 1 (HIGH).
        [Theory]
        [InlineData("SM-J200G", GraphicProfiler.QualityLevel.LOW)]
        [InlineData("Pixel 3", GraphicProfiler.QualityLevel.HIGH)]
        public void BootsThroughTheAgeGateToTheMainMenu(string deviceModel, GraphicProfiler.QualityLevel profile)
        {
            Environment.SetEnvironmentVariable("GAME_DEVICE_MODEL", deviceModel);
            Launch();
            // Cleared before the assertion, so the expected level must already have been set
            // during Launch, and later tests start without the model.
            Environment.SetEnvironmentVariable("GAME_DEVICE_MODEL", null);
            Assert.Equal(profile, GraphicProfiler.GetQualityLevel());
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
