/*
 * Question popup that shows a text and runs the yes or no action given to Setup when the matching
 * button is clicked, so Setup must come before either click.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

public class PopupQuestion : PopupScene
{
    public Text questionText;

    private Action yesTapDelegate;
    private Action noTapDelegate;

    public override PopupType GetPopupType()
    {
        return PopupType.POPUP_QUESTION;
    }

    public void Setup(string question, Action yesFunction, Action noFunction)
    {
        questionText.text = question;
        yesTapDelegate = yesFunction;
        noTapDelegate = noFunction;
    }

    public void OnYesButtonClick()
    {
        yesTapDelegate();
    }

    public void OnNoButtonClick()
    {
        noTapDelegate();
    }
}
