/*
 * Holds a running flag that stays true until Finish clears it.
 */
using UnityEngine;

using GartaNix;


public class LogoScreen : UIElement
{
    bool isRunning = true;

    public bool IsRunning()
    {
        return isRunning;
    }

    public void Finish()
    {
        isRunning = false;
    }
}
