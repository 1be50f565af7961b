/*
 * Checks the settings opened from the pause menu during a run: each slider's drag-end plays a test
 * clip through its own mixer group, and leaving returns to the paused run, whose distance stays
 * the same until it is resumed. Source finds the first AudioSource under the sound manager that
 * holds the named clip.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Settings
{
    public class SoundTests : GameTest
    {
        /// <summary>
        /// Returns null when no child source has that clip, so an assertion that uses it fails with
        /// a null reference rather than a mismatch.
        /// </summary>
        private static AudioSource Source(string clip)
        {
            return SoundMgr.Instance.GetComponentsInChildren<AudioSource>().FirstOrDefault(a => a.clip != null && a.clip.name == clip);
        }

        [Fact]
        public void TheInGameOptionsPlayTheirTestSoundsAndGoBackToTheRun()
        {
            Tests.Runs.RunTests.StartOnTheMainMenu();
            Run("press MenuMain.OnPlayPressed", "seconds 3", "key Escape", "seconds 1");
            Assert.Equal(MenuScene.MenuType.MENU_PAUSE, TopMenu);
            float distance = Game.Instance.GetNormalRunDistance();

            Run("press MenuPause.OnSettingsPressed", "seconds 1", "press MenuSoundOption.OnMusicSlicerDragEnded", "press MenuSoundOption.OnSoundSlicerDragEnded");
            Assert.Equal("Music", Source("m_lose").outputAudioMixerGroup.name);
            Assert.Equal("SFX", Source("sfx_ui_confirm").outputAudioMixerGroup.name);

            // Leaving the options unloads their sound pack and goes back to the paused run.
            Run("press MenuSoundOption.OnBackPressed", "seconds 1");
            // PlaySFX returning null for the confirm clip shows that the options' sound pack is no
            // longer loaded.
            Assert.Null(SoundMgr.Instance.PlaySFX(new SoundDefine.SoundInfo { name = "sfx_ui_confirm" }));
            Assert.Equal(MenuScene.MenuType.MENU_PAUSE, TopMenu);
            Assert.Equal(distance, Game.Instance.GetNormalRunDistance());

            Run("press MenuPause.OnResumeButtonClick", "seconds 5");
            Assert.True(Game.Instance.GetNormalRunDistance() > distance);
            NoExceptions();
        }
    }
}
