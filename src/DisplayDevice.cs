using UnityEngine;

/// <summary>
/// The screen's density. After SetScreenScale lowers the rendering resolution, one pixel covers
/// more of the screen, so the density it reports drops by the same scale.
/// </summary>
public class DisplayDevice : Singleton<DisplayDevice>
{
    private const float CENTIMETERS_PER_INCH = 2.54f;

    private float screenScale = 1.0f;

    public float GetDPI()
    {
        return Screen.dpi * screenScale;
    }

    public float GetDotsPerCentimeter()
    {
        return GetDPI() / CENTIMETERS_PER_INCH;
    }

    public void SetScreenScale(float scale)
    {
        screenScale = scale;
    }
}
