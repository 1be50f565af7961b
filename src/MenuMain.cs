/*
 * Runs the main menu scene. It keeps a copy of the shop's character list and an index into it.
 * Every swipe or button that moves the index recreates the menu player and calls RefreshUI, which
 * shows exactly one of the play, buy, share, claim or watch-ad-unlock controls for that character.
 * The lifecycle overrides pair up: OnCreateMenu picks the start index and registers the
 * incentivized-ad availability callback, OnStartOpenMenu registers the full-screen ad callbacks,
 * and OnStartCloseMenu and OnDestroyMenu remove them. Update polls for the one-shot Coppa popup
 * and the first ad trigger, and periodically refreshes the watch-ad-unlock panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GartaNix;

/// <summary>
/// Nearly every method reads m_characterList together with m_characterStartIndex. The index must
/// stay within the array bounds: PreviousCharacter and NextCharacter keep it there by wrapping, and
/// OnCreateMenu keeps it there by falling back to 0.
/// </summary>
public class MenuMain : MenuScene
{
    /// <summary>
    /// Names the single control that SetActiveButton makes visible for the current character.
    /// </summary>
    private enum ButtonType
    {
        PLAY = 0,
        BUY = 1,
        SHARE = 2,
        CLAIM = 3,
        WATCH_AD_UNLOCK = 4,
    }

    /// <summary>
    /// Mirrors the last trigger sent to the animator. Only OpenHiddenMenu and CloseHiddenMenu set
    /// it, and OnCreateMenu resets it to false, so both toggle handlers can read it to choose the
    /// next trigger.
    /// </summary>
    private bool m_IsShowHiddenMenu;
    private Action doJobAfterClose = null;
    /// <summary>
    /// Filled once in Awake. It must hold at least one name, because CreateCharacter and RefreshUI
    /// index into it without a bounds check. Its Length is the wrap point for swiping and the
    /// denominator of the CharacterOrder text.
    /// </summary>
    private string[] m_characterList;
    public Text CharacterName;
    /// <summary>
    /// Index of the displayed character, always kept between 0 and m_characterList.Length - 1.
    /// </summary>
    private int m_characterStartIndex;

    /// <summary>
    /// OnCreateMenu sets it. Update clears it on the first frame with no UI transition, so the
    /// Coppa popup check runs once per menu creation.
    /// </summary>
    private bool shouldCheckCoppa = false;

    [Space(30)]
    public GameObject AchievementNotification;
    public GameObject AdsAvailableNotification;

    public Text AchievementProgress;
    public Button ButtonPlay;

    public GameObject ButtonBuy;
    public Image ButtonBuyImage;
    public Image ButtonBuyIcon;
    public GameObject ShareBoard;

    public GameObject ButtonClaim;

    public GameObject ButtonLeaderboard;
    /// <summary>
    /// Put on the buy button's image and icon when the price exceeds the player's medals. Assigning
    /// null brings back the default UI material.
    /// </summary>
    public Material GrayMaterial;

    public CustomButton watchAdsButton;
    public GameObject watchAdsText;

    /// <summary>
    /// Both countdowns are fed by RefreshRewardRemainTime. OnGamePaused zeroes them.
    /// </summary>
    public CountDownButton DailyRewardCountDown;
    public CountDownButton FreeRewardCountDown;

    public CustomButton IGPButton;

    public Text CharacterOrder;

    public GameObject LeftMenu;
    public GameObject RightMenu;

    /// <summary>
    /// EnableWatchAdUCButton shows exactly one of these two texts, depending on whether the daily
    /// watch-ad limit setting is on.
    /// </summary>
    public GameObject limitAdText1;
    public GameObject limitAdText2;

    public override MenuType GetMenuType()
    {
        return MenuType.MENU_MAIN;
    }

    /// <summary>
    /// Awake copies the shop's characters into an array through a temporary list that
    /// GetAllCharacter fills. Unity calls Awake before OnEnable, so the array exists before
    /// OnEnable's RefreshUI reads it.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        // copy character list
        List<string> characterList = new List<string>();
        ShopMgr.Instance.GetAllCharacter(characterList);
        m_characterList = new string[characterList.Count];
        characterList.CopyTo(m_characterList);
    }

    void OnEnable()
    {
        // Redraws every time the object is enabled. Before OnCreateMenu sets the index, it still
        // holds its default of 0.
        RefreshUI();
    }

    /// <summary>
    /// Swipe input is polled after the frame's normal updates. A left swipe advances and a right
    /// swipe goes back.
    /// </summary>
    public void LateUpdate()
    {
        if (UITouchManager.Instance.IsSwipeLeft())
        {
            NextCharacter();
        }

        if (UITouchManager.Instance.IsSwipeRight())
        {
            PreviousCharacter();
        }
    }

    /// <summary>
    /// Wraps below zero to the last entry. With 5 characters, index 0 becomes -1 and then 4.
    /// </summary>
    public void PreviousCharacter()
    {
        m_characterStartIndex--;
        if (m_characterStartIndex < 0)
        {
            m_characterStartIndex = m_characterList.Length - 1;
        }

        CreateCharacter();
    }

    /// <summary>
    /// Wraps past the end to the first entry. With 5 characters, index 4 becomes 5, which is
    /// greater than 4, so it becomes 0.
    /// </summary>
    public void NextCharacter()
    {
        m_characterStartIndex++;
        if (m_characterStartIndex > m_characterList.Length - 1)
        {
            m_characterStartIndex = 0;
        }

        CreateCharacter();
    }

    /// <summary>
    /// Spawns the menu player for the selected name and records the selection for tracking. It then
    /// calls RefreshUI so the buttons, price and counter match the new character.
    /// </summary>
    public void CreateCharacter()
    {
        string name = m_characterList[m_characterStartIndex];
        Game.Instance.CreatePlayerMenuController(name);
        TrackingMgr.Instance.SetSelectedCharacter(name);

        RefreshUI();
    }

    /// <summary>
    /// Rebuilds every state-dependent widget in a fixed order: the unlock control, the side menus,
    /// the leaderboard, the notifications, the reward timers, the ad buttons, the unlocked counter
    /// and the IGP button.
    /// </summary>
    public override void RefreshUI()
    {
        string name = m_characterList[m_characterStartIndex];

        // The localization key is built from the upper-cased name, so a character "ninja" looks up
        // "MC_NAME_NINJA". The localized text is then upper-cased again for display.
        CharacterName.text = Localization.Instance.GetString("MC_NAME_" + name.ToUpper()).ToUpper();

        // For a locked character, the order of the checks decides the control. A Share unlock wins
        // unless the Coppa flow is active. Next comes WatchAd, unless ads are disabled, then the
        // daily reward character, then a medal purchase. A Share character under the Coppa flow,
        // or a WatchAd character with ads off, falls through to the later checks and can end up on
        // the buy button.
        if (GameSave.Instance.IsCharacterUnlocked(name))
        {
            SetActiveButton(ButtonType.PLAY);
        }
        else
        {
            ShopMgr.ShopCharacterInfo characterInfo = ShopMgr.Instance.GetShopCharacterByName(name);
            if (characterInfo.UnlockType.Equals("Share") && Coppa.GetCoppaFlow() != Coppa.COPPA_FLOW.COPPA)
            {
                SetActiveButton(ButtonType.SHARE);
                RefreshButtonShare();
            }
            else if (characterInfo.UnlockType.Equals("WatchAd") && !GameSettingMgr.Instance.IsDisabledAds())
            {
                SetActiveButton(ButtonType.WATCH_AD_UNLOCK);
            }
            else if (characterInfo.Name.Equals(DailyRewardMgr.Instance.GetRewardCharacter()))
            {
                SetActiveButton(ButtonType.CLAIM);
            }
            else
            {
                SetActiveButton(ButtonType.BUY);
                ButtonBuy.GetComponentInChildren<Text>().text = Localization.Instance.GetLocalizeNumber(characterInfo.UnlockPrice);
                // The comparison is strict. A price of 500 with 300 medals grays the button; with
                // exactly 500 medals it stays normal. Graying only changes the look:
                // OnBuyButtonPressed checks the medals again on click.
                if (characterInfo.UnlockPrice > GameSave.Instance.MedalAmount)
                {
                    ButtonBuyImage.material = GrayMaterial;
                    ButtonBuyIcon.material = GrayMaterial;
                }
                else
                {
                    ButtonBuyImage.material = null;
                    ButtonBuyIcon.material = null;
                }
            }
        }

        // Both side menus are forced visible on every refresh.
        if (!LeftMenu.activeSelf)
        {
            LeftMenu.SetActive(true);
        }
        if (!RightMenu.activeSelf)
        {
            RightMenu.SetActive(true);
        }

        // The Coppa flow hides the leaderboard entirely. Otherwise the button is shown but is only
        // interactive while online.
        if (Coppa.GetCoppaFlow() == Coppa.COPPA_FLOW.COPPA)
        {
            ButtonLeaderboard.SetActive(false);
        }
        else
        {
            // The first time the leaderboard becomes visible, this coroutine turns LeftMenu off
            // and back on at the end of the frame.
            if (!ButtonLeaderboard.activeSelf) StartCoroutine(EnableLeftMenu());
            ButtonLeaderboard.SetActive(true);
            ButtonLeaderboard.GetComponent<CustomButton>().SetEnable(Singleton<LoopWrapper>.Instance.IsOnline);
        }

        RefreshNotifications();
        RefreshRewardRemainTime();
        // Each ad button is enabled only when its pointcut has an ad available and the device is
        // online. Each helper returns early if its own object is inactive.
        EnableWatchAdButton(Singleton<LoopWrapper>.Instance.IsIVAdsAvailable("enter_section_main_menu_energy") && Singleton<LoopWrapper>.Instance.IsOnline);
        EnableWatchAdUCButton(Singleton<LoopWrapper>.Instance.IsIVAdsAvailable("enter_section_unlock_character") && Singleton<LoopWrapper>.Instance.IsOnline);

        if (!GameSettingMgr.Instance.IsDisabledAds())
        {
            // The first time the watch-ads button becomes visible, RightMenu gets the same off/on
            // cycle at the end of the frame that LeftMenu gets above.
            if (!watchAdsButton.gameObject.activeSelf)
            {
                StartCoroutine(EnableRightMenu());
                watchAdsButton.gameObject.SetActive(true);
            }
        }
        else
        {
            watchAdsButton.gameObject.SetActive(false);
        }

        // character order
        CharacterOrder.text = GameSave.Instance.GetCharacterUnlockedNum() + "/" + m_characterList.Length;

        // IGP
        IGPButton.gameObject.SetActive(GameSettingMgr.Instance.IsEnableIGP());
        // Settings decide whether the IGP button is visible; connectivity decides whether it can
        // be clicked.
        IGPButton.SetEnable(Singleton<LoopWrapper>.Instance.IsOnline);
    }

    /// <summary>
    /// Does nothing while the button's object is inactive. Otherwise the notification badge, the
    /// button and its label all follow enable together.
    /// </summary>
    private void EnableWatchAdButton(bool enable)
    {
        if (!watchAdsButton.gameObject.activeSelf)
            return;

        AdsAvailableNotification.SetActive(enable);
        watchAdsButton.SetEnable(enable);
        watchAdsText.SetActive(enable);
    }
    
    /// <summary>
    /// Puts the watch-ad-unlock panel into one of three states. The claim button appears once
    /// enough ads are watched. The countdown appears while the daily limit is running. Otherwise
    /// the watch button shows, interactive according to enable. The panel must already be active;
    /// SetActiveButton controls that.
    /// </summary>
    private void EnableWatchAdUCButton(bool enable)
    {
        if (!watchAdUCContainer.gameObject.activeSelf)
            return;

        ShopMgr.ShopCharacterInfo shopCharacterInfo = ShopMgr.Instance.GetShopCharacterByName(m_characterList[m_characterStartIndex]);

        int numWatched = GameSave.Instance.GetAdsWatched(shopCharacterInfo.Name);

        // With AdsToWatch of 3, a watched count of 3 or more switches straight to the claim
        // button, whether or not an ad is available.
        if (numWatched >= shopCharacterInfo.AdsToWatch)
        {
            watchAdUCButton.gameObject.SetActive(false);
            countdownUCButton.gameObject.SetActive(false);
            claimUCButton.gameObject.SetActive(true);
            claimUCButton.SetEnable(true);
        }
        else
        {
            bool hasCountDown = false;
            TimeSpan remainTime = TimeSpan.Zero;
            
            // The remaining time is the saved next time minus the wrapper's synced clock. A next
            // time of 18:00 checked at 15:30 leaves 2.5 hours, so the countdown shows. A zero or
            // negative remainder means no countdown.
            if (GameSettingMgr.Instance.IsLimitWatchAdUCDaily())
            {
                DateTime nextTime = GameSave.Instance.GetWatchAdUCNextTime();
                remainTime = nextTime - Singleton<LoopWrapper>.Instance.GetDateTimeNowSync();
                if (remainTime.TotalSeconds > 0)
                {
                    hasCountDown = true;
                }

                limitAdText1.SetActive(false);
                limitAdText2.SetActive(true);
            }
            else
            {
                limitAdText1.SetActive(true);
                limitAdText2.SetActive(false);
            }

            
            if (hasCountDown)
            {
                countdownUCButton.gameObject.SetActive(true);
                countdownUCButton.SetEnable(false);
                // The parts are not zero-padded and days are left out. 2 h 5 min 9 s displays as
                // "2:5:9".
                countdownUCText.text = remainTime.Hours + ":" + remainTime.Minutes + ":" + remainTime.Seconds;

                claimUCButton.gameObject.SetActive(false);
                watchAdUCButton.gameObject.SetActive(false);
            }
            else
            {
                claimUCButton.gameObject.SetActive(false);
                countdownUCButton.gameObject.SetActive(false);
                watchAdUCButton.gameObject.SetActive(true);
                // Even in the watch state, the button is only clickable when the caller reports an
                // available ad and a connection.
                watchAdUCButton.SetEnable(enable);
            }            
        }

        // The progress bar gets the raw watched count in every state except the early return.
        watchAdsProgressBar.UpdateProgress(numWatched);
    }

    /// <summary>
    /// Deactivates LeftMenu immediately and reactivates it after the frame has rendered.
    /// EnableRightMenu does the same for RightMenu.
    /// </summary>
    private IEnumerator EnableLeftMenu()
    {
        LeftMenu.SetActive(false);
        yield return new WaitForEndOfFrame();
        LeftMenu.SetActive(true);
    }

    private IEnumerator EnableRightMenu()
    {
        RightMenu.SetActive(false);
        yield return new WaitForEndOfFrame();
        RightMenu.SetActive(true);
    }

    /// <summary>
    /// Activates only the object matching type and deactivates the other four. The play button's
    /// new active state is also passed to ActiveButton. The watch-ad-unlock container set here is
    /// what EnableWatchAdUCButton and Update check before touching that panel.
    /// </summary>
    private void SetActiveButton(ButtonType type)
    {
        ButtonPlay.gameObject.SetActive(type == ButtonType.PLAY);
        ActiveButton(ButtonPlay, ButtonPlay.gameObject.activeSelf);
        ButtonBuy.SetActive(type == ButtonType.BUY);
        ShareBoard.SetActive(type == ButtonType.SHARE);
        ButtonClaim.SetActive(type == ButtonType.CLAIM);
        watchAdUCContainer.SetActive(type == ButtonType.WATCH_AD_UNLOCK);
    }

    private void RefreshButtonShare()
    {
        // Needs a direct child named ShareButton under ShareBoard. The button is clickable only
        // while online.
        GameObject btShare = ShareBoard.transform.Find("ShareButton").gameObject;
        btShare.GetComponent<CustomButton>().SetEnable(Singleton<LoopWrapper>.Instance.IsOnline);
    }

    [SerializeField]
    private TestSprite testSprite;

    /// <summary>
    /// Arms shouldCheckAds so Update fires AdsTrigger once its conditions hold. The free reward
    /// button appears only after the basic tutorial. The ad callbacks are registered last.
    /// </summary>
    public override void OnStartOpenMenu()
    {
        base.OnStartOpenMenu();
        RefreshUI();
        
        shouldCheckAds = true;

        bool finishBasicTutorial = Game.Instance.FinishBasicTutorial();
        FreeRewardCountDown.gameObject.SetActive(finishBasicTutorial);
        // shouldcheckOpenRewardAtLaunch is static and only OpenDailyReward clears it, after its
        // waits. Until one coroutine gets that far, each opening of the menu can start another.
        if (shouldcheckOpenRewardAtLaunch && finishBasicTutorial)
        {
            StartCoroutine(OpenDailyReward());
        }

        RegisterAdsCallback();
    }

    /// <summary>
    /// The delegates are cached so that the instance passed to a Register call is the same one
    /// later passed to UnRegister.
    /// </summary>
    private LoopWrapper.IVAdsAvailableCallback iVAdsAvailableCallback;
    private LoopWrapper.FullscreenAdOnScreenCallback fullscreenAdOnScreenCallback;
    private LoopWrapper.FullscreenAdFinishCallback  fullscreenAdFinishCallback;
    private bool shouldCheckAds = false;
    /// <summary>
    /// Static, so the "launch" pointcut fires at most once per app run. AdsTrigger sets it before
    /// firing, and nothing here resets it.
    /// </summary>
    private static bool isTriggerLaunchAd = false;

    /// <summary>
    /// Skipped entirely when ads are disabled. A delegate is created only if the field is null,
    /// which is the case after UnRegisterAdsCallback has run.
    /// </summary>
    private void RegisterAdsCallback()
    {
        if (GameSettingMgr.Instance.IsDisabledAds())
            return;

        if (fullscreenAdFinishCallback == null)
            fullscreenAdFinishCallback = this.OnFullScreenAdHide;
        GartaNix.Singleton<LoopWrapper>.Instance.RegisterFullScreenAdFinishCallback(fullscreenAdFinishCallback);

        if (fullscreenAdOnScreenCallback == null)
            fullscreenAdOnScreenCallback = this.OnFullScreenAdOnScreen;
        GartaNix.Singleton<LoopWrapper>.Instance.RegisterFullScreenAdOnScreenCallback(fullscreenAdOnScreenCallback);
    }

    /// <summary>
    /// Clears each field after unregistering, so the next RegisterAdsCallback builds fresh
    /// delegates.
    /// </summary>
    private void UnRegisterAdsCallback()
    {
        if (fullscreenAdFinishCallback != null)
        {
            GartaNix.Singleton<LoopWrapper>.Instance.UnRegisterFullScreenAdFinishCallback(fullscreenAdFinishCallback);
            fullscreenAdFinishCallback = null;
        }
        
        if (fullscreenAdOnScreenCallback != null)
        {
            GartaNix.Singleton<LoopWrapper>.Instance.UnRegisterFullScreenAdOnScreenCallback(fullscreenAdOnScreenCallback);
            fullscreenAdOnScreenCallback = null;
        }
    }

    /// <summary>
    /// Gate for the banner jobs queued on JobScheduler. It is cleared when a non-banner full-screen
    /// ad appears or the menu starts closing, so a job queued earlier skips the banner pointcut.
    /// </summary>
    private bool canShowBanner = false;

    /// <summary>
    /// Any full-screen ad other than a banner hides the banner and blocks any banner job still
    /// pending.
    /// </summary>
    public void OnFullScreenAdOnScreen()
    {
        if (GartaNix.Singleton<LoopWrapper>.Instance.GetAdTypeOnScreen() != LoopWrapper.AdType.BANNER)
        {
            canShowBanner = false;
            GartaNix.Singleton<LoopWrapper>.Instance.HideBanner();
        }
    }

    /// <summary>
    /// Re-arms the gate and queues the banner request on JobScheduler instead of running it now.
    /// When the job runs, it triggers the banner pointcut only if no ad is on screen and nothing
    /// has cleared canShowBanner in the meantime.
    /// </summary>
    public void OnFullScreenAdHide(bool is3rdPartyAd)
    {
        canShowBanner = true;
        JobScheduler.AddJobs( () =>
        {
            if (!LoopWrapper.Instance.IsAdsOnScreen() && canShowBanner)
            {
                LoopWrapper.Instance.TriggerPointcut("enter_section_main_menu_banner");
            }
        }
        , 1 );
    }

    /// <summary>
    /// The gate is cleared before the banner is hidden, so queued jobs do nothing once closing has
    /// begun. The ad callbacks are then removed.
    /// </summary>
    public override void OnStartCloseMenu()
    {
        base.OnStartCloseMenu();

        canShowBanner = false;
        LoopWrapper.Instance.HideBanner();
        
        UnRegisterAdsCallback();
    }

    /// <summary>
    /// Same toggle as OnShowHiddenPressed, with a log line added.
    /// </summary>
    public void OnShowButtonClick()
    {
        Debug.Log("[UI_Menu] Show Button Click");

        if (m_IsShowHiddenMenu)
        {
            CloseHiddenMenu();
        }
        else
        {
            OpenHiddenMenu();
        }
    }

    /// <summary>
    /// Refreshes only the time- and availability-dependent parts: the reward countdowns and both ad
    /// buttons. It does not run the full RefreshUI.
    /// </summary>
    public override void OnMenuEnabled()
    {
        RefreshRewardRemainTime();
        EnableWatchAdButton(Singleton<LoopWrapper>.Instance.IsIVAdsAvailable("enter_section_main_menu_energy") && Singleton<LoopWrapper>.Instance.IsOnline);
        EnableWatchAdUCButton(Singleton<LoopWrapper>.Instance.IsIVAdsAvailable("enter_section_unlock_character") && Singleton<LoopWrapper>.Instance.IsOnline);
    }

    /// <summary>
    /// Sets up one menu instance. The hidden menu starts closed, the purchase topbar is shown, and
    /// the start character is resolved. CreateCharacter then spawns the player and redraws.
    /// </summary>
    public override void OnCreateMenu()
    {
        base.OnCreateMenu();

        shouldCheckCoppa = true;

        m_IsShowHiddenMenu = false;

        // show purchase topbar
        UIManager.Instance.ShowPurchaseTopbar();

        // The index starts at 0 and moves only if the game's start-play name matches an entry
        // exactly. An empty name or one not in the list keeps the first character.
        m_characterStartIndex = 0;
        string startPlayName = Game.Instance.GetStartPlayName();
        if (!string.IsNullOrEmpty(startPlayName))
        {
            for (int i = 0; i < m_characterList.Length; i++)
            {
                if (m_characterList[i].Equals(startPlayName))
                {
                    m_characterStartIndex = i;
                    break;
                }
            }
        }
        CreateCharacter();
        
        // sleeping screen if enable
        UIManager.Instance.SetAllowScreenSleep(true);

        // ads
        if (!GameSettingMgr.Instance.IsDisabledAds())
        {
            // Registered once per menu creation and removed in OnDestroyMenu, under the same
            // disabled-ads check.
            if (iVAdsAvailableCallback == null)
                iVAdsAvailableCallback = this.OnIVAdsAvailable;
            GartaNix.Singleton<LoopWrapper>.Instance.RegisterIVAdsAvailableCallback(iVAdsAvailableCallback);

        }
    }
    
    public override void OnDestroyMenu()
    {
        base.OnDestroyMenu();
        
        if (!GameSettingMgr.Instance.IsDisabledAds())
        {
            GartaNix.Singleton<LoopWrapper>.Instance.UnRegisterIVAdsAvailableCallback(iVAdsAvailableCallback);
        }

    }

    /// <summary>
    /// Responds to availability notifications from the wrapper. An energy notification, available
    /// or not, also requests the unlock-character pointcut when that ad is not loaded yet, which
    /// chains the two loads.
    /// </summary>
    private void OnIVAdsAvailable(string location, bool isAvailable)
    {
        if (GameSettingMgr.Instance.IsDisabledAds())
            return;

        if (location.Equals("enter_section_main_menu_energy") && isAvailable)
        {
            EnableWatchAdButton(true);
        }

        // This check ignores isAvailable, so even a failed energy load still requests the
        // unlock-character ad.
        if (location.Equals("enter_section_main_menu_energy") && !LoopWrapper.Instance.IsIVAdsAvailable("enter_section_unlock_character"))
        {
            LoopWrapper.Instance.TriggerPointcut("enter_section_unlock_character");
        }
        
        if (location.Equals("enter_section_unlock_character") && isAvailable)
        {
            EnableWatchAdUCButton(true);
        }
    }

    public void OnShowHiddenPressed()
    {
        if (!m_IsShowHiddenMenu)
        {
            OpenHiddenMenu();
        }
        else
        {
            CloseHiddenMenu();
        }
    }

    /// <summary>
    /// m_Animator comes from the base class. The flag follows the trigger immediately, not the end
    /// of the animation.
    /// </summary>
    public void OpenHiddenMenu()
    {
        m_Animator.SetTrigger("OpenHiddenMenu");
        m_IsShowHiddenMenu = true;
    }

    public void CloseHiddenMenu()
    {
        m_Animator.SetTrigger("CloseHiddenMenu");
        m_IsShowHiddenMenu = false;
    }

    public void OnHiddenAnimFinish()
    {
    }

    /// <summary>
    /// Ignored unless this menu is on top, for example when a popup covers it. After the tutorial,
    /// with ads on, it fires the action-phase pointcut and preloads the revive-popup ad if it is
    /// not ready. The menu is then popped, with PlayGame passed as the callback that starts the
    /// run.
    /// </summary>
    public void OnPlayPressed()
    {
        if (UIManager.Instance.GetTopMenuType() != GetMenuType())
        {
            return;
        }

        if (!GameSettingMgr.Instance.IsDisabledAds() && Game.Instance.FinishBasicTutorial())
        {
            LoopWrapper.Instance.TriggerPointcut("enter_section_action_phase");

            if (!LoopWrapper.Instance.IsIVAdsAvailable("enter_section_revive_popup"))
            {
                LoopWrapper.Instance.TriggerPointcut("enter_section_revive_popup");
            }
        }
        
        TrackingMgr.Instance.LoadingTimes(TrackingEvents.TRACKING_ACTION_NAME.TRACKING_ACTION_NAME_MAIN_MENU_REACH_ACTION_PHASE);
        UIManager.Instance.PopMenu(PlayGame);
    }

    private void PlayGame()
    {
        Game.Instance.StartRun();
    }

    /// <summary>
    /// Checks the medals again because the grayed button can still be clicked. The test is &gt;=,
    /// so a price of 500 with exactly 500 medals buys the character.
    /// </summary>
    public void OnBuyButtonPressed()
    {
        ShopMgr.ShopCharacterInfo characterInfo = ShopMgr.Instance.GetShopCharacterByName(m_characterList[m_characterStartIndex]);
        if (GameSave.Instance.MedalAmount >= characterInfo.UnlockPrice)
        {
            SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.BUY_ITEM);

            ShopMgr.Instance.UnlockCharacterByMedal(characterInfo.Name);
            RefreshUI();
        }
        else
        {
            // not enough gold
            SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.ERROR);

            Debug.Log("[MainMenu] Not enought medals to unblock character");
            DialogPopup dialog = (DialogPopup)UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_OK);
            dialog.SetContent(PopupScene.PopupType.POPUP_OK, Localization.Instance.GetString("UI_ERROR_MEDALS"), Localization.Instance.GetString("UI_NOT_ENOUGHT_MEDAL"), false);
        }
    }

    /// <summary>
    /// The loading overlay shown here is hidden on every later branch: offline, already logged in,
    /// login error, login refused and login success. The login branches rely on the login callback
    /// arriving.
    /// </summary>
    public void OnShareButtonPressed()
    {
        UIManager.Instance.ShowLoading();
        Singleton<LoopWrapper>.Instance.CheckInternetStatus(ProcessFacebookShare);
    }

    private void ProcessFacebookShare(bool isOnline, DateTime time)
    {
        if (!isOnline)
        {
            UIManager.Instance.HideLoading();
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
            return;
        }

        if (GartaNix.Singleton<LoopWrapper>.Instance.IsFacebookLoggedIn())
        {
            UnlockSocialCharacter();
        }
        else
        {
            // The status callback is registered before the login call so the result is not missed.
            // OnFacebookLoginFinished unregisters itself first, so each registration handles one
            // status change.
            GartaNix.Singleton<LoopWrapper>.Instance.RegisterFacebookLoginStatusChangedCallback(OnFacebookLoginFinished);
            GartaNix.Singleton<LoopWrapper>.Instance.LogInFacebook();
        }
    }

    private void OnFacebookLoginFinished(LoopWrapper.SocialResultCode resultCode, bool isLogin, string errorMsg)
    {
        GartaNix.Singleton<LoopWrapper>.Instance.UnregisterFacebookLoginStatusChangedCallback(OnFacebookLoginFinished);
        
        // A non-empty error message takes priority over isLogin and ends the flow with an error
        // popup.
        if (!string.IsNullOrEmpty(errorMsg))
        {
            UIManager.Instance.HideLoading();
            string title = Localization.Instance.GetString("UI_ERROR_DESCRIPTION");
            UIManager.Instance.ShowErrorPopup(title);
            return;
        }

        if (isLogin)
        {
            TrackingMgr.Instance.ConnectToSocialNetwork(isLogin, errorMsg);
            TrackingMgr.Instance.InventoryStatus(TrackingEvents.TRACKING_INVENTORY_TRIGGER.TRACKING_INVENTORY_TRIGGER_CONNECT_TO_SNS);

            UnlockSocialCharacter();
        }
        else
        {
            UIManager.Instance.HideLoading();
        }

    }

    /// <summary>
    /// Unlocks the character at the index current when this runs, then redraws, which swaps in the
    /// play button.
    /// </summary>
    private void UnlockSocialCharacter()
    {
        UIManager.Instance.HideLoading();

        ShopMgr.ShopCharacterInfo characterInfo = ShopMgr.Instance.GetShopCharacterByName(m_characterList[m_characterStartIndex]);
        ShopMgr.Instance.UnlockCharacterByLogin(characterInfo.Name);
        RefreshUI();
    }

    public override void OnFinishCloseMenu()
    {
        base.OnFinishCloseMenu();

        // A one-shot action. It is cleared after running so a later close does not repeat it.
        if (doJobAfterClose != null)
        {
            doJobAfterClose();
            doJobAfterClose = null;
        }

    }

    public void RefreshNotifications()
    {
        AchievementNotification.SetActive(AchievementMgr.Instance.IsHaveCompleteAchievement());
        AchievementProgress.text = AchievementMgr.Instance.GetProgressString();
    }

    /// <summary>
    /// The daily label switches to the claim text once its countdown is done and the device is
    /// online. The free reward button needs three things to be interactive: a connection, a
    /// finished countdown and a ready manager.
    /// </summary>
    public void RefreshRewardRemainTime()
    {
        DailyRewardCountDown.SetRemainTime(DailyRewardMgr.Instance.GetRemainTimeSpan());
        if (DailyRewardCountDown.IsDoneCountDown() && Singleton<LoopWrapper>.Instance.IsOnline)
            DailyRewardCountDown.SetText(Localization.Instance.GetString("UI_CLAIM"));

        FreeRewardCountDown.SetRemainTime(FreeRewardMgr.Instance.GetRemainTimeSpan());
        bool isEnable = Singleton<LoopWrapper>.Instance.IsOnline && FreeRewardCountDown.IsDoneCountDown() && FreeRewardMgr.Instance.IsReady();
        FreeRewardCountDown.GetComponent<CustomButton>().SetEnable(isEnable); 

        if (isEnable)
            FreeRewardCountDown.SetText(Localization.Instance.GetString("UI_CLAIM"));
    }

    /// <summary>
    /// Hides the topbar before pushing the options menu, then opens it in its out-of-game mode.
    /// </summary>
    public void OnOptionsButtonClick()
    {
        // hide topbar
        UIManager.Instance.HidePurchaseTopbar();

        MenuSoundOption optionsMenu = (MenuSoundOption)UIManager.Instance.PushMenu(MenuType.MENU_OPTIONS);
        optionsMenu.SetIngameOptions(false);
    }

    public void OnCharacterButtonClick()
    {
        UIManager.Instance.PushMenu(MenuType.MENU_CHARACTER);
    }

    public void OnLeaderboardButtonClick()
    {
        if (!Singleton<LoopWrapper>.Instance.IsOnline)
        {
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
            return;
        }

        UIManager.Instance.HidePurchaseTopbar();
        UIManager.Instance.PushMenu(MenuType.MENU_LEADERBOARD);
    }

    public void OnArchivementButtonClick()
    {
        UIManager.Instance.PushMenu(MenuType.MENU_ARCHIVEMENT);
    }

    public void OnDailyRewardPressed()
    {
        // hide topbar
        UIManager.Instance.HidePurchaseTopbar();

        UIManager.Instance.PushMenu(MenuType.MENU_DAILY_REWARD);
    }

    /// <summary>
    /// Zeroes both countdowns while paused. The next RefreshRewardRemainTime sets them from the
    /// managers again.
    /// </summary>
    public override void OnGamePaused()
    {
        FreeRewardCountDown.SetRemainTime(TimeSpan.Zero);
        DailyRewardCountDown.SetRemainTime(TimeSpan.Zero);
    }

    /// <summary>
    /// Called from every ad outcome. Each call requests at most one reload: the energy ad first,
    /// otherwise the unlock-character ad. Both buttons are then updated and the loading overlay is
    /// hidden.
    /// </summary>
    private void OnIVAdFinish(string location)
    {
        if (!LoopWrapper.Instance.IsIVAdsAvailable("enter_section_main_menu_energy"))
        {
            LoopWrapper.Instance.TriggerPointcut("enter_section_main_menu_energy");
        }
        else if (!LoopWrapper.Instance.IsIVAdsAvailable("enter_section_unlock_character"))
        {
            LoopWrapper.Instance.TriggerPointcut("enter_section_unlock_character");
        }

        if (watchAdsButton != null)
        {
            EnableWatchAdButton(LoopWrapper.Instance.IsIVAdsAvailable("enter_section_main_menu_energy"));
            UIManager.Instance.HideLoading();
        }

        if (watchAdUCButton != null)
        {
            EnableWatchAdUCButton(LoopWrapper.Instance.IsIVAdsAvailable("enter_section_unlock_character"));
            UIManager.Instance.HideLoading();
        }
    }

    public void OnWatchAdsButtonPressed()
    {
        if (GameSettingMgr.Instance.IsDisabledAds())
        {
            return;
        }
        // Requires a connection and a loaded energy ad; otherwise the generic ads error popup is
        // shown. The overlay shown below is hidden by OnIVAdFinish, whichever callback ends the
        // request.
        if (Singleton<LoopWrapper>.Instance.IsOnline && Singleton<LoopWrapper>.Instance.IsIVAdsAvailable("enter_section_main_menu_energy"))
        {
            var ivAdRequest = new LoopWrapper.AdsIvPointcutRequest("enter_section_main_menu_energy", true);
            
            UIManager.Instance.ShowLoading();
            ivAdRequest.onIncentivizedAdReward = delegate (bool res, string rewardName, int amount, string location)
            {
                if (res)
                {
                    // Only a successful reward queues the reward name and amount supplied by the
                    // wrapper, through AddPendingReward.
                    Singleton<LoopWrapper>.Instance.AddPendingReward(rewardName, amount);
                }
                
                OnIVAdFinish(location);
            };
            ivAdRequest.onAdFinished = delegate (bool isWaitingForDelivery)
            {
                OnIVAdFinish("enter_section_main_menu_energy");
            };
            ivAdRequest.onAdError = delegate ()
            {
                OnIVAdFinish("enter_section_main_menu_energy");
            };
            LoopWrapper.Instance.TriggerIVPointcut(ivAdRequest);
        }
        else
        {
            UIManager.Instance.PushAdsErrorPopup();
        }
    }
    
    /// <summary>
    /// Same flow as OnWatchAdsButtonPressed, but for the unlock-character pointcut.
    /// </summary>
    public void OnWatchAdsUCButtonPressed()
    {
        if (GameSettingMgr.Instance.IsDisabledAds())
        {
            return;
        }

        if (Singleton<LoopWrapper>.Instance.IsOnline && Singleton<LoopWrapper>.Instance.IsIVAdsAvailable("enter_section_unlock_character"))
        {
            var ivAdRequest = new LoopWrapper.AdsIvPointcutRequest("enter_section_unlock_character", false);
            
            UIManager.Instance.ShowLoading();
            ivAdRequest.onIncentivizedAdReward = delegate (bool res, string rewardName, int amount, string location)
            {
                if (res)
                {
                    // On success, increments the watched count for the character at the current
                    // index. When the daily limit is on, it also starts the 24-hour wait.
                    // RefreshUI then redraws the progress bar and, once the count is reached, the
                    // claim button.
                    ShopMgr.ShopCharacterInfo characterInfo = ShopMgr.Instance.GetShopCharacterByName(m_characterList[m_characterStartIndex]);
                    ShopMgr.Instance.IncreaseAdWatchForCharacter(characterInfo.Name);
                    if (GameSettingMgr.Instance.IsLimitWatchAdUCDaily())
                    {
                        UpdateWatchAdNextTime();
                    }
                    RefreshUI();
                }

                OnIVAdFinish(location);
            };
            ivAdRequest.onAdFinished = delegate (bool isWaitingForDelivery)
            {
                OnIVAdFinish("enter_section_unlock_character");
            };
            ivAdRequest.onAdError = delegate ()
            {
                OnIVAdFinish("enter_section_unlock_character");
            };
            LoopWrapper.Instance.TriggerIVPointcut(ivAdRequest);
        }
        else
        {
            UIManager.Instance.PushAdsErrorPopup();
        }
    }
    
    public CustomButton watchAdUCButton;
    public CustomButton claimUCButton;
    public WatchAdProgressBar watchAdsProgressBar;
    public CustomButton countdownUCButton;
    public Text countdownUCText;

    /// <summary>
    /// Uses the wrapper's synced clock, so an ad rewarded at 10:00 blocks the next one until 10:00
    /// the following day. The save is written immediately.
    /// </summary>
    private void UpdateWatchAdNextTime()
    {
        DateTime nextTime = Singleton<LoopWrapper>.Instance.GetDateTimeNowSync();
        nextTime = nextTime.AddHours(24);
        GameSave.Instance.SetWatchAdUCNextTime(nextTime);
        GameSave.Instance.Save();
    }
    
    /// <summary>
    /// EnableWatchAdUCButton shows the claim button only once the watched count reaches AdsToWatch.
    /// This handler unlocks the current character and redraws.
    /// </summary>
    public void OnClaimUCButtonPressed()
    {     
        ShopMgr.ShopCharacterInfo characterInfo = ShopMgr.Instance.GetShopCharacterByName(m_characterList[m_characterStartIndex]);
        ShopMgr.Instance.UnlockCharacterByWatchAd(characterInfo.Name);
        RefreshUI();
    }

    public override void OnBackPressed()
    {
        // notice and quit game
        string title = Localization.Instance.GetString("UI_EXIT_TITLE");
        string description = Localization.Instance.GetString("UI_EXIT_DESCRIPTION");
        // If the question popup cannot be pushed as a DialogPopup, back does nothing. The app
        // quits only through the popup's confirm action.
        DialogPopup dialog = UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_QUESTION) as DialogPopup;
        if (dialog == null)
            return;

        dialog.SetContent(PopupScene.PopupType.POPUP_QUESTION, title, description, false);
        dialog.SetAction(delegate
        {
            Debug.Log("Call application exit");
            UIManager.Instance.Quit();
        });
    }

    public void OnCharacterZoneClick()
    {
        // The laugh face and sound play only when a menu player exists. The sound is keyed by the
        // current character's name.
        PlayerMenuController player = Game.Instance.GetPlayerMenuController();
        if(player != null) 
        {
            player.SetFaceType(Player.FaceType.LAUGH);
            SoundMgr.Instance.PlaySFX_Character(SoundDefine.CHARACTER.LAUGH, m_characterList[m_characterStartIndex]);
        }
    }

    /// <summary>
    /// Static, so it persists across menu instances for the whole app run.
    /// </summary>
    private static bool shouldcheckOpenRewardAtLaunch = true;

    /// <summary>
    /// Waits 5 seconds, then checks every frame until four things hold: no UI transition, the
    /// new-version screen is finished, the daily reward manager is ready, and the device is online.
    /// It clears the launch flag and opens the daily reward menu only if a reward is ready. While
    /// offline it keeps waiting.
    /// </summary>
    private IEnumerator OpenDailyReward()
    {
        yield return new WaitForSeconds(5);

        while (UIManager.Instance.IsInTransition()
            || !NewVersionScreen.IsFinished()
            || !DailyRewardMgr.Instance.IsReady()
            || !Singleton<LoopWrapper>.Instance.IsOnline)
            yield return null;
        shouldcheckOpenRewardAtLaunch = false;

        if (DailyRewardMgr.Instance.IsRewardReady())
            OnDailyRewardPressed();

    }

    /// <summary>
    /// Runs every frame: the new-version screen update, the one-shot Coppa popup, the reward timer
    /// init checks, the one-shot ad trigger, and a throttled refresh of the watch-ad-unlock panel.
    /// </summary>
    public void Update()
    {
        NewVersionScreen.NVSUpdate();

        if (shouldCheckCoppa && !UIManager.Instance.IsInTransition())
        {
            shouldCheckCoppa = false;
            if (Coppa.ShouldDisplayCoppaMessage())
            {
                DialogPopup coppaPopup = (DialogPopup)UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_OK);
                string title = Localization.Instance.GetString("UI_POPUP_13YEARS_TITLE");
                // For EU countries, every "13" in the localized title becomes "16".
                if (Coppa.isEUCountry())
                {
                    title = title.Replace("13", "16");
                }


                if (coppaPopup != null)
                {
                    coppaPopup.SetContent(PopupScene.PopupType.POPUP_OK, title, Localization.Instance.GetString("UI_POPUP_13YEARS_TITLE_DECS"));
                    // Redraws after the popup so the Coppa-dependent controls, such as the share
                    // button and the leaderboard, match the current flow.
                    RefreshUI();
                }
            }
        }

        FreeRewardMgr.Instance.CheckInitRewardTime();
        DailyRewardMgr.Instance.CheckInitRewardTime();
        
        // AdsTrigger runs once per menu opening, after the boot loader, the new-version screen,
        // the wrapper and the CRM are all ready. AdsTrigger may set the flag again when a popup is
        // on top, which makes it retry on later frames.
        if (!Game.Instance.IsInBootLoader() && shouldCheckAds && NewVersionScreen.IsFinished() && Singleton<LoopWrapper>.Instance.IsGaiaInit() && LoopWrapper.Instance.IsCRMInitialized)
        {
            shouldCheckAds = false;
            AdsTrigger();
            RefreshRewardRemainTime();
        }
        
        // The counter goes up every frame. When it passes 10 and the container is active, the
        // panel refreshes and the counter resets, so its countdown text updates about every 11
        // frames. While the container is hidden, no refresh happens.
        watchAdUpdateFrameCount++;
        if (watchAdUpdateFrameCount > 10)
        {
            if (watchAdUCContainer.activeSelf)
            {
                watchAdUpdateFrameCount = 0;
                EnableWatchAdUCButton(LoopWrapper.Instance.IsIVAdsAvailable("enter_section_unlock_character") && Singleton<LoopWrapper>.Instance.IsOnline);
            }
        }
    }

    private int watchAdUpdateFrameCount = 0;
    public GameObject watchAdUCContainer;
    
    /// <summary>
    /// Fires "launch" once per run after the tutorial, even when ads are disabled. The other ads
    /// wait while a popup is on top. Otherwise it queues the banner job and preloads the energy ad,
    /// or else the unlock-character ad. When both are loaded, it enables the energy button
    /// according to connectivity.
    /// </summary>
    private void AdsTrigger()
    {
        if (Game.Instance.FinishBasicTutorial() && !isTriggerLaunchAd)
        {
            isTriggerLaunchAd = true;
            GartaNix.Singleton<LoopWrapper>.Instance.TriggerPointcut("launch");
        }
        if (GameSettingMgr.Instance.IsDisabledAds())
        {
            return;
        }
            
        // Trigger Ads
        if (Game.Instance.FinishBasicTutorial())
        {
            if (UIManager.Instance.GetTopMenuType() == MenuType.POPUP)
            {
                shouldCheckAds = true;
                return;
            }

            canShowBanner = true;
            JobScheduler.AddJobs( () =>
            {
                if (!LoopWrapper.Instance.IsAdsOnScreen() && canShowBanner)
                {
                    LoopWrapper.Instance.TriggerPointcut("enter_section_main_menu_banner");
                }
            }
            , 1 );
            
            if (!LoopWrapper.Instance.IsIVAdsAvailable("enter_section_main_menu_energy"))
            {
                LoopWrapper.Instance.TriggerPointcut("enter_section_main_menu_energy");
            }
            else if (!LoopWrapper.Instance.IsIVAdsAvailable("enter_section_unlock_character"))
            {
                LoopWrapper.Instance.TriggerPointcut("enter_section_unlock_character");
            }
            else
            {
                EnableWatchAdButton(Singleton<LoopWrapper>.Instance.IsOnline);
            }
        }
    }

    /// <summary>
    /// The claim needs a connection, a ready manager, no remaining seconds and no UI transition. A
    /// failed claim plays the error sound and refreshes the timers if the countdown already looks
    /// finished.
    /// </summary>
    public void OnClaimFreeReward()
    {
        if (Singleton<LoopWrapper>.Instance.IsOnline)
        {
            if (FreeRewardMgr.Instance.IsReady() && FreeRewardMgr.Instance.GetRemainSeconds() <= 0 && !UIManager.Instance.IsInTransition())
            {
                SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.CLAIM);

                // Random.value lies between 0 and 1. With an energy percentage of 0.3, a roll of
                // 0.25 gives the energy pack and a roll of 0.6 gives a booster pack.
                if (UnityEngine.Random.value <= GameSettingMgr.Instance.GetEnergyPercentage())
                {
                    ClaimRandomEnergyPack();
                }
                else
                {
                    ClaimRandomBoosterPack();
                }
                
                RefreshRewardRemainTime();
                LoopWrapper.Instance.AskForNotificationPermission();
            }
            else
            {
                SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.ERROR);

                if (FreeRewardCountDown.IsDoneCountDown())
                    RefreshRewardRemainTime();
            }
        }
        else
        {
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
        }
    }

    /// <summary>
    /// A rolled amount of 0 or less grants nothing and does not mark the reward as taken. Otherwise
    /// GotReward runs immediately, but the medals are added, tracked and saved only in the
    /// fly-animation callback.
    /// </summary>
    public void ClaimRandomEnergyPack()
    {
        int amount = FreeRewardMgr.Instance.GetRandomEnergyPack();
        if (amount > 0)
        {
            FreeRewardMgr.Instance.GotReward();
            FlyingCoinMgr flyObj = (FlyingCoinMgr)UIManager.Instance.AddUIElement("UI/flyingcoins", UIManager.ElementLayer.FRONT);
            flyObj.transform.position = FreeRewardCountDown.transform.position;
            flyObj.SetDestination(UIManager.Instance.GetTopbarPurchaseCoin().transform);
            flyObj.StartFlying(delegate ()
            {
                UIManager.Instance.GetTopbarPurchaseCoin().GetComponent<Animator>().SetTrigger("Swollen");
                GameSave.Instance.MedalAmount += amount;
                ShowRewardPopup(string.Format(Localization.Instance.GetString("UI_REWARD_MEDALS"), Localization.Instance.GetLocalizeNumber(amount)));
                TrackingMgr.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_FREE_REWARD_ICON_FROM_MAIN_MENU, 0, amount, string.Empty);
                GameSave.Instance.Save();
            });
        }
    }

    /// <summary>
    /// A null pack grants nothing. A pack name that matches neither case adds no booster, but still
    /// marks the reward as taken, saves and shows the popup.
    /// </summary>
    public void ClaimRandomBoosterPack()
    {
        BoosterPackInfo boosterPackInfo = FreeRewardMgr.Instance.GetRandomeBoosterPack();
        if (boosterPackInfo != null)
        {
            switch (boosterPackInfo.name)
            {
                case "MOTOBOT_BOOSTER":
                    GameSave.Instance.BoosterHelicopterAmount += boosterPackInfo.amount;
                    SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.COLLECTED_AIRSTRIKE);
                    TrackingMgr.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_FREE_REWARD_ICON_FROM_MAIN_MENU, 0, 0, string.Empty, TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_MOTOBOT_PUSH, 1);
                    break;
                case "DOUBLE_ENERGY_BOOSTER":
                    GameSave.Instance.BoosterDoubleMedalsAmount += boosterPackInfo.amount;
                    SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.COLLECTED_MEGACASH);
                    TrackingMgr.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_FREE_REWARD_ICON_FROM_MAIN_MENU, 0, 0, string.Empty, TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_BELLBOT_DOUBLE_ENERGY, 1);
                    break;
            }

            FreeRewardMgr.Instance.GotReward();
            GameSave.Instance.Save();
            
            ShowRewardPopup(Localization.Instance.GetString("UI_REWARD_BOOSTER"));
        }
    }

    /// <summary>
    /// Shows the reward popup. The delegate passed as SetAction's third argument asks for
    /// notification permission again.
    /// </summary>
    private void ShowRewardPopup(string rewardText)
    {
        var dialog = (DialogPopup)UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_OK);
        dialog.SetContent(PopupScene.PopupType.POPUP_OK, Localization.Instance.GetString("UI_REWARD_POPUP"), rewardText, false);
        dialog.SetAction(null,  null, delegate(){
            Singleton<LoopWrapper>.Instance.AskForNotificationPermission();
        });

    }

    public void OnIGPButtonPressed()
    {
        // The IGP is shown only while online; offline, the standard no-internet popup appears
        // instead.
        if (Singleton<LoopWrapper>.Instance.IsOnline)
            Singleton<LoopWrapper>.Instance.ShowIGP();
        else
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
    }

    public struct TestSprite {
        public int abcde;
    }
}
