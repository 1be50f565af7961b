/*
 * Drives the options menu through scripted input and checks what it changes: mixer levels, saved
 * preferences, the language, the credits page and the social login. The constructor launches to
 * the main menu and opens the options, so each test starts on that screen. Several tests then
 * relaunch with Launch() and check that saved values come back from the files read through
 * DataFile. Mixer reads the level the audio mixer actually holds, so the assertions see what was
 * applied and not only what a slider shows.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Settings
{
    public class SettingsTests : GameTest
    {
        public SettingsTests()
        {
            LaunchToMainMenu();
            Run("press MenuMain.OnOptionsButtonClick", "seconds 2");
        }

        /// <summary>
        /// Returns the mixer's current value for the named exposed parameter, the level the tests
        /// compare in decibels; the bool that GetFloat returns is not checked.
        /// </summary>
        private static float Mixer(string name)
        {
            SoundMgr.Instance.currentMixer.GetFloat(name, out float value);
            return value;
        }

        [Fact]
        public void VolumesAreKeptAndAppliedToTheMixerAgainOnTheNextStart()
        {
            Assert.Contains("[MENU_OPTIONS]", Screen());
            Run("set MenuSoundOption.musicSlider 0.3", "set MenuSoundOption.SFXSlider 0.5");
            // A slider value v is expected as 20·log10(v) on the mixer, compared to three
            // decimals: 0.3 gives about -10.46 and 0.5 about -6.02.
            Assert.Equal(20f * Mathf.Log10(0.3f), Mixer("MusicVolume"), 3);
            Assert.Equal(20f * Mathf.Log10(0.5f), Mixer("SFXVolume"), 3);
            // Setting the SFX slider to 0 is checked on the ambience parameter, which is expected
            // at -80 rather than log10(0), which is negative infinity.
            Run("set MenuSoundOption.SFXSlider 0");
            Assert.Equal(-80f, Mixer("AmbienceVolume"), 3);

            // The prefs file is read only after the pause step, which the test expects to have
            // written MusicVolume to playerprefs.json.
            Run("pause");
            Assert.Contains("\"MusicVolume\":0.3", File.ReadAllText(DataFile("playerprefs.json")));
            Launch();

            // After the relaunch the stored levels are the last ones set, so SFX is 0 and not 0.5,
            // and the music level is applied to the mixer again.
            Assert.Equal(0.3f, SoundMgr.Instance.musicVolume);
            Assert.Equal(0f, SoundMgr.Instance.sfxVolume);
            Assert.Equal(20f * Mathf.Log10(0.3f), Mixer("MusicVolume"), 3);
        }

        [Fact]
        public void VibrationToggleIsSavedOnLeaving()
        {
            bool before = GameSave.Instance.IsVibration;
            Run("press MenuSoundOption.OnVibrationPressed", "press MenuSoundOption.OnHomeButtonPressed", "seconds 2");

            // The toggle flips the flag, and leaving through home writes the opposite of the old
            // value to badass.sav: a flag that was true expects IsVibration=0.
            Assert.NotEqual(before, GameSave.Instance.IsVibration);
            Assert.Contains("IsVibration=" + (before ? 0 : 1), File.ReadAllText(DataFile("badass.sav")));
        }

        [Fact]
        public void LanguageChangesOnlyWhenLeavingTheOptions()
        {
            // Forward and back again is the language already applied: nothing reloads.
            Run("press MenuSoundOption.ShowNextLanguage", "press MenuSoundOption.ShowPreviousLanguage", "press MenuSoundOption.OnHomeButtonPressed", "seconds 2");
            Assert.Contains("PLAY", Screen());

            Run("press MenuMain.OnOptionsButtonClick", "seconds 2", "press MenuSoundOption.ShowNextLanguage", "press MenuSoundOption.ShowNextLanguage");
            // Two steps forward land on Thai, and that choice is stored in the save at once, but
            // localized strings stay English until the options close.
            Assert.Equal((int)Language.Thai, GameSave.Instance.LanguageSetting);
            Assert.Equal("PLAY", Localization.Instance.GetString("UI_PLAY"));

            Run("press MenuSoundOption.OnHomeButtonPressed", "seconds 2");
            // Leaving the options applies the stored language, so the main menu shows the Thai
            // play label in place of PLAY.
            string screen = Screen();
            Assert.Contains("[MENU_MAIN]", screen);
            Assert.Contains("เล่น", screen);
            Assert.DoesNotContain("PLAY", screen);

            // Back from the first language wraps to the last.
            Run("press MenuMain.OnOptionsButtonClick", "seconds 2", "press MenuSoundOption.ShowPreviousLanguage", "press MenuSoundOption.ShowPreviousLanguage", "press MenuSoundOption.ShowPreviousLanguage", "press MenuSoundOption.OnHomeButtonPressed", "seconds 2");
            // Three steps back from Thai, which is two past the starting language, pass the first
            // one and land on Malaysian.
            Assert.Equal((int)Language.Malaysian, GameSave.Instance.LanguageSetting);
        }

        [Fact]
        public void CreditsShowTheVersionAndBuildAndBackReturnsToTheOptions()
        {
            Run("press MenuSoundOption.OnCreditsButtonClick", "seconds 1");
            string credits = Screen();
            // The credits page shows the version line and a build stamp made of the build host and
            // the build time.
            Assert.Contains("Version 1.0.0", credits);
            Assert.Contains("BUILDHOST.example:8-9-2018 11:52:36 AM", credits);
            Assert.Contains("on the next run!", credits);

            // Escape leaves the credits and returns to the options rather than to the main menu.
            Run("key Escape", "seconds 1");
            string options = Screen();
            Assert.Contains("[MENU_OPTIONS]", options);
            Assert.DoesNotContain("Version 1.0.0", options);
        }

        [Fact]
        public void FacebookLoginUnlocksTheShareCharacterAndLikeAndSupportOpenTheirPages()
        {
            Run("press MenuSoundOption.OnFacebookButtonClick", "seconds 2");
            // One press logs in: the button switches to LOG OUT and the character Fang is
            // unlocked.
            Assert.Contains("LOG OUT", Screen());
            Assert.Contains("Fang", GameSave.Instance.UnlockedCharacter);
            // The connect event waits for the user id, asked for 3 s later (the options pause the game).
            Run("press MenuSoundOption.OnHomeButtonPressed", "seconds 4");
            Assert.Matches("51820 connection_state=52014 social_network=52009 userid=local", File.ReadAllText(DataFile("tracking.log")));

            // Like and support only write a message to Errors here, and the third press on the
            // login button logs out again.
            Run("press MenuMain.OnOptionsButtonClick", "seconds 2", "press MenuSoundOption.OnLikeButtonPressed", "press MenuSoundOption.OnSupportButtonClick", "press MenuSoundOption.OnFacebookButtonClick", "seconds 2");
            Assert.Contains("LOG IN", Screen());
            Assert.Contains("open Facebook page", Errors.ToString());
            Assert.Contains("open customer care", Errors.ToString());
            Assert.DoesNotContain("Exception", Errors.ToString());
        }
    }
}
