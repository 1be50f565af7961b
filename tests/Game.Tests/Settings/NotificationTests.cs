/*
 * Checks the local notifications the game writes to Errors. Pausing, or confirming quit on the
 * main menu, cancels the old ones and schedules five, the last three at fixed delays of 2, 3 and 7
 * days (172800, 259200 and 604800 seconds). Resuming cancels them again.
 */
using System.Linq;
using Xunit;

namespace Tests.Settings
{
    public class NotificationTests : GameTest
    {
        private string[] TakeErrors()
        {
            // Returns the lines logged so far and empties the log, so each call sees only the
            // lines written since the previous one.
            string[] lines = Errors.ToString().Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
            Errors.GetStringBuilder().Clear();
            return lines;
        }

        [Fact]
        public void PauseSchedulesTheRewardAndComeBackMessagesAndResumeCancelsThem()
        {
            LaunchToMainMenu();
            // Drops the launch's own lines before the pause.
            TakeErrors();
            int characters = GameSave.Instance.GetCharacterUnlockedNum();

            Run("pause");
            string[] scheduled = TakeErrors();
            Assert.Equal("[GartaNix] notifications cancelled", scheduled[0]);
            // The first two delays are matched only by pattern, while the last three are checked
            // exactly.
            Assert.Matches(@"^\[GartaNix\] notification in \d+ s \(launch, sound cyvetrapn\): Endless Runner - Your free reward is ready!$", scheduled[1]);
            Assert.Matches(@"^\[GartaNix\] notification in \d+ s .*: Endless Runner - Your daily reward is waiting.$", scheduled[2]);
            Assert.Equal(new[]
            {
                "[GartaNix] notification in 172800 s (launch, sound cyvetrapn): Endless Runner - You have completed 0 achievements. Come back for more!",
                "[GartaNix] notification in 259200 s (launch, sound cyvetrapn): Endless Runner - Your friends are still locked up. Come and save them!",
                "[GartaNix] notification in 604800 s (launch, sound cyvetrapn): Endless Runner - You have " + characters + " characters waiting for a run."
            }, scheduled.Skip(3));

            Run("resume");
            Assert.Equal(new[] { "[GartaNix] notifications cancelled" }, TakeErrors());
        }

        [Fact]
        public void QuittingFromTheMainMenuSchedulesThemToo()
        {
            LaunchToMainMenu();
            Run("key Escape", "seconds 1");
            Assert.Contains("QUIT GAME", Screen());
            TakeErrors();

            Run("press DialogPopup.OnButtonConfirmPressed", "seconds 1");
            string[] lines = TakeErrors();
            // Six lines: the cancel line and the same five messages, with the seven-day one last.
            Assert.Equal(6, lines.Length);
            Assert.Contains("in 604800 s", lines[5]);
        }
    }
}
