/*
 * Defines frame-stepped sound commands whose Run returns true when they finish; FadeInMusicCommand
 * ramps background music volume up to SoundMgr.musicVolume over a set time.
 */
using UnityEngine;

public abstract class SoundCommand
{
    /* Return 'true' if command is ended. */
    public abstract bool Run(float dt);
}

public class FadeInMusicCommand : SoundCommand
{
    float curTime;
    float time;

    public FadeInMusicCommand(float time)
    {
        this.time = time;
        this.curTime = 0f;
    }

    #region implemented abstract members of SoundCommand

    public override bool Run(float dt)
    {
        SoundMgr soundMgr = SoundMgr.Instance;

        curTime += dt;
        // Volume rises linearly; with time 2, volume is 25% after 0.5 seconds. A time of zero ends
        // on the first call without dividing.
        if (curTime >= time)
        {
            soundMgr.SetBGMVolume(soundMgr.musicVolume);
            return true;
        }
        else
        {
            float percent = curTime / time;
            soundMgr.SetBGMVolume(soundMgr.musicVolume * percent);
            return false;
        }
    }

    #endregion
}
