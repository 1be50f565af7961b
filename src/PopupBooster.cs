/*
 * Shows a pre-run popup offering two boosters, a helicopter and double medals, each paid with
 * medals, a rewarded ad or a saved free stock. Show chooses each button's mode from the free
 * counts, ad availability and the ads setting, then registers for ad availability updates so a
 * button can switch to ad mode while the popup is open. A press goes through the nested
 * BoosterButton, which charges medals or starts an ad. Ad callbacks only set flags, and the
 * button's Update, driven by the popup's Update, applies the reward on the next frame. The chosen
 * booster is left in the static boosterResult, and the popup hides after a choice, a skip, or when
 * m_popupShowTime runs out with no ad in progress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GartaNix;

public class PopupBooster : UIElement {
    /// <summary>
    /// Ads_Disable shows the watch-ad label but OnClick ignores it.
    /// </summary>
    public enum EBoosterMode {
        Medal = 0,
        Ads,
        Free,
        Ads_Disable,
    }
    public enum BoosterType {
        NONE = 0,
        DOUBLE_MEDAL,
        HELICOPTER
    }
    /// <summary>
    /// Wraps one booster button: it keeps the mode and price, writes the label to every Text child,
    /// and runs DoIt once the cost is paid.
    /// </summary>
    private class BoosterButton
    {
        public Action DoIt { get; set; }
        public bool IsTriggeringAd { get { return isTriggeringAd; } }
        public bool IsRewardCallback { get { return isRewardCallback; } }
        private IconAdsSwitcher switcher;
        private Text[] text;
        private int price;
        private string pointcut_name;
        /// <summary>
        /// Set by a successful ad reward; a non-empty value on the next Update means the booster is
        /// granted.
        /// </summary>
        private string rewardName = string.Empty;
        private EBoosterMode mode;
        private bool isRewardCallback;
        private bool isTriggeringAd;

        /// <summary>
        /// Shows a price of 300 until Show calls SetMode with the configured cost.
        /// </summary>
        public BoosterButton(GameObject go, EBoosterMode mode = EBoosterMode.Medal)
        {
            switcher = go.GetComponentInChildren<IconAdsSwitcher>();
            // Inactive Text children are included, so hidden labels stay in step with the visible
            // one.
            text = go.GetComponentsInChildren<Text>(true);
            SetMode(mode, 300);
            isRewardCallback = false;
            isTriggeringAd = false;
        }

        public void SetPointcut(string pointcut)
        {
            pointcut_name = pointcut;
        }

        public string GetPointcut()
        {
            return pointcut_name;
        }

        /// <summary>
        /// A price of -1 keeps the stored price, so a fallback to Medal shows the last cost: after
        /// SetMode(Medal, 500), SetMode(Ads, -1) and then SetMode(Medal, -1) show 500 again. Free
        /// mode shows the UI_FREE text followed by freeCount in parentheses.
        /// </summary>
        public void SetMode(EBoosterMode mode, int price, int freeCount = 0)
        {
            switcher.SetDisplay(mode);
            if (price != -1)
                this.price = price;
            this.mode = mode;
            switch (mode)
            {
                case EBoosterMode.Medal:
                    foreach (var item in text)
                        item.text = this.price.ToString();
                    break;
                case EBoosterMode.Ads:
                case EBoosterMode.Ads_Disable:
                    foreach (var item in text)
                        item.text = Localization.Instance.GetString("UI_WATCHAD");
                    break;
                case EBoosterMode.Free:
                    foreach (var item in text)
                        item.text = string.Format("{0} ({1})", Localization.Instance.GetString("UI_FREE"), freeCount);
                    break;
            }
        }

        public int GetPrice()
        {
            return price;
        }

        public EBoosterMode GetMode()
        {
            return mode;
        }

        /// <summary>
        /// Applies ad results on the main loop. After any ad callback it hides loading; if a reward
        /// name arrived it runs DoIt and closes the mission list, and otherwise the button drops
        /// back to Medal mode at its stored price.
        /// </summary>
        public void Update()
        {
            if (isRewardCallback)
            {
                isRewardCallback = false;
                UIManager.Instance.HideLoading();
                if (!rewardName.Equals(string.Empty))
                {
                    rewardName = string.Empty;
                    DoIt();
                    UIManager.Instance.CloseMissionList();
                }
                else
                    SetMode(EBoosterMode.Medal, -1);
            }
        }

        /// <summary>
        /// Medal mode charges and saves medals before DoIt. Ads mode starts a rewarded ad and
        /// returns without closing the mission list, which Update does once a reward arrives. Free
        /// runs DoIt, and the popup's handler then takes one from the free stock.
        /// </summary>
        public void OnClick()
        {
            switch (mode)
            {
                case EBoosterMode.Medal:
                    // With 250 medals and a price of 300, the error popup is shown, pausing the
                    // game while it is open, and nothing is charged.
                    if (GameSave.Instance.MedalAmount < price)
                    {
                        var popup = UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_OK, delegate() { Game.Instance.Pause(); }) as DialogPopup;
                        popup.SetContent(PopupScene.PopupType.POPUP_OK, Localization.Instance.GetString("UI_ERROR_MEDALS"), Localization.Instance.GetString("UI_NOT_ENOUGHT_MEDAL"));
                        popup.SetAction(null, null, delegate () { Game.Instance.Unpause(); });
                        return;
                    }

                    SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.BUY_ITEM);
                    GameSave.Instance.MedalAmount -= price;
                    GameSave.Instance.SaveLastMedal();
                    DoIt();
                    break;
                case EBoosterMode.Ads:
                    if (Singleton<LoopWrapper>.Instance.IsOnline && Singleton<LoopWrapper>.Instance.IsIVAdsAvailable(pointcut_name))
                    {
                        // Stops a second tap from starting another ad while one is still running.
                        if (!isTriggeringAd)
                        {
                            Singleton<LoopWrapper>.Instance.HideInterstitial();
                            isTriggeringAd = true;
                            Game.Instance.Pause();
                            UIManager.Instance.ShowLoading();
                            LoopWrapper.AdsIvPointcutRequest ads_requrest = new LoopWrapper.AdsIvPointcutRequest(pointcut_name);
                            // Each callback unpauses and sets isRewardCallback so Update hides
                            // loading next frame; only a successful reward stores the name that
                            // makes Update grant the booster.
                            ads_requrest.onIncentivizedAdReward = delegate (bool res, string rewardName, int rewardAmount, string location) {
                                if (res)
                                {
                                    Game.Instance.Unpause();
                                    isTriggeringAd = false;
                                    isRewardCallback = true;
                                    this.rewardName = rewardName;
                                }
                                else
                                {
                                    Game.Instance.Unpause();
                                    isTriggeringAd = false;
                                    isRewardCallback = true;
                                }
                            };
                            ads_requrest.onAdFinished = delegate (bool isWaiting) {
                                Game.Instance.Unpause();
                                isTriggeringAd = false;
                                isRewardCallback = true;
                            };
                            ads_requrest.onAdError = delegate () {
                                Game.Instance.Unpause();
                                isTriggeringAd = false;
                                isRewardCallback = true;
                                // An ad error also drops the button back to Medal mode at once.
                                SetMode(EBoosterMode.Medal, -1);
                            };
                            Singleton<LoopWrapper>.Instance.TriggerIVPointcut(ads_requrest);
                        }
                    }
                    else
                    {
                        // When offline or no ad is ready, the ads error popup is shown, pausing
                        // the game while it is open.
                        UIManager.Instance.PushAdsErrorPopup(delegate () { Game.Instance.Pause(); }, delegate () { Game.Instance.Unpause(); });
                    }
                    return;
                case EBoosterMode.Free:
                    DoIt();
                    break;
                case EBoosterMode.Ads_Disable:
                    return;
            }
            // Reached only by the Medal purchase and the Free path; the ad and disabled paths
            // return before this.
            UIManager.Instance.CloseMissionList();
        }
    }

    public Button watchVideoButton;
    public Button medalButton;

    /// <summary>
    /// Bound to medalButton and the helicopter booster, while doubleCoinButton is bound to
    /// watchVideoButton and the double-medal booster.
    /// </summary>
    private BoosterButton rocketButton;
    private BoosterButton doubleCoinButton;
    private int enterTimes;

    private const int ADS_SUGGEST_FEQUENCY = 3;

    private float runTime;
    /// <summary>
    /// Seconds the popup may stay enabled before Update skips it.
    /// </summary>
    public float m_popupShowTime;

    /// <summary>
    /// Set by Enable and cleared by Hide; while false, presses are ignored and the auto-skip timer
    /// does not advance.
    /// </summary>
    private bool isEnabled;
    /// <summary>
    /// Only flags the request for callers of NeedDestroy; this class does not destroy the object
    /// itself.
    /// </summary>
    private bool needDestroy;

    private LoopWrapper.IVAdsAvailableCallback ivAdsAvailableCallback;

    public GameObject m_helicopterContainer;
    public GameObject m_doubleMedalsContainer;

    /// <summary>
    /// Reset to NONE by Show and set when a booster is chosen; a skip or timeout leaves it at NONE,
    /// and it can still be read after the popup hides.
    /// </summary>
    public static BoosterType boosterResult;

    public void Awake()
    {
        rocketButton = new BoosterButton(medalButton.gameObject, EBoosterMode.Medal);
        doubleCoinButton = new BoosterButton(watchVideoButton.gameObject, EBoosterMode.Medal);

        rocketButton.DoIt = StartGameWithRocketBooster;
        doubleCoinButton.DoIt = StartGameWithMedalBooster;

        rocketButton.SetPointcut("enter_section_boostmotobot");
        doubleCoinButton.SetPointcut("enter_section_boostenergy");
        enterTimes = 0;
        isEnabled = false;
        needDestroy = false;
    }

    /// <summary>
    /// Resets the timer and result, then picks each button's mode in priority order: Free when the
    /// saved stock is above zero, else Ads when online with an ad ready and ads enabled, else
    /// Medal.
    /// </summary>
    public void Show()
    {
        GetComponent<Animator>().SetTrigger("Show");

        runTime = 0;
        boosterResult = BoosterType.NONE;
        enterTimes++;

        int rocket_price = GameSettingMgr.Instance.GetRocketBoosterCost(); 
        int double_price = GameSettingMgr.Instance.GetDoubleBoosterCost();
        var rocket_mode = EBoosterMode.Medal;
        var double_mode = EBoosterMode.Medal;

        bool rocket_ads_available = Singleton<LoopWrapper>.Instance.IsOnline && Singleton<LoopWrapper>.Instance.IsIVAdsAvailable(rocketButton.GetPointcut()) && !GameSettingMgr.Instance.IsDisabledAds();
        bool double_ads_available = Singleton<LoopWrapper>.Instance.IsOnline && Singleton<LoopWrapper>.Instance.IsIVAdsAvailable(doubleCoinButton.GetPointcut()) && !GameSettingMgr.Instance.IsDisabledAds();

        if (rocket_ads_available)
        {
            rocket_mode = EBoosterMode.Ads;
        }
        else
            Singleton<LoopWrapper>.Instance.TriggerPointcut(rocketButton.GetPointcut());

        if (double_ads_available)
        {
            double_mode = EBoosterMode.Ads;
        }
        else if (rocket_ads_available)
            Singleton<LoopWrapper>.Instance.TriggerPointcut(doubleCoinButton.GetPointcut());

        int free_double_count = 0;
        int free_helicopter_count = 0;
        if (GameSave.Instance.BoosterDoubleMedalsAmount > 0)
        {
            double_mode = EBoosterMode.Free;
            free_double_count = GameSave.Instance.BoosterDoubleMedalsAmount;
        }

        if (GameSave.Instance.BoosterHelicopterAmount > 0)
        {
            rocket_mode = EBoosterMode.Free;
            free_helicopter_count = GameSave.Instance.BoosterHelicopterAmount;
        }

        rocketButton.SetMode(rocket_mode, rocket_price, free_helicopter_count);
        doubleCoinButton.SetMode(double_mode, double_price, free_double_count);

        // A booster stays visible unless it is in Medal mode and unaffordable; e.g. 100 medals
        // with a cost of 300 hides it.
        bool helicopterContainerActive = rocket_mode == EBoosterMode.Ads || (GameSave.Instance.MedalAmount >= rocket_price) || rocket_mode == EBoosterMode.Free;
        bool doubleMedalsContainerActive = double_mode == EBoosterMode.Ads || (GameSave.Instance.MedalAmount >= double_price) || double_mode == EBoosterMode.Free;
        m_helicopterContainer.SetActive(helicopterContainerActive);
        m_doubleMedalsContainer.SetActive(doubleMedalsContainerActive);

        if(!GameSettingMgr.Instance.IsDisabledAds()) {
            // One delegate instance is kept so Hide unregisters exactly the callback that was
            // registered.
            if (ivAdsAvailableCallback == null)
            {
                ivAdsAvailableCallback = new LoopWrapper.IVAdsAvailableCallback(OnIVAdsAvailable);
            }

            Singleton<LoopWrapper>.Instance.RegisterIVAdsAvailableCallback(ivAdsAvailableCallback);
        }

        SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.POPUP);
    }

    public void Enable()
    {
        isEnabled = true;
    }

    public void Destroy()
    {
        needDestroy = true;
    }

    public bool NeedDestroy()
    {
        return needDestroy;
    }

    /// <summary>
    /// Runs as DoIt after payment: by the button's current mode it uses up one free helicopter and
    /// saves, or logs the medal spend or ad reward, then records the result and hides.
    /// </summary>
    private void StartGameWithRocketBooster()
    {
        if (rocketButton.GetMode() == EBoosterMode.Free)
        {
            GameSave.Instance.BoosterHelicopterAmount--;
            GameSave.Instance.Save();
        }


        if (rocketButton.GetMode() == EBoosterMode.Medal)
        {
            Debug.Log("rocketButton.GetPrice() = " + rocketButton.GetPrice());
            Singleton<TrackingMgr>.Instance.CurrencySpent(TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_MOTOBOT_PUSH, rocketButton.GetPrice(), TrackingEvents.TRACKING_SPEND_ACTION.TRACKING_SPEND_ACTION_BUY, TrackingEvents.TRACKING_SCREEN.TRACKING_SCREEN_BOOSTER);
        }
            
        if (rocketButton.GetMode() == EBoosterMode.Ads)
        {
            Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_AD_REWARD, 0, 0, string.Empty, TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_MOTOBOT_PUSH, 1);
        }

        boosterResult = BoosterType.HELICOPTER;
        Hide();
    }

    private void StartGameWithMedalBooster()
    {
        if (doubleCoinButton.GetMode() == EBoosterMode.Free)
        {
            GameSave.Instance.BoosterDoubleMedalsAmount--;
            GameSave.Instance.Save();
        }

        if (doubleCoinButton.GetMode() == EBoosterMode.Medal)
            Singleton<TrackingMgr>.Instance.CurrencySpent(TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_BELLBOT_DOUBLE_ENERGY, doubleCoinButton.GetPrice(), TrackingEvents.TRACKING_SPEND_ACTION.TRACKING_SPEND_ACTION_BUY, TrackingEvents.TRACKING_SCREEN.TRACKING_SCREEN_BOOSTER);

        if (doubleCoinButton.GetMode() == EBoosterMode.Ads)
        {
            Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_AD_REWARD, 0, 0, string.Empty, TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_BELLBOT_DOUBLE_ENERGY, 1);
        }

        boosterResult = BoosterType.DOUBLE_MEDAL;
        Hide();
    }

    /// <summary>
    /// Works once per Enable; later calls return early, so a timeout or second tap after a choice
    /// does not repeat the animation, unregistering or sound.
    /// </summary>
    public void Hide()
    {
        if (!isEnabled)
            return;
        isEnabled = false;

        GetComponent<Animator>().SetTrigger("Hide");

        if (ivAdsAvailableCallback != null)
            Singleton<LoopWrapper>.Instance.UnRegisterIVAdsAvailableCallback(ivAdsAvailableCallback);

        if (m_helicopterContainer.activeSelf || m_doubleMedalsContainer.activeSelf)
            SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.OBJECTIVE_COMPLETE_OUT);
    }

    public void OnRocketButtonPress()
    {
        if (!isEnabled)
            return;
        rocketButton.OnClick();
    }

    public void OnSkipButtonPressed()
    {
        if (!isEnabled)
            return;

        Hide();
    }

    public void OnWatchVideoButtonPress()
    {
        // Presses are also ignored while the watch-video Button component is disabled.
        if (!watchVideoButton.enabled || !isEnabled)
            return;

        doubleCoinButton.OnClick();
    }

    /// <summary>
    /// When an ad becomes ready for a button not in Free mode, shows its container and switches it
    /// to Ads at its stored price.
    /// </summary>
    public void OnIVAdsAvailable(string location, bool isAvailable)
    {
        bool isRocketPointcut = location.Equals(rocketButton.GetPointcut());
        bool isDoubleMedalPointcut = location.Equals(doubleCoinButton.GetPointcut());

        if (isAvailable)
        {
            var button = isRocketPointcut ? rocketButton : doubleCoinButton;

            if (button.GetMode() != EBoosterMode.Free)
            {
                if (isRocketPointcut && !m_helicopterContainer.activeSelf)
                    m_helicopterContainer.SetActive(true);


                if (isDoubleMedalPointcut && !m_doubleMedalsContainer.activeSelf)
                    m_doubleMedalsContainer.SetActive(true);
                
                button.SetMode(EBoosterMode.Ads, -1);
            }
        }
        // After a helicopter pointcut update, triggers the double-medal pointcut if its ad is
        // still not ready.
        if (isRocketPointcut && !Singleton<LoopWrapper>.Instance.IsIVAdsAvailable(doubleCoinButton.GetPointcut()))
        {
            Singleton<LoopWrapper>.Instance.TriggerPointcut(doubleCoinButton.GetPointcut());
        }
    }

    /// <summary>
    /// The buttons update even while disabled, so an ad result that arrives after Hide is still
    /// applied.
    /// </summary>
    void Update()
    {
        rocketButton.Update();
        doubleCoinButton.Update();
        if (!isEnabled)
            return;
        runTime += Time.deltaTime;
        // The auto-skip waits for any running ad or pending result; e.g. with m_popupShowTime at
        // 5, a popup open for 6 s skips only once both buttons are idle.
        if (runTime > m_popupShowTime && !rocketButton.IsTriggeringAd && !rocketButton.IsRewardCallback && !doubleCoinButton.IsTriggeringAd && !doubleCoinButton.IsRewardCallback)
            OnSkipButtonPressed();
    }
}
