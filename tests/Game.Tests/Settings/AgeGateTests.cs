/*
 * Drives the age gate shown at launch. Missing or invalid input is refused with a popup, and the
 * age and the machine's region decide between the main menu with or without the leaderboard and a
 * block. The block survives a relaunch, and the three policy links are logged.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Settings
{
    public class AgeGateTests : GameTest
    {
        // The stand-in's country is the machine's region, which follows the culture; the game keeps it from the age gate on.
        private void LaunchIn(string culture)
        {
            // ClearCachedData follows each swap so that the region read during Launch matches the
            // new culture rather than a cached one.
            CultureInfo old = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            CultureInfo.CurrentCulture.ClearCachedData();
            Launch();
            CultureInfo.CurrentCulture = old;
            CultureInfo.CurrentCulture.ClearCachedData();
        }

        /// <summary>
        /// null leaves the age field empty, and "abc", "0" and "-5" are refused as ages; the last
        /// row gives a valid age but no gender, so each half of the rule fails on its own.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData("abc", true)]
        [InlineData("0", true)]
        [InlineData("-5", true)]
        [InlineData("30", false)]
        public void AgeOrGenderMissingIsRefused(string age, bool gender)
        {
            Launch();
            if (age != null)
            {
                Run("set MenuAgeGate.m_inputAge " + age);
            }
            if (gender)
            {
                Run("set MenuAgeGate.m_genderFemale true");
            }
            Run("press MenuAgeGate.OnAcceptPressed", "seconds 2");

            string screen = Screen();
            Assert.Contains("[MENU_AGE_GATE]", screen);
            Assert.Contains("Please enter your age and choose a gender.", screen);
            // OK takes the popup's message off the screen.
            Run("press DialogPopup.OnButtonOKPress", "seconds 1");
            Assert.DoesNotContain("Please enter", Screen());
        }

        // The country is the machine's region; US players under 13 and EU players under 16 get the COPPA flow
        // (no leaderboard), those of Italy, Germany and Britain are blocked, elsewhere no age rule applies.
        [Theory]
        [InlineData("en-US", 12, "[MENU_MAIN]", false, 0)]
        [InlineData("en-US", 13, "[MENU_MAIN]", true, 13)]
        [InlineData("fr-FR", 15, "[MENU_MAIN]", false, 0)]
        [InlineData("de-DE", 15, "[MENU_AGE_GATE]", false, 0)]
        [InlineData("de-DE", 16, "[MENU_MAIN]", true, 16)]
        [InlineData("th-TH", 8, "[MENU_MAIN]", true, 0)]
        public void OutcomeFollowsAgeAndCountry(string culture, int age, string menu, bool leaderboard, int reportedAge)
        {
            // For example, de-DE at 15 stays on the gate without a leaderboard, while de-DE at 16
            // reaches the main menu with it and logs age 16.
            LaunchIn(culture);
            EnterAge(age.ToString());
            Assert.Contains(menu, Screen());
            Assert.Equal(leaderboard, GameObject.Find("ButtonLeaderboard") != null);
            // The logged age is the entered one only where a ruled country lets the player in with
            // the leaderboard; the rows under an age limit and the one with no age rule log 0.
            Assert.Contains("187101 user_age=" + reportedAge + " user_gender=212301", File.ReadAllText(DataFile("tracking.log")));
        }

        [Fact]
        public void CoppaPlayerHasNoSocialButtonsInTheOptions()
        {
            LaunchIn("en-US");
            EnterAge("10");
            Run("press MenuMain.OnOptionsButtonClick", "seconds 2");
            Assert.Contains("[MENU_OPTIONS]", Screen());
            Assert.Null(GameObject.Find("m_fbButton"));
            Assert.Null(GameObject.Find("m_likeButton"));
            Assert.DoesNotContain("LOG IN", Screen());
        }

        [Fact]
        public void BlockedPlayerStaysOnTheGateAfterARestart()
        {
            LaunchIn("it-IT");
            EnterAge("14");
            Assert.Contains("You are not old enough to play this game.", Screen());
            Run("pause");

            // A second Launch, with the default culture and no input, still opens on the gate with
            // the block message.
            Launch();
            string screen = Screen();
            Assert.Contains("[MENU_AGE_GATE]", screen);
            Assert.Contains("You are not old enough to play this game.", screen);
        }

        [Fact]
        public void PolicyTermsAndAgreementOpenTheirPages()
        {
            Launch();
            Run("press MenuAgeGate.OnPolicyPressed", "press MenuAgeGate.OnTermOfUsePressed", "press MenuAgeGate.OnAgreementPressed");

            // Each of the three presses writes one line to Errors, in press order, and nothing
            // else is written.
            Assert.Equal("[GartaNix] open privacy policy\n[GartaNix] open terms of use\n[GartaNix] open EULA\n", Errors.ToString());
        }
    }
}
