/*
 * Launches the game with GAME_UPDATE_STATUS set to 0, 1 or 2 and checks the update dialog: none at
 * all, an optional prompt whose confirm opens the store, or a required block that Back cannot
 * leave. Every launch stores the version and the status in the data folder. The update message is
 * cached, so an offline launch shows it again, including one with a shop config whose link can't
 * be fetched.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace Tests.Settings
{
    public class NewVersionTests : GameTest
    {
        const string Message = "NEW VERSION\nA new version with new runners is out. Please update the game.";

        // The native stand-in reads the process's own environment, which Environment.SetEnvironmentVariable leaves alone.
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);
        /// <summary>
        /// unsetenv removes a variable that was absent before, which setenv cannot do.
        /// </summary>
        [DllImport("libc")]
        static extern int unsetenv(string name);

        private void LaunchWithUpdateStatus(string status)
        {
            // The status is set only for this Launch and cleared in finally, so any later launch
            // in the same test reads no status.
            Environment.SetEnvironmentVariable("GAME_UPDATE_STATUS", status);
            try
            {
                Launch();
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_UPDATE_STATUS", null);
            }
            // Both files are written at launch: savedVersion holds 1.0.0 and versionUpdateStatus
            // holds the status exactly as given.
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
            Assert.Contains(Message, Screen());

            // Confirm closes the dialog, so the age gate comes next and then the main menu without
            // the message.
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
            Assert.Contains(Message, Screen());

            // Back is locked until the story has played.
            RunUntil(() => !GameSave.Instance.ShouldWatchIntroStory);
            // OK opens the store but leaves the dialog up, and Escape moves the task to the back
            // instead of closing it, so the message stays and IsFinished stays false.
            Run("press DialogPopup.OnButtonOKPress", "seconds 1", "key Escape", "seconds 1");
            Assert.Contains(Message, Screen());
            Assert.Contains("[GartaNix] open store update", Errors.ToString());
            Assert.Contains("[Android] moveTaskToBack True", Errors.ToString());
            Assert.False(NewVersionScreen.IsFinished());
        }

        [Fact]
        public void OfflineTheCachedMessageIsShownAgain()
        {
            LaunchWithUpdateStatus("1");
            Assert.Contains("\"en\": \"A new version with new runners", File.ReadAllText(DataFile("updateMessage")));

            // The previous GAME_OFFLINE is kept so that finally can restore it, or remove it if it
            // was unset.
            string old = Environment.GetEnvironmentVariable("GAME_OFFLINE");
            setenv("GAME_OFFLINE", "1", 1);
            try
            {
                Launch();
            }
            finally
            {
                if (old == null) unsetenv("GAME_OFFLINE"); else setenv("GAME_OFFLINE", old, 1);
            }
            Assert.Contains(Message, Screen());

            // On the Ixtarex shop too, when its download link can't be fetched.
            string source = Path.Combine(AppContext.BaseDirectory, "Resources"), resources = DataFile("Resources");
            // The resources are copied whole so that only the loop config differs; GAME_RESOURCES
            // then points Launch at the copy.
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(resources, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            File.WriteAllText(Path.Combine(resources, "GartaNix", "LoopConfig.json"), "{\"version\":\"1.0.0\",\"useAgeGate\":true,\"isIxtarexShop\":true}");
            Environment.SetEnvironmentVariable("GAME_RESOURCES", resources);
            setenv("GAME_OFFLINE", "1", 1);
            // The shop link points at a file that does not exist, so fetching it fails.
            setenv("GAME_SHOP_LINK", "file:///no/shop.txt", 1);
            try
            {
                Launch();
                Run("seconds 2");
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_RESOURCES", null);
                unsetenv("GAME_SHOP_LINK");
                if (old == null) unsetenv("GAME_OFFLINE"); else setenv("GAME_OFFLINE", old, 1);
            }
            Assert.Contains(Message, Screen());
        }
    }
}
