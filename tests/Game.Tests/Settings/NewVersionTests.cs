using System;
using System.IO;
using Xunit;

namespace Tests.Settings
{
    public class NewVersionTests : GameTest
    {
        private void LaunchWithUpdateStatus(string status)
        {
            Environment.SetEnvironmentVariable("GAME_UPDATE_STATUS", status);
            try
            {
                Launch();
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_UPDATE_STATUS", null);
            }
            Assert.Equal("1.0.0", File.ReadAllText(DataFile("savedVersion")));
            Assert.Equal(status, File.ReadAllText(DataFile("versionUpdateStatus")));
        }

        [Fact]
        public void NoUpdateShowsNothing()
        {
            LaunchWithUpdateStatus("0");
            EnterAge("30");
            Assert.Contains("[MENU_MAIN]", Screen());
            Assert.DoesNotContain("NEW VERSION", Screen());
        }

        [Fact]
        public void OptionalUpdateAsksAndYesOpensTheStore()
        {
            LaunchWithUpdateStatus("1");
            Assert.Contains("NEW VERSION\nA new version is out. Update now?", Screen());

            Run("press DialogPopup.OnButtonConfirmPressed", "seconds 1");
            EnterAge("30");
            Assert.Contains("[MENU_MAIN]", Screen());
            Assert.DoesNotContain("NEW VERSION", Screen());
            Assert.Contains("[GartaNix] open store update", Errors.ToString());
            Assert.True(NewVersionScreen.IsFinished());
        }

        [Fact]
        public void RequiredUpdateBlocksTheGame()
        {
            LaunchWithUpdateStatus("2");
            Assert.Contains("NEW VERSION\nThis version is too old. Please update the game to keep playing.", Screen());

            // Back is locked until the story has played.
            RunUntil(() => !GameSave.Instance.ShouldWatchIntroStory);
            Run("press DialogPopup.OnButtonOKPress", "seconds 1", "key Escape", "seconds 1");
            Assert.Contains("This version is too old.", Screen());
            Assert.Contains("[GartaNix] open store update", Errors.ToString());
            Assert.Contains("[Android] moveTaskToBack True", Errors.ToString());
            Assert.False(NewVersionScreen.IsFinished());
        }
    }
}
