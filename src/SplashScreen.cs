using UnityEngine.UI;

/// <summary>
/// Loading screen shown while the boot loads the game scene.
/// </summary>
public class SplashScreen : UIElement
{
    public Text m_loadingText;

    /// <summary>
    /// Takes 0 to 1 and shows it as a whole percentage, for example 0.456 as "45%".
    /// </summary>
    public void SetLoadingPercentage(float value)
    {
        m_loadingText.text = (int)(value * 100.0f) + "%";
    }
}
