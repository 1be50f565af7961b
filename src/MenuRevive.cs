/*
 * Runs the revive offer after a lost run. A countdown ticks in Update and skips the revive when it
 * runs out. Meanwhile the player can watch a rewarded ad or spend medals to continue. Each open
 * picks the ad button when an IV ad is ready and ads are allowed, and otherwise the medal button
 * priced for the current revive number. Both outcomes pop the menu and pass the choice to
 * Game.SetRevivable in the pop callback. Ad results arrive through three callbacks that all lead
 * to FinishWatchVideo, where hasAdsResult lets only the first result act.
 */
using System.Collections;
using GartaNix;
using UnityEngine;
using UnityEngine.UI;

public class MenuRevive : MenuScene
{
    public GameObject watchVideoButton;
    public GameObject currencyButton;

    /// <summary>
    /// Starting value, in seconds, for the countdown.
    /// </summary>
    public float popUpCountDown = 3;
    //The current time
    private float currentTimerCount;
    //Tmp for detect the last timer number
    private float lastTimerCount;

    public int medalsNeedToRevive;
    public Text MedalsToReviveText;
    

    //Show the timer to user
    public Transform m_CountdownPanel;

    public GameObject ButttonMedals;
    public Image ButtonMedalsImage;
    public Image ButtonMedalsIcon;

    /// <summary>
    /// Cleared when an ad is requested and set by the first FinishWatchVideo, so later callbacks
    /// for the same request neither revive nor skip again.
    /// </summary>
    bool hasAdsResult;

    public Text ResultDistance;

    public Text ResultText;

    public Material GrayMaterial;

    public GameObject buttonsLayout;

    public override MenuScene.MenuType GetMenuType()
    {
        return MenuScene.MenuType.MENU_REVIVE;
    }

    // Update is called once per frame
    public void Update()
    {
        // The timer is frozen while the menu is not shown, including during ad playback, because
        // OnWatchVideoButtonPress clears isMenuShow.
        if (!isMenuShow)
        {
            return;
        }
        //Do the animation for count down
        currentTimerCount -= Time.deltaTime;

        //If a new number
        if (Mathf.Ceil(currentTimerCount) != lastTimerCount)
        {
            //If this number bigger than 1, show wait
            if (lastTimerCount >= 1)
            {
                UpdateTextCountDown((int)Mathf.Ceil(currentTimerCount));
            }
            else
            {
                //Else , continue gameplay
                OnSkipButtonPressed();
            }
        }
    }

