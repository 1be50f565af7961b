/*
 * Plays whole runs after the basic tutorial and checks what the services show and log. A
 * leaderboard file written before launch is ranked together with the run's distance, and a
 * friend's score ahead shows as a panel during the run. The tracking log records the tutorial, a
 * medal revive, the mission and the progression. LaunchAfterTutorial is the shared start and
 * EndTheRun the shared finish.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Settings
{
    // The services as a run meets them: settings from the pause menu, the score and friend targets, tracking.
    public class InRunTests : GameTest
    {
        static float Distance { get { return Game.Instance.GetNormalRunDistance(); } }

        // A player back on the main menu with the first tutorial behind them.
        void LaunchAfterTutorial()
        {
            // The tutorial step is stored after a first launch; a pause and a second Launch then
            // start the game with it completed.
            LaunchToMainMenu();
            PlayerPrefs.SetInt("IsCompletedStepTutorial", (int)Game.TutorialStep.BASIC_TUTORIAL);
            Run("pause");
            Launch();
        }

        // Waits for the revive offer, skips it and goes home from the result; returns the run's distance.
        static int EndTheRun()
        {
            RunUntil(() => TopMenu == MenuScene.MenuType.MENU_REVIVE);
            Run("seconds 1", "press MenuRevive.OnSkipButtonPressed");
            RunUntil(() => TopMenu == MenuScene.MenuType.MENU_RESULT);
            // The distance is read while the result menu is up, before Home is pressed.
            int distance = (int)Distance;
            Run("seconds 1", "press MenuResult.OnHomeButtonPressed");
            RunUntil(() => TopMenu == MenuScene.MenuType.MENU_MAIN);
            Run("seconds 1");
            return distance;
        }

        [Fact]
        public void TheRunsDistanceIsListedOnTheLeaderboard()
        {
            // The file holds the scores 5200 and 90; the expected ranking has the run end between
            // them, which puts the player second.
            File.WriteAllText(DataFile("leaderboard_YOUR_LEADERBOARD_ID.json"),
                "[{\"credential\":\"p:anna\",\"display_name\":\"Anna Maria Lee\",\"score\":5200},{\"credential\":\"p:bo\",\"display_name\":\"Bo\",\"score\":90}]");
            LaunchAfterTutorial();
            Run("press MenuMain.OnPlayPressed");
            int distance = EndTheRun();

            Run("press MenuMain.OnLeaderboardButtonClick", "seconds 2");
            // Ranked, with the player's row pinned under the first.
            Assert.Contains("[MENU_LEADERBOARD]\n1\nAnna L.\n5,200\n2\n" + GartaNix.LoopWrapper.Instance.Username + "\n" + distance + "\n3\nBo\n90\n", Screen());
            // The list holds one row of each prefab kind, in the order first, current player,
            // common, and the top panel holds a single child.
            Transform rows = GameObject.Find("rankContentContainer").transform;
            Assert.Equal(new[] { "rankRowFirstPrefab(Clone)", "rankRowCurrentPlayerPrefab(Clone)", "rankRowCommonPrefab(Clone)" }, rows.Cast<Transform>().Select(t => t.name));
            Assert.Equal(1, rows.parent.Find("topRankPanel").childCount);
        }

        [Fact]
        public void AFriendsScoreAheadShowsItsDistanceDuringTheRun()
        {
            // Scores of 60 and 150 bracket the moment the panel appears, so it targets the friend
            // at 150.
            File.WriteAllText(DataFile("leaderboard_YOUR_LEADERBOARD_ID.json"),
                "[{\"credential\":\"facebook:111\",\"display_name\":\"Anna\",\"score\":60},{\"credential\":\"facebook:222\",\"display_name\":\"Bo\",\"score\":150}]");
            // Their avatars as downloaded on an earlier day: a PNG header of 4 x 4 pixels.
            byte[] avatar = new byte[24] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 4, 0, 0, 0, 4 };
            // Each avatar file is named by the number after "facebook:" in its credential.
            File.WriteAllBytes(DataFile("111"), avatar);
            File.WriteAllBytes(DataFile("222"), avatar);
            LaunchAfterTutorial();
            Run("press MenuMain.OnOptionsButtonClick", "seconds 1", "press MenuSoundOption.OnFacebookButtonClick", "seconds 1", "press MenuSoundOption.OnHomeButtonPressed", "seconds 1");

            Run("press MenuMain.OnPlayPressed");
            FriendTargetPanel panel = UnityHost.RootObjects.SelectMany(root => root.GetComponentsInChildren<FriendTargetPanel>(true)).Single();
            RunUntil(() => panel.gameObject.activeSelf);
            Assert.True(Distance > 60f && Distance < 150f);
            // The panel shows the whole metres left to reach the friend: at distance 97.4 it reads
            // FloorToInt(52.6) = 52.
            Assert.Equal(Mathf.FloorToInt(150f - Distance).ToString(), panel.distanceText.text);
            Assert.Contains("\n" + panel.distanceText.text + "\n", Screen());

            RunUntil(() => Distance > 150f);
            // With no friend score left ahead, the panel is hidden one frame after the distance
            // passes 150.
            Run("frames 1");
            Assert.False(panel.gameObject.activeSelf);
        }

        [Fact]
        public void ARunLogsItsTutorialTheMedalsSpentOnAReviveTheMissionAndTheProgression()
        {
            LaunchAfterTutorial();
            // Deleting the log after launch leaves only the lines this run writes.
            File.Delete(DataFile("tracking.log"));
            Run("press MenuMain.OnPlayPressed");
            RunUntil(() => TopMenu == MenuScene.MenuType.MENU_REVIVE);
            // The first revive is by video and the second by medals; each wait for an empty top
            // menu lets the run resume before the next death.
            Run("seconds 1", "press MenuRevive.OnWatchVideoButtonPress");
            RunUntil(() => TopMenu == MenuScene.MenuType.NONE);
            RunUntil(() => TopMenu == MenuScene.MenuType.MENU_REVIVE);
            Run("seconds 1", "press MenuRevive.OnContinousButtonPress");
            RunUntil(() => TopMenu == MenuScene.MenuType.NONE);
            EndTheRun();

            string log = File.ReadAllText(DataFile("tracking.log"));
            Assert.Contains("51833 tutorial_progress=304341 tutorial_action=52244\n51833 tutorial_progress=304341 tutorial_action=52245\n", log);
            // The medal revive is logged with price 1000, the same revive cost that the run tests
            // assert.
            Assert.Contains("51908 item_name=305811 item_number=1 price=1000 ", log);
            Assert.Matches("51906 character_selected=304331 progress_index=[0-9]+ result=111514 result_param=111516 ", log);
            Assert.Matches("\n51835 progress_index=[0-9]+\n", log);
            Assert.DoesNotContain("Exception", Errors.ToString());
        }
    }
}
