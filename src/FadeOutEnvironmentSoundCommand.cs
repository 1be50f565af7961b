/// <summary>
/// Lowers music and ambience volume linearly from the manager's set levels to zero over a fixed
/// time, returning true from Run once both reach zero.
/// </summary>
public class FadeOutEnvironmentSoundCommand : SoundCommand
{
    private float curTime;
    private float time;

    public FadeOutEnvironmentSoundCommand(float time)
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
            sound.SetBGMVolume(0);
            sound.SetVolume("AmbienceVolume", 0);
            return true;
        }

        // Example: time 2 and curTime 0.5 give ratio 0.75.
        float ratio = 1 - curTime / time;
        sound.SetBGMVolume(sound.musicVolume * ratio);
        sound.SetVolume("AmbienceVolume", sound.sfxVolume * ratio);

        return false;
    }
}
