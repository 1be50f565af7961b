using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Settings
{
    public class SoundTests : GameTest
    {
        private static AudioSource Source(string clip)
        {
            return SoundMgr.Instance.GetComponentsInChildren<AudioSource>().FirstOrDefault(a => a.clip != null && a.clip.name == clip);
        }

        [Fact]
        public void MenuMusicFollowsTheSliderAndTheOptionsTestSoundIsTheirsOnly()
        {
            LaunchToMainMenu();
            Assert.True(Source("MainMenu").isPlaying);
            Assert.Equal(1f, Source("MainMenu").volume);

            Run("press MenuMain.OnOptionsButtonClick", "seconds 2", "set MenuSoundOption.musicSlider 0.3", "press MenuSoundOption.OnSoundSlicerDragEnded");
            Assert.Equal(0.3f, Source("MainMenu").volume);
            Assert.Equal("SFX", Source("sfx_ui_confirm").outputAudioMixerGroup.name);

            Assert.NotNull(SoundMgr.Instance.PlaySFX(new SoundDefine.SoundInfo { name = "sfx_ui_confirm" }));

            // Leaving the options unloads their sound pack.
            Run("press MenuSoundOption.OnHomeButtonPressed", "seconds 2");
            Assert.Null(SoundMgr.Instance.PlaySFX(new SoundDefine.SoundInfo { name = "sfx_ui_confirm" }));
        }
    }
}
