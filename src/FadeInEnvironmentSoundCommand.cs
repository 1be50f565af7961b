/// <summary>
/// Raises music and ambience volume linearly from silence to the manager's set levels; Run is
/// called repeatedly with elapsed time and returns true when done.
/// </summary>
public class FadeInEnvironmentSoundCommand : SoundCommand
{
    private float curTime;
    private float time;

    public FadeInEnvironmentSoundCommand(float time)
    {
        this.time = time;
        curTime = 0;
    }

    public override bool Run(float dt)
    {
        var sound = SoundMgr.Instance;
        curTime += dt;

        if (curTime >= time)
        {
            sound.SetBGMVolume(sound.musicVolume);
            sound.SetVolume("AmbienceVolume", sound.sfxVolume);
            return true;
        }

        // Example: time 2 and curTime 0.5 give ratio 0.25 of each level.
        float ratio = curTime / time;
        sound.SetBGMVolume(sound.musicVolume * ratio);
        sound.SetVolume("AmbienceVolume", sound.sfxVolume * ratio);

        return false;
    }
}
