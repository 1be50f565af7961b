/*
 * Age-and-gender gate menu. It collects the player's age and gender, passes them to Coppa,
 * LoopWrapper and tracking, then either shows the under-age block or replaces itself with the main
 * menu. After Accept, one of two paths finishes the flow: the LoopWrapper set-age callback, or a
 * local check. The local check runs at once when offline, or when a delayed job fires before the
 * callback arrives. The shared isDone flag lets only the first path act. Start hides the purchase
 * top bar and OnDestroyMenu restores it.
 */
using UnityEngine;
using UnityEngine.UI;
using GartaNix;

public class MenuAgeGate : MenuScene
{
    public InputField m_inputAge;
    public Toggle m_genderMale;
    public Toggle m_genderFemale;
    public GameObject m_UnderAge;
    public GameObject m_buttonAccept;
    public GameObject m_ageCheckmark;
    public Text enterGender;
    public Text BlockDescription;
    /// <summary>
    /// Stored as 1 for male and 2 for female and sent to tracking.
    /// </summary>
    private int gender;
    private int age;
    /// <summary>
    /// Set by whichever completion path runs first; the other path then does nothing.
    /// </summary>
    private bool isDone;
    public override MenuType GetMenuType()
    {
        return MenuType.MENU_AGE_GATE;
    }

    public override void Start()
    {
        base.Start();
        if (m_ageCheckmark != null)
            m_ageCheckmark.SetActive(false);
        UIManager.Instance.HidePurchaseTopbar();

        Coppa.COPPA_FLOW currentFlow = Coppa.GetCoppaFlow();
        // When the flow is already blocked, the stored age is shown, Accept is hidden and the
        // block panel opens; the checkmark appears only for a positive stored age.
        if (currentFlow == Coppa.COPPA_FLOW.BLOCKED)
        {
            uint ageResult = LoopWrapper.Instance.GetAge();
            m_buttonAccept.SetActive(false);
            m_inputAge.text = ageResult.ToString();

            ShowUnderAge();
            if (ageResult > 0)
            {
                if (m_ageCheckmark != null)
                    m_ageCheckmark.SetActive(true);
            }
        }
    }

    private void ShowUnderAge()
    {
        int minAge = Coppa.GetMinAge();
        // Only occurrences of "13" in the current text are replaced, and the text is rewritten in
        // place, so later calls find nothing to change unless the minimum age is itself 13.
        BlockDescription.text = BlockDescription.text.Replace("13", minAge.ToString());
        m_UnderAge.SetActive(true);
    }

    public override void OnCreateMenu()
    {
        enterGender.text = Localization.Instance.GetString("UI_ENTERGENDER");
    }

    public override void OnDestroyMenu()
    {
        base.OnDestroyMenu();
        UIManager.Instance.ShowPurchaseTopbar();
    }

    void Enable()
    {
        m_buttonAccept.SetActive(true);
        m_UnderAge.SetActive(false);
    }

