using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Settings
{
    public class LeaderboardTests : GameTest
    {
        [Fact]
        public void PostedScoresAreListedRankedWithThePlayersRowPinned()
        {
            File.WriteAllText(DataFile("leaderboard_YOUR_LEADERBOARD_ID.json"),
                "[{\"credential\":\"p:anna\",\"display_name\":\"Anna Maria Lee\",\"score\":5200},{\"credential\":\"p:bo\",\"display_name\":\"Bo\",\"score\":800}]");
            LaunchToMainMenu();
            // What MenuResult posts at the end of a run.
            GartaNix.LoopWrapper.Instance.PostScoreToLeaderboard(1500);
            GartaNix.LoopWrapper.Instance.PostScoreToLeaderboard(900);

            Run("press MenuMain.OnLeaderboardButtonClick", "seconds 2");

            string screen = Screen();
            Assert.Contains("[MENU_LEADERBOARD]\n1\nAnna L.\n5,200\n2\n", screen);
            Assert.Contains("\n1,500\n3\nBo\n800\n", screen);
            Transform rows = GameObject.Find("rankContentContainer").transform;
            Assert.Equal(new[] { "rankRowFirstPrefab(Clone)", "rankRowCurrentPlayerPrefab(Clone)", "rankRowCommonPrefab(Clone)" }, rows.Cast<Transform>().Select(t => t.name));
            Assert.Equal(1, rows.parent.Find("topRankPanel").childCount);
        }

        [Fact]
        public void FriendsTabAsksForALoginFirst()
        {
            LaunchToMainMenu();
            GartaNix.LoopWrapper.Instance.PostScoreToLeaderboard(700);
            Run("press MenuMain.OnLeaderboardButtonClick", "seconds 2", "press MenuLeaderboard.OnFriendsButtonClick", "seconds 2");
            Assert.DoesNotContain("700", Screen());
            Assert.True(GameObject.Find("loginContainer").activeSelf);

            Run("press MenuLeaderboard.OnFacebookButtonClick", "seconds 2");
            Assert.Contains("\n1\n", Screen());
            Assert.Contains("700", Screen());
            Assert.Null(GameObject.Find("loginContainer"));
            Assert.DoesNotContain("race your friends", Screen());
        }
    }
}
