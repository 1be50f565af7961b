/*
 * Checks the lines the game writes to tracking.log on launch and after an interrupted run. TakeLog
 * reads the log and then deletes it, so each later read holds only what was written since. A first
 * launch, a relaunch and a launch that finds a leftover run record are told apart by the event
 * lines they produce.
 */
using System.IO;
using Xunit;

namespace Tests.Settings
{
    public class TrackingTests : GameTest
    {
        private string TakeLog()
        {
            string log = File.ReadAllText(DataFile("tracking.log"));
            File.Delete(DataFile("tracking.log"));
            return log;
        }

        [Fact]
        public void FirstLaunchAndLaterLaunchesAreToldApart()
        {
            LaunchToMainMenu();
            string first = TakeLog();
            Assert.Contains("106282 interaction_result=121025\n", first);
            Assert.Contains("51904 inventory_trigger=193996 soft_currency1_balance=3000 ", first);
            Assert.Contains("51903 action_name=108490 ", first);
            // The first launch also leaves launchStatus.dat holding launchStatus=1.
            Assert.Equal("launchStatus=1", File.ReadAllText(DataFile("launchStatus.dat")));

            Run("pause");
            Launch();
            string next = TakeLog();
            Assert.Contains("51904 inventory_trigger=193994 ", next);
            Assert.Contains("51903 action_name=108491 ", next);
            Assert.DoesNotContain("187101 ", next);
        }

        [Fact]
        public void RunCutShortByTheSystemIsToldOnTheNextLaunch()
        {
            // The seeded record stands for an unfinished run. On launch its 12 medals are reported
            // as soft_currency1_earned=12, its 30 as time_spent and stage 2 as progress_index, and
            // then its distance is reset to 0.
            File.WriteAllText(DataFile("SingleMissionPlayed.dat"), "{\"distance\":420.0,\"medal\":12,\"stage\":2,\"time\":30,\"character\":\"BBBLightning\",\"currentTutorialStep\":2}");
            Launch();

            string log = TakeLog();
            Assert.Contains("51833 tutorial_progress=304347 tutorial_action=52246\n", log);
            Assert.Contains("51906 character_selected=304331 progress_index=2 result=111515 result_param=111518 soft_currency1_earned=12 time_spent=30\n", log);
            Assert.Contains("\"distance\":0", File.ReadAllText(DataFile("SingleMissionPlayed.dat")));
        }
    }
}
