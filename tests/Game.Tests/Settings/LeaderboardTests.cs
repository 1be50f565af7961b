/*
 * Checks that the leaderboard's friends tab hides a posted score of 700 behind a login panel, and
 * that after logging in from that tab the score is listed at rank 1 without the invitation text.
 */
using UnityEngine;
using Xunit;

namespace Tests.Settings
{
    public class LeaderboardTests : GameTest
    {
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
