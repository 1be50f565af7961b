/// <summary>
/// Stops music and ambience in one call, then restores both channel volumes.
/// </summary>
public class StopEnvironmentSoundCommand : SoundCommand
{
    public StopEnvironmentSoundCommand()
    {
    }

    public override bool Run(float dt)
    {
        var sound = SoundMgr.Instance;
        sound.StopMusic();
        sound.StopMusicAMB();
        // Restoring the levels undoes any earlier fade.
        sound.SetBGMVolume(sound.musicVolume);
        sound.SetVolume("AmbienceVolume", sound.sfxVolume);
        return true;
    }
}
