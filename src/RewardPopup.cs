using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup showing a reward's icon and text; the claim action runs once the popup has closed.
/// </summary>
public class RewardPopup : PopupScene
{
    public Image m_rewardIcon;
    public Text m_rewardDescription;

    private Action m_claimCallback;

    public override PopupType GetPopupType()
    {
        return PopupType.POPUP_REWARD;
    }

    public void SetContent(Sprite icon, string desc, Action claim)
    {
        m_rewardIcon.sprite = icon;
        m_rewardDescription.text = desc;
        m_claimCallback = claim;
    }

    public void OnClaimButtonPressed()
    {
        UIManager.Instance.PopMenu(m_claimCallback);
    }

    /// <summary>
    /// Back claims too, so the reward is never lost by leaving the popup.
    /// </summary>
    public override void OnBackPressed()
    {
        OnClaimButtonPressed();
    }
}
