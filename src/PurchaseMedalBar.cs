/*
 * Hands out the medal bar's icon and text objects and shows or hides the whole bar through
 * SetActive.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseMedalBar : UIElement
{
    public GameObject m_Icon;
    public GameObject m_Text;

    void Awake()
    {

    }


    public GameObject GetPurchaseIconMedalBar()
    {
        return m_Icon;
    }
    public GameObject GetPurchaseTextMedalBar()
    {
        return m_Text;
    } 

    public void SetActive(bool val)
    {
        this.gameObject.SetActive(val);
    }

}
