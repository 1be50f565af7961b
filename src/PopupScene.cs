/*
 * Base class for popups: each one reports the POPUP menu type and says it can be seen through,
 * plays the popup sound when created and the objective-out sound when it starts closing.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PopupScene : MenuScene
{
    public enum PopupType
    {
        NONE = -1,

        POPUP_QUESTION,
        POPUP_OK,
        POPUP_RATEGAME,
        POPUP_REWARD
    }

    public enum CommonPopupButton
    {
        BUTTON_CANCEL = 0,
        BUTTON_CONFIRM,
        BUTTON_OK
    }

    public override MenuType GetMenuType()
    {
        return MenuType.POPUP;
    }

    public override bool CanSeeThrough()
    {
        return true;
    }

    /// <summary>
    /// Subclasses override this; NONE marks a popup without its own type.
    /// </summary>
    public virtual PopupType GetPopupType()
    {
        return PopupType.NONE;
    }

    public override void OnCreateMenu()
    {
        base.OnCreateMenu();

		SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.POPUP);
    }

    public override void OnStartCloseMenu()
    {
        base.OnStartCloseMenu();

		SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.OBJECTIVE_COMPLETE_OUT);
    }
}
