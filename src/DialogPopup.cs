/*
 * Runs a yes/no or OK dialog. SetContent fills the texts and shows the buttons for the type,
 * SetAction stores the callbacks, and the button and back handlers run them. Unless keepPopup was
 * set, each handler first pops the menu through UIManager and runs its callback inside the PopMenu
 * callback. With keepPopup the dialog stays open and the callback runs at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogPopup : PopupScene
{
    public Text m_dialogTitle;
    public Text m_dialogDescription;
    public Button m_btnYes;
    public Button m_btnNo;
    public Button m_btnOK;

    protected System.Action m_confirmCallback;
    protected System.Action m_cancelCallback;
    protected System.Action m_okCallback;

    PopupType m_dialogType;

    bool keepPopupOnScreen = false;
    /// <summary>
    /// keepPopup is stored for the handlers below and applies until the next SetContent.
    /// </summary>
    public void SetContent(PopupType type, string title, string description, bool keepPopup = false)
    {
        m_dialogTitle.text = title;
        m_dialogDescription.text = description;
        keepPopupOnScreen = keepPopup;
        // Types other than POPUP_QUESTION and POPUP_OK leave the buttons as they were.
        switch (type)
        {
            case PopupType.POPUP_QUESTION:
            {
                m_btnOK.gameObject.SetActive(false);
                m_btnYes.gameObject.SetActive(true);
                m_btnNo.gameObject.SetActive(true);
                break;
            }
            case PopupType.POPUP_OK:
            {
                m_btnOK.gameObject.SetActive(true);
                m_btnYes.gameObject.SetActive(false);
                m_btnNo.gameObject.SetActive(false);
                break;
            }
        }
    }

    /// <summary>
    /// Each call replaces all three callbacks, so any omitted one becomes null.
    /// </summary>
    public void SetAction(System.Action actionConfirm = null, System.Action actionCancel = null, System.Action closeAction = null)
    {
        Debug.Log("set common popup action");
        m_confirmCallback = actionConfirm;
        m_cancelCallback = actionCancel;
        m_okCallback = closeAction;
    }

    public void OnButtonOKPress()
    {
	    if (keepPopupOnScreen)
	    {
		    m_okCallback.Invoke();
	    }
	    else
	    {
		    UIManager.Instance.PopMenu(() =>
		    {
			    if (m_okCallback != null)
			    {
				    m_okCallback.Invoke();
			    }
		    });
	    }
    }

    public void OnButtonConfirmPressed()
    {
        if (keepPopupOnScreen)
        {
            m_confirmCallback.Invoke();
        }
        else
        {
           UIManager.Instance.PopMenu(() =>
			{
				if (m_confirmCallback != null)
				{
				    m_confirmCallback.Invoke();
				}
			});
        }
    }
    public void OnButtonCancelPressed()
    {
        if (keepPopupOnScreen)
        {
            m_cancelCallback.Invoke();
        }
        else
        {
           UIManager.Instance.PopMenu(() =>
			{
				if (m_cancelCallback != null)
				{
				    m_cancelCallback.Invoke();
				}
			});
        }
    }

    /// <summary>
    /// Back prefers the cancel callback and falls back to the OK one; the confirm callback is never
    /// run from here.
    /// </summary>
    public override void OnBackPressed()
    {
	    if (keepPopupOnScreen)
	    {
		    if (m_cancelCallback != null)
		    {
			    m_cancelCallback.Invoke();
		    }
		    else if (m_okCallback != null)
		    {
			    m_okCallback.Invoke();
		    }
	    }
	    else
	    {
		    UIManager.Instance.PopMenu(() =>
		    {
			    if (m_cancelCallback != null)
			    {
				    m_cancelCallback.Invoke();
			    }
			    else if (m_okCallback != null)
			    {
				    m_okCallback.Invoke();
			    }
		    });
	    }
    }

    /// <summary>
    /// Clears the callbacks so a reused dialog can't run an earlier caller's actions.
    /// </summary>
    public void ResetPopupAction()
    {
        m_confirmCallback = null;
        m_cancelCallback = null;
        m_okCallback = null;
    }
}
