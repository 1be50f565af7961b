/*
 * Shows only the layout matching the given booster mode on this button and sets its Image sprite:
 * ButtonGreen for medal and ads modes, ButtonPurle for free. A mode outside those three leaves the
 * layouts and sprite as they were. Requires an Image component on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconAdsSwitcher : MonoBehaviour
{
    public GameObject LayoutMedals;
    public GameObject LayoutWatchAds;
    public GameObject LayoutFree;
    public Sprite ButtonGreen;
    public Sprite ButtonPurle;

    public void SetDisplay(PopupBooster.EBoosterMode mode)
    {
        switch (mode)
        {
            case PopupBooster.EBoosterMode.Medal:
                LayoutMedals.SetActive(true);
                LayoutWatchAds.SetActive(false);
                LayoutFree.SetActive(false);
                GetComponent<Image>().sprite = ButtonGreen;
                break;
            case PopupBooster.EBoosterMode.Ads:
                LayoutMedals.SetActive(false);
                LayoutFree.SetActive(false);
                LayoutWatchAds.SetActive(true);
                GetComponent<Image>().sprite = ButtonGreen;
                break;
            case PopupBooster.EBoosterMode.Free:
                LayoutMedals.SetActive(false);
                LayoutFree.SetActive(true);
                LayoutWatchAds.SetActive(false);
                GetComponent<Image>().sprite = ButtonPurle;
                break;
        }
    }
}