    //Show a text countdown with the animation 
    public void UpdateTextCountDown(int time)
    {
        //Turn off all child on panel CountDown
        for (int i = 0; i < m_CountdownPanel.childCount; i++)
        {
            m_CountdownPanel.GetChild(i).gameObject.SetActive(false);
        }
        //Active the child need
        Transform countDownItem = m_CountdownPanel.Find("number_" + time);
        if (countDownItem)
        {
            countDownItem.gameObject.SetActive(true);
            SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.COUNTDOWN, false, false);
        }
        lastTimerCount = time;
    }

    public override void OnCreateMenu()
    {
        base.OnCreateMenu();
        SoundMgr.Instance.StopEnvironmentSound(1.5f);
        UIManager.Instance.ShowPurchaseTopbar();
        // Both start equal, so Update sees no change until the timer drops below 2 (with a value
        // of 3).
        currentTimerCount = lastTimerCount = popUpCountDown;
        UpdateTextCountDown((int)currentTimerCount);

        //Set result text
        int distance = (int)Game.Instance.GetNormalRunDistance();
        int bestdistance = Singleton<RunRecord>.Instance.Get(RecordElement.DISTANCE_BEST);
        ResultDistance.text = Localization.Instance.GetLocalizeNumber(distance) + " " + Localization.Instance.GetString("UI_DISTANCE_UNIT");
        //if the distance bigger than best then show different txt
        if (distance < bestdistance)
        {
            ResultText.text = string.Format(Localization.Instance.GetString("UI_LOSE"),
                Localization.Instance.GetLocalizeNumber(bestdistance - distance + 1));
        }
        else
        {
            ResultText.text = string.Format(Localization.Instance.GetString("UI_LOSE_BEATRECORD"),
                Localization.Instance.GetLocalizeNumber(distance - bestdistance));
        }

        SoundMgr.Instance.PlaySFX(SoundMgr.Instance.GetSoundPackEnviroment().loseMusic, SoundDefine.GroupName.UseMusicMixer, false, false);
    }

    IEnumerator ReactiveButtonsLayout()
    {
        buttonsLayout.SetActive(false);
        // The layout is off for the rest of the frame and on again at its end, after
        // OnStartOpenMenu has chosen which button is active.
        yield return new WaitForEndOfFrame();
        buttonsLayout.SetActive(true);
    }

    void InitializeAdsButton()
    {
        //Active watch video
        watchVideoButton.SetActive(true);
        //Turn off currency
        currencyButton.SetActive(false);
    }

    void InitializeCurrencyButton()
    {
        // The cost depends on how many revives this run has had and is recomputed on every open.
        medalsNeedToRevive = GameSettingMgr.Instance.GetReviveCost(Game.Instance.GetReviveNumber());
        MedalsToReviveText.text = Localization.Instance.GetLocalizeNumber(medalsNeedToRevive);

        //Change color to gray
        if (medalsNeedToRevive > GameSave.Instance.MedalAmount)
        {
            ButtonMedalsIcon.material = GrayMaterial;
            ButtonMedalsImage.material = GrayMaterial;
        }
        else
        {
            ButtonMedalsIcon.material = null;
            ButtonMedalsImage.material = null;
        }
        //Active currency panel
        currencyButton.SetActive(true);
        //Turn off watch video
        watchVideoButton.SetActive(false);
    }

    public override void OnStartOpenMenu()
    {
        base.OnStartOpenMenu();
        StartCoroutine(ReactiveButtonsLayout());
        //If it has the ads for revive
        if (Singleton<LoopWrapper>.Instance.IsIVAdsAvailable("enter_section_revive_popup")
            && !GameSettingMgr.Instance.IsDisabledAdOnReviveRun() && !GameSettingMgr.Instance.IsDisabledAds())
        {
            InitializeAdsButton();
        }
        else
        {
            InitializeCurrencyButton();
        }

        if (!GameSettingMgr.Instance.IsDisabledAds())
        {
            Singleton<LoopWrapper>.Instance.TriggerPointcut("enter_section_revive_banner");
        }

        UIManager.Instance.UpdatePurchaseCounter();
    }

    public override void OnStartCloseMenu()
    {
        base.OnStartCloseMenu();
        Singleton<LoopWrapper>.Instance.HideBanner();
        UIManager.Instance.HidePurchaseTopbar();
    }

    public override void OnDestroyMenu()
    {
        base.OnDestroyMenu();
    }

    public void OnIVAdsAvailable(string location, bool isAvailable)
    {
        // When an ad becomes ready later, the watch button is turned on without changing the
        // currency button, and the layout is refreshed the same way as on open.
        if (isAvailable && location.Equals("enter_section_revive_popup"))
        {
            buttonsLayout.SetActive(false);
            watchVideoButton.SetActive(true);
            StartCoroutine(ReactiveButtonsLayout());
        }
    }

    //Handle event callback
    public void OnContinousButtonPress()
    {
        if (isMenuShow)
        {
            int currentMedals = GameSave.Instance.MedalAmount;
            // The check uses the cost set by InitializeCurrencyButton on the last open.
            if (currentMedals >= medalsNeedToRevive)
            {
                GameSave.Instance.MedalAmount -= medalsNeedToRevive;
                SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.BUY_ITEM, false, false);
                RevivePlayer();
                Singleton<TrackingMgr>.Instance.CurrencySpent(TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_REVIVE, medalsNeedToRevive, TrackingEvents.TRACKING_SPEND_ACTION.TRACKING_SPEND_ACTION_BUY, TrackingEvents.TRACKING_SCREEN.TRACKING_SCREEN_CONTINUE, 0);
            }
            else
            {
                SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.ERROR, false, false);
                // The delegate given to PushPopup pauses the game, and SetAction's third delegate
                // unpauses it.
                DialogPopup dialogPopup = UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_OK, delegate
                {
                    Game.Instance.Pause();
                }) as DialogPopup;
                dialogPopup.SetContent(PopupScene.PopupType.POPUP_OK, Localization.Instance.GetString("UI_ERROR_MEDALS"), Localization.Instance.GetString("UI_NOT_ENOUGHT_MEDAL"), false);
                dialogPopup.SetAction(null, null, delegate
                {
                    Game.Instance.Unpause();
                });
            }
        }
    }

    //Unpause and continue game
    public void RevivePlayer()
    {
        UIManager.Instance.ShowIngameTopbar();
        UIManager.Instance.SetDashbarActive(true);
        Singleton<RunRecord>.Instance.Add(RecordElement.REVIVE, 1);

        SoundMgr.Instance.PlayEnvironmentSound(1.5f);

        // SetRevivable(true) runs only once the pop has finished.
        UIManager.Instance.PopMenu(delegate
        {
            Game.Instance.SetRevivable(true);
        });
    }

    private void OnAdsSuccessCallback(bool res, string rewardName, int amount, string location)
    {
        FinishWatchVideo(res);
    }

    private void OnAdsFailedCallback()
    {
        FinishWatchVideo(false);
    }

    private void OnAdsFinishCallback(bool isWaitingDelivery)
    {
        if (isWaitingDelivery)
        {
            // The reward is still to come; the revive is skipped only if it never arrives.
            StartCoroutine(SkipIfNoReward());
            return;
        }
        FinishWatchVideo(false);
    }

    // Three seconds is the wrapper's default wait for a reward's delivery.
    IEnumerator SkipIfNoReward()
    {
        yield return new WaitForSecondsRealtime(3f);
        FinishWatchVideo(false);
    }

    public void OnWatchVideoButtonPress()
    {
        if (isMenuShow)
        {
            //If it has ads, watch ads else call error popup

            if (Singleton<LoopWrapper>.Instance.IsOnline && Singleton<LoopWrapper>.Instance.IsIVAdsAvailable("enter_section_revive_popup"))
            {
                watchVideoButton.SetActive(false);
                // Clearing isMenuShow stops the countdown and makes skip, medal and watch presses
                // do nothing while the ad plays.
                isMenuShow = false;
                UIManager.Instance.ShowLoading();

                var adsIvRequestEvent = new LoopWrapper.AdsIvPointcutRequest("enter_section_revive_popup", false);
                adsIvRequestEvent.onIncentivizedAdReward = OnAdsSuccessCallback;
                adsIvRequestEvent.onAdError = OnAdsFailedCallback;
                adsIvRequestEvent.onAdFinished = OnAdsFinishCallback;

                // Reset before triggering, so the first callback of this request is the one that
                // takes effect.
                hasAdsResult = false;
                //==================IvRequestEvent create====================//
                Singleton<LoopWrapper>.Instance.TriggerIVPointcut(adsIvRequestEvent);
                //===================================================//
            }
            else
            {
                UIManager.Instance.PushAdsErrorPopup(null, null);
            }
        }
    }


    //Finish watch video when an event was callback
    void FinishWatchVideo(bool success)
    {
        // Only the first result acts. Example: a reward callback revives, and then a finish
        // callback waiting for delivery starts SkipIfNoReward, whose later false is ignored.
        if (!hasAdsResult)
        {
            UIManager.Instance.HideLoading();
            if (success)
            {
                GameSettingMgr.Instance.IncreaseAdsPerRevive();
                RevivePlayer();
            }
            else
            {
                SkipRevive();
            }
            hasAdsResult = true;
        }

        // Runs on every callback, even ignored ones, and triggers the pointcut again when no ad is
        // ready for this location.
        if (!Singleton<LoopWrapper>.Instance.IsIVAdsAvailable("enter_section_revive_popup"))
        {
            // Can prepare IV
            Singleton<LoopWrapper>.Instance.TriggerPointcut("enter_section_revive_popup");
        }
    }

    //Handle button
    public void OnSkipButtonPressed()
    {
        if (isMenuShow)
        {
            SkipRevive();
        }
    }

    //Skip the revive
    void SkipRevive()
    {
        SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.END_AP, false, false);

        // Update's automatic skip also arrives here through OnSkipButtonPressed, so a timeout and
        // a manual skip end the same way.
        UIManager.Instance.PopMenu( delegate
        {
            Game.Instance.SetRevivable(false);
        });
    }

    public override void OnBackPressed()
    {
        OnSkipButtonPressed();
    }

}
