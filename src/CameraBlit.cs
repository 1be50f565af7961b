using UnityEngine;

/// <summary>
/// Effect on the main camera that draws a screenshot over the view: during an environment change
/// the old screen is wiped away from the start position as the normalized time runs from 0 to 1,
/// and in fake-screen mode the screenshot stands in for the hidden camera.
/// </summary>
public class CameraBlit : MonoBehaviour
{
    private enum Mode
    {
        NONE,
        ENV_TRANSITION,
        FAKE_SCREEN
    }

    private Mode mode;
    private RenderTexture screenShot;
    private Vector2 startPosition;
    private float normalizedTime;

    public void Init()
    {
        Deactivate();
    }

    public void ActivateEnvTransition(Vector2 start, RenderTexture shot)
    {
        mode = Mode.ENV_TRANSITION;
        startPosition = start;
        screenShot = shot;
        normalizedTime = 0.0f;
    }

    public void ActivateFakeScreen(RenderTexture shot)
    {
        mode = Mode.FAKE_SCREEN;
        screenShot = shot;
    }

    public void Deactivate()
    {
        mode = Mode.NONE;
        screenShot = null;
        normalizedTime = 0.0f;
    }

    public void SetNormalizedTime(float value)
    {
        normalizedTime = value;
    }
}
