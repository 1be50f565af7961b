/*
 * Shows or hides the best-score panel and writes the target distance as a localized number.
 */
using UnityEngine;
using UnityEngine.UI;

public class MyBestScorePanel : MonoBehaviour
{
    public Text distanceText;

    public void SetVisible(bool value)
    {
        gameObject.SetActive(value);
    }

    public void SetTargetDistance(int value)
    {
        distanceText.text = Localization.Instance.GetLocalizeNumber(value);
    }
}
