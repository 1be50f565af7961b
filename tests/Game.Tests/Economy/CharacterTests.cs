/*
 * Moves the main menu's character carousel with swipe and press commands, then unlocks characters
 * by medals, by watched ads and by sharing. After each step it reads the result back from
 * GameSave.
 */
using Xunit;

namespace Tests.Economy
{
    // The main menu's carousel and the three ways to unlock a character.
    public class CharacterTests : MainMenuTest
    {
        /// <summary>
        /// Swipes left at most four times until the name appears on a line of its own, which is
        /// enough to pass every character once. If the name never shows, the final assert fails.
        /// </summary>
        static void Show(string name)
        {
            for (int i = 0; i < 4 && !Screen().Contains("\n" + name + "\n"); i++)
            {
                Run("swipe left");
            }
            Assert.Contains("\n" + name + "\n", Screen());
        }

        [Fact]
        public void SwipesGoRoundTheFourCharacters()
        {
            Show("LIGHTNING");
            Run("swipe right");
            Assert.Contains("\nFANG\n", Screen());
            Run("swipe left", "swipe left", "press MenuMain.OnCharacterZoneClick");
            Assert.Contains("\nEARTH\n", Screen());
            NoExceptions();
        }

        [Fact]
        public void MedalsBuyACharacterAtItsPriceOfOneButNotWithNone()
        {
            Show("EARTH");
            // With no medals the buy opens the not-enough dialog and nothing unlocks. Once the
            // dialog is dismissed, 10 medals buy EARTH, saved as BBBEarth, at a price of 1,
            // leaving 9.
            GameSave.Instance.MedalAmount = 0;
            Run("press MenuMain.OnBuyButtonPressed", "seconds 1");
            Assert.Contains("NOT ENOUGH MEDALS", Screen());
            Assert.False(GameSave.Instance.IsCharacterUnlocked("BBBEarth"));

            Run("press DialogPopup.OnButtonOKPress", "seconds 1");
            GameSave.Instance.MedalAmount = 10;
            Run("press MenuMain.OnBuyButtonPressed");
            Assert.True(GameSave.Instance.IsCharacterUnlocked("BBBEarth"));
            Assert.Equal(9, GameSave.Instance.MedalAmount);
            Assert.Contains("PLAY", Screen());
        }

        [Fact]
        public void TheClaimComesOnlyAfterAsManyAdsAsTheCharacterAsks()
        {
            Show("YAYA");
            MenuMain menu = Find<MenuMain>();
            // Before each of the three ads the claim button is hidden, and each press raises
            // Yaya's ad count by one. After the third the claim shows, but the character stays
            // locked until the claim is pressed.
            for (int i = 1; i <= 3; i++)
            {
                Assert.False(menu.claimUCButton.gameObject.activeSelf);
                Run("press MenuMain.OnWatchAdsUCButtonPressed", "seconds 1");
                Assert.Equal(i, GameSave.Instance.GetAdsWatched("Yaya"));
            }
            Assert.True(menu.claimUCButton.gameObject.activeSelf);
            Assert.False(GameSave.Instance.IsCharacterUnlocked("Yaya"));

            Run("press MenuMain.OnClaimUCButtonPressed");
            Assert.True(GameSave.Instance.IsCharacterUnlocked("Yaya"));
        }

        [Fact]
        public void SharingAfterSignInUnlocksTheShareCharacter()
        {
            // FANG is saved as Fang. One share press unlocks it and returns to a screen that shows
            // PLAY.
            Show("FANG");
            Run("press MenuMain.OnShareButtonPressed", "seconds 1");
            Assert.True(GameSave.Instance.IsCharacterUnlocked("Fang"));
            Assert.Contains("PLAY", Screen());
        }
    }
}
