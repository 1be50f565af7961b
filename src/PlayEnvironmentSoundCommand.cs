/// <summary>
/// Starts the named music, then either starts the named ambience or stops the current one, with
/// volume scaling both levels; Run finishes in one call.
/// </summary>
public class PlayEnvironmentSoundCommand : SoundCommand
{
    string musicName;
    string ambienceName;
    float volume;

    public PlayEnvironmentSoundCommand(string musicName, string ambienceName = null, float volume = 1)
    {
        this.musicName = musicName;
        this.ambienceName = ambienceName;
        this.volume = volume;
    }

    public override bool Run(float dt)
    {
        var sound = SoundMgr.Instance;
        sound.PlayMusic(musicName);
        sound.SetBGMVolume(volume * sound.musicVolume);

        // A null or empty ambienceName stops ambience rather than leaving the previous one
        // playing.
        if (!string.IsNullOrEmpty(ambienceName))
        {
            sound.PlayMusicAMB(ambienceName);
            sound.SetVolume("AmbienceVolume", volume * sound.sfxVolume);
        }
        else
        {
            sound.StopMusicAMB();
        }

        return true;
    }
}