    public void OnPolicyPressed()
    {
        // Each legal-document button needs a connection; offline it shows a no-internet popup with
        // the error sound instead.
        if (LoopWrapper.Instance.IsOnline)
        {
            LoopWrapper.Instance.ShowPrivacyPolicy();
        }
        else
        {
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);        
        }
    }

    public void OnTermOfUsePressed()
    {
        if (LoopWrapper.Instance.IsOnline)
        {
            LoopWrapper.Instance.ShowTermsOfUse();
        }
        else
        {
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
        }
    }

    public void OnAgreementPressed()
    {
        if (LoopWrapper.Instance.IsOnline)
        {
            LoopWrapper.Instance.ShowEULA();
        }
        else
        {
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
        }
    }

    public void OnAcceptPressed()
    {
        // Accept requires non-empty text that parses as an int, an age above zero and one gender
        // toggle on; any failure shows the same error popup.
        if (m_inputAge.text.Length > 0)
        {
            try
            {
                // int.Parse throws on non-numeric or out-of-range text, and the catch turns that
                // into the error popup.
                age = int.Parse(m_inputAge.text);
            }
            catch
            {
                Utility.Log("Exception: age parse error");
                ShowErrorPopup();
                return;
            }

            if (age > 0)
            {
                if (m_genderMale.isOn || m_genderFemale.isOn)
                {
                    isDone = false;
                    // The callback is registered before the age is submitted through Coppa.SetAge.
                    LoopWrapper.SetAgeCallback setAgeCallback = new LoopWrapper.SetAgeCallback(OnSetAgeCallback);
                    LoopWrapper.Instance.RegisterSetAgeCallback(setAgeCallback);
                    Coppa.SetAge((uint)age);
                    if (m_genderMale.isOn)
                    {
                        LoopWrapper.Instance.SetGender(LoopWrapper.Gender.MALE);
                        gender = 1;
                    }
                    else if (m_genderFemale.isOn)
                    {
                        LoopWrapper.Instance.SetGender(LoopWrapper.Gender.FEMALE);
                        gender = 2;
                    }

                    // Without a connection or an initialized service there is no callback to wait
                    // for, so the local check runs immediately.
                    if (!LoopWrapper.Instance.IsOnline || !LoopWrapper.Instance.IsGaiaInit())
                    {
                        CheckCoppaOffline();
                    }
                    else
                    {
                        UIManager.Instance.ShowLoading();

                        // Fallback: if the callback has not completed by the time this delayed job
                        // runs, loading is hidden and the local check decides instead.
                        JobScheduler.AddJobs(() =>
                        {
                            if (!isDone)
                            {
                                UIManager.Instance.HideLoading();
                                CheckCoppaOffline();
                            }
                        }, 5f);
                    }
                    return;
                }
            }

            ShowErrorPopup();
        }
        else
        {
            ShowErrorPopup();
        }
    }

    private void CheckCoppaOffline()
    {
        // Set first, so a callback that arrives later returns without acting.
        isDone = true;
        // Age is reported as 0 under the COPPA flow or below the minimum age; only otherwise is
        // the real age sent.
        if (Coppa.GetCoppaFlow() == Coppa.COPPA_FLOW.COPPA)
        {
            TrackingMgr.Instance.UserDemographicsInfo(0, gender);
        }
        else
        {
            if (age < Coppa.GetMinAge())
            {
                TrackingMgr.Instance.UserDemographicsInfo(0, gender);
            }
            else
            {
                TrackingMgr.Instance.UserDemographicsInfo(age, gender);
            }
        }
        if (Coppa.GetCoppaFlow() == Coppa.COPPA_FLOW.BLOCKED)
        {
            m_buttonAccept.SetActive(false);
            ShowUnderAge();
        }
        else
        {
            UIManager.Instance.ShowLoading();
            // Pops this menu first, then pushes the main menu and hides loading once that push
            // completes.
            UIManager.Instance.PopMenu(delegate ()
            {
                UIManager.Instance.PushMenu(MenuType.MENU_MAIN, delegate ()
                {
                    UIManager.Instance.HideLoading();
                });
            });
        }
    }

    void ShowErrorPopup()
    {
        string message = Localization.Instance.GetString("UI_AGE_GENDER_INPUT");
        UIManager.Instance.ShowErrorPopup(message);
    }

    public void OnQuitPressed()
    {
        // Dismisses the block panel and brings Accept back so an age can be entered again.
        m_buttonAccept.SetActive(true);
        m_UnderAge.SetActive(false);
    }

    public override void OnBackPressed()
    {
        // The back button cannot leave this menu.
        GartaNix.Utility.ShowCannotGoBack();
    }

    public void OnAgeValueEndEdit()
    {
        // The checkmark shows only when the text parses to a positive int; empty, unparsable, zero
        // or negative input hides it.
        if (m_inputAge.text.Length == 0)
        {
            if (m_ageCheckmark != null)
                m_ageCheckmark.SetActive(false);
            return;
        }

        {
            int value = 0;
            try
            {
                value = int.Parse(m_inputAge.text);
            }
            catch
            {
                if (m_ageCheckmark != null)
                    m_ageCheckmark.SetActive(false);
                Utility.Log("Exception: age parse error");
                return;
            }

            if (value > 0)
            {
                if (m_ageCheckmark != null)
                    m_ageCheckmark.SetActive(true);
            }
            else
            {
                if (m_ageCheckmark != null)
                    m_ageCheckmark.SetActive(false);
            }
        }
    }

    public void PlayToggleSound()
    {
        SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.CLICK_BUTTON);
    }

    public void Update()
    {
        NewVersionScreen.NVSUpdate();
    }

    private void OnSetAgeCallback (LoopWrapper.COMPLIANT_TYPE compliant)
    {
        // Unregisters on every call, including a late one that arrives after the fallback has
        // already run.
        LoopWrapper.Instance.UnRegisterSetAgeCallback(new LoopWrapper.SetAgeCallback(OnSetAgeCallback));
        if (isDone)
        {
            return;
        }
        isDone = true;
        // The compliance result is stored before the flow is read below.
        Coppa.SetIsCompliant(compliant);
        // The real age is tracked only when compliant and at or above the minimum age; otherwise 0
        // is sent.
        if (compliant == LoopWrapper.COMPLIANT_TYPE.TRUE && age >= Coppa.GetMinAge())
        {
            TrackingMgr.Instance.UserDemographicsInfo(age, gender);
        }
        else
        {
            TrackingMgr.Instance.UserDemographicsInfo(0, gender);
        }
        if (Coppa.GetCoppaFlow() == Coppa.COPPA_FLOW.BLOCKED)
        {
            // Loading is hidden here because the block panel stays on this menu.
            UIManager.Instance.HideLoading();
            m_buttonAccept.SetActive(false);
            ShowUnderAge();
        }
        else
        {
            UIManager.Instance.PopMenu(delegate ()
            {
                UIManager.Instance.PushMenu(MenuType.MENU_MAIN, delegate ()
                {
                    UIManager.Instance.HideLoading();
                });
            });
        }
    }
}
