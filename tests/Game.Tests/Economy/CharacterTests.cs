using Xunit;

namespace Tests.Economy
{
    // J5: the main menu's carousel and the three ways to unlock a character.
    [Collection("Main menu")]
    public class CharacterTests
    {
        public CharacterTests()
        {
            MainMenu.Ensure();
        }

        static void Show(string name)
        {
            for (int i = 0; i < 4 && !MainMenu.Screen().Contains("\n" + name + "\n"); i++)
            {
                MainMenu.Do("swipe left");
            }
            Assert.Contains("\n" + name + "\n", MainMenu.Screen());
        }

        [Fact]
        public void SwipesGoRoundTheFourCharacters()
        {
            Show("LIGHTNING");
            MainMenu.Do("swipe right");
            Assert.Contains("\nFANG\n", MainMenu.Screen());
            MainMenu.Do("swipe left", "swipe left", "press MenuMain.OnCharacterZoneClick");
            Assert.Contains("\nEARTH\n", MainMenu.Screen());
            Assert.DoesNotContain("Exception", MainMenu.Errors.ToString());
        }

        [Fact]
        public void MedalsBuyACharacterAtItsPriceOfOneButNotWithNone()
        {
            Show("EARTH");
            GameSave.Instance.MedalAmount = 0;
            MainMenu.Do("press MenuMain.OnBuyButtonPressed", "seconds 1");
            Assert.Contains("NOT ENOUGH MEDALS", MainMenu.Screen());
            Assert.False(GameSave.Instance.IsCharacterUnlocked("BBBEarth"));

            MainMenu.Do("press DialogPopup.OnButtonOKPress", "seconds 1");
            GameSave.Instance.MedalAmount = 10;
            MainMenu.Do("press MenuMain.OnBuyButtonPressed");
            Assert.True(GameSave.Instance.IsCharacterUnlocked("BBBEarth"));
            Assert.Equal(9, GameSave.Instance.MedalAmount);
            Assert.Contains("PLAY", MainMenu.Screen());
        }

        [Fact]
        public void TheClaimComesOnlyAfterAsManyAdsAsTheCharacterAsks()
        {
            Show("YAYA");
            MenuMain menu = MainMenu.Find<MenuMain>();
            for (int i = 1; i <= 3; i++)
            {
                Assert.False(menu.claimUCButton.gameObject.activeSelf);
                MainMenu.Do("press MenuMain.OnWatchAdsUCButtonPressed", "seconds 1");
                Assert.Equal(i, GameSave.Instance.GetAdsWatched("Yaya"));
            }
            Assert.True(menu.claimUCButton.gameObject.activeSelf);
            Assert.False(GameSave.Instance.IsCharacterUnlocked("Yaya"));

            MainMenu.Do("press MenuMain.OnClaimUCButtonPressed");
            Assert.True(GameSave.Instance.IsCharacterUnlocked("Yaya"));
        }

        [Fact]
        public void SharingAfterSignInUnlocksTheShareCharacter()
        {
            Show("FANG");
            MainMenu.Do("press MenuMain.OnShareButtonPressed", "seconds 1");
            Assert.True(GameSave.Instance.IsCharacterUnlocked("Fang"));
            Assert.Contains("PLAY", MainMenu.Screen());
        }
    }
}
