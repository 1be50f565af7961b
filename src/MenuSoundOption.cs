/*
 * Drives the options menu: two volume sliders with on/off icons, a vibration toggle, a language
 * picker, social login and page buttons, and a credits sub-page. OnCreateMenu pauses the game and
 * loads the "Menu_Test" sound pack, and OnDestroyMenu unloads it and unpauses, so the two must
 * stay paired. The language index is saved on every arrow press, but it is only applied to fonts,
 * localization and mission data when the player leaves through the home button. m_IsIngameOptions,
 * set by SetIngameOptions, switches the back, home, play and music-test behaviour between the
 * in-game pause flow and the main-menu flow.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSoundOption : MenuScene
{
    /// <summary>
    /// Serialized so each language entry can be set in the inspector; the picker shows the flag and
    /// name sprites of the entry at indexLanguage.
    /// </summary>
    [System.Serializable]
    public struct LanguageElement
    {
        public Language m_language;
        public string m_localizationID;
        public Sprite flag;
        public Sprite m_LangName;
    }

    public Slider musicSlider;
    public Slider SFXSlider;
    public GameObject       SfxIcon;
    public GameObject       MusicIcon;
    public GameObject       VibrationIcon;

    /// <summary>
    /// Test sounds played when a slider drag ends, so the player hears the new level; their names
    /// are set in Awake.
    /// </summary>
    private SoundDefine.SoundInfo soundTestSFX;
    private SoundDefine.SoundInfo soundTestMusic;

    public GameObject MenuAbout;
    public GameObject MenuOptions;

    //Language option
    public Image LanguageFlag;
    public Image LanguageName;
    public LanguageElement[] AvailableLanguage;
    public GameObject m_LanguageArea;

    public GameObject m_BackButton;

    //Social Button
    public GameObject m_fbButton;
    public GameObject m_likeButton;
    public Text fbStatus;

    /// <summary>
    /// True when the menu was opened from a running game; see SetIngameOptions.
    /// </summary>
    private bool m_IsIngameOptions = false;
    private Animator        vibrationAnim;
    private IconOnOff       vibrationIconOnOff;
    private IconOnOff       sfxIconOnOff;
    private IconOnOff       musicIconOnOff;

    /// <summary>
    /// indexLanguage is the entry shown in the picker. prevIndexLanguage is the entry in effect
    /// when the menu opened or the language was last applied, and a difference between the two is
    /// what triggers UpdateLanguageSetting on leaving.
    /// </summary>
    private int     indexLanguage, prevIndexLanguage;

    public override MenuType GetMenuType()
    {
        return MenuType.MENU_OPTIONS;
    }

    public override void Awake()
    {
        base.Awake();

        soundTestSFX = new SoundDefine.SoundInfo();
        soundTestSFX.name = "sfx_ui_confirm";

        soundTestMusic = new SoundDefine.SoundInfo();
        soundTestMusic.name = "m_lose";

        // These controllers must be cached before the slider setup below, because the slider
        // handlers pass them to SetIconOnOff.
        vibrationIconOnOff = VibrationIcon.GetComponent<IconOnOff>();
        sfxIconOnOff = SfxIcon.GetComponent<IconOnOff>();
        musicIconOnOff = MusicIcon.GetComponent<IconOnOff>();

        // Each stored volume goes into its slider and the change handler runs once directly, so
        // the sound manager and the on/off icon match before any input. The listeners ignore their
        // argument and re-read the slider value, which is the same number.
        musicSlider.value = SoundMgr.Instance.musicVolume;
        OnMusicSlicerChanged(musicSlider.value);

        musicSlider.onValueChanged.AddListener((a) => { OnMusicSlicerChanged(musicSlider.value); });

        SFXSlider.value = SoundMgr.Instance.sfxVolume;
        OnSoundSlicerChanged(SFXSlider.value);

        SFXSlider.onValueChanged.AddListener((a) => { OnSoundSlicerChanged(SFXSlider.value); });
        indexLanguage = 0;
        prevIndexLanguage = 0;
    }

    public override void OnStartOpenMenu()
    {
        base.OnStartOpenMenu();

        // The banner is requested only when ads are not disabled and the basic tutorial is
        // finished; the same check guards the other pointcut calls in this class.
        if (!GameSettingMgr.Instance.IsDisabledAds() && Game.Instance.FinishBasicTutorial()) {
            GartaNix.LoopWrapper.Instance.TriggerPointcut("enter_section_options_banner");
        }

        RefreshUI();
    }
    public override void OnStartCloseMenu()
    {
        base.OnStartCloseMenu();
        GartaNix.LoopWrapper.Instance.HideBanner();
    }

    /// <summary>
    /// Steps forward with wrap-around: with four languages, index 3 becomes 0. The choice is saved
    /// right away but is applied only in OnHomeButtonPressed. An empty AvailableLanguage makes the
    /// modulo throw.
    /// </summary>
    public void ShowNextLanguage()
    {
        indexLanguage = (indexLanguage + 1) % AvailableLanguage.Length;
        GameSave.Instance.LanguageSetting = indexLanguage;
        RefreshLanguageUI();
    }

    public void RefreshLanguageUI()
    {
        LanguageFlag.sprite = AvailableLanguage[indexLanguage].flag;
        LanguageName.sprite = AvailableLanguage[indexLanguage].m_LangName;
        // Resizes the name image to the pixel size of whichever name sprite was just set.
        LanguageName.SetNativeSize();
    }

    public void ShowPreviousLanguage()
    {
        // Adding Length before the modulo keeps the operand non-negative, because C# % keeps the
        // sign of the dividend: with four languages, index 0 gives (0 - 1 + 4) % 4 = 3 instead of
        // -1.
        indexLanguage = (indexLanguage - 1   + AvailableLanguage.Length) % AvailableLanguage.Length;
        GameSave.Instance.LanguageSetting = indexLanguage;
        RefreshLanguageUI();
    }

    /// <summary>
    /// Takes the saved language as both the current and the previous index, so leaving without a
    /// change does not reapply it. The sound pack load and the pause here are undone in
    /// OnDestroyMenu.
    /// </summary>
    public override void OnCreateMenu()
    {
        base.OnCreateMenu();
        indexLanguage = GameSave.Instance.LanguageSetting;
        prevIndexLanguage = indexLanguage;

        //Setup Social
        RefreshUI(GartaNix.LoopWrapper.Instance.IsFacebookLoggedIn());

        RefreshLanguageUI();
        SetIconOnOff(vibrationIconOnOff, GameSave.Instance.IsVibration);

        SoundMgr.Instance.LoadSoundPack("Menu_Test");

        Game.Instance.Pause();
    }

    /// <summary>
    /// Under the COPPA flow both social buttons are hidden. Otherwise they stay visible and are
    /// enabled only while the wrapper reports being online. This overload leaves the login label
    /// alone; RefreshUI(bool) sets the label first.
    /// </summary>
    public override void RefreshUI()
    {
        var isCoppa = GartaNix.Coppa.GetCoppaFlow() == GartaNix.Coppa.COPPA_FLOW.COPPA;
        //Setup Social

        m_fbButton.SetActive(!isCoppa);
        m_likeButton.SetActive(!isCoppa);

        if (!isCoppa) {
            m_fbButton.GetComponent<CustomButton>().SetEnable(GartaNix.LoopWrapper.Instance.IsOnline);
            m_likeButton.GetComponent<CustomButton>().SetEnable(GartaNix.LoopWrapper.Instance.IsOnline);
        }
    }

    public override void OnDestroyMenu()
    {
        base.OnDestroyMenu();

        SoundMgr.Instance.UnloadSoundPack("Menu_Test");

        Game.Instance.Unpause();
    }

    /// <summary>
    /// Plays the SFX test sound when the slider is released, not on every value change.
    /// </summary>
    public void OnSoundSlicerDragEnded()
    {
        SoundMgr.Instance.PlaySFX(soundTestSFX);
    }

    public void OnSoundSlicerChanged(float value)
    {
        SoundMgr.Instance.OnChangedSFXVolume(value);
        // Zero or less counts as muted and turns the icon off; any positive value turns it on.
        SetIconOnOff(sfxIconOnOff, value <= 0 ? false : true);
    }

    /// <summary>
    /// The music preview plays only in the in-game options.
    /// </summary>
    public void OnMusicSlicerDragEnded()
    {
        if (m_IsIngameOptions)
        {
            SoundMgr.Instance.PlayMusicTest(soundTestMusic);
        }
    }

    public void OnMusicSlicerChanged(float value)
    {
        SoundMgr.Instance.OnChangedMusicVolume(value);
        SetIconOnOff(musicIconOnOff, value <= 0 ? false : true);
    }

    /// <summary>
    /// Opens the credits page in place of the options content and shows the back button, which
    /// OnBackPressed uses to return. Does nothing when there is no about page or it is already
    /// shown.
    /// </summary>
    public void OnCreditsButtonClick()
    {
        if (MenuAbout != null && MenuAbout.activeSelf == false)
        {
            m_BackButton.SetActive(true);
            MenuAbout.SetActive(true);
            MenuOptions.SetActive(false);

            GartaNix.LoopWrapper.Instance.HideBanner();
        }
    }

    public void OnSupportButtonClick()
    {
        GartaNix.LoopWrapper.Instance.ShowCustomerCare();
    }

    //- facebook
    public void OnFacebookButtonClick()
    {
        // The loading indicator shown here is hidden on each path that ends the flow: offline,
        // logout, or the login status callback.
        UIManager.Instance.ShowLoading();
        GartaNix.LoopWrapper.Instance.CheckInternetStatus(ProcessFacebookLogin);
    }

    /// <summary>
    /// Callback for the internet check. When online, it registers OnFacebookLoginStatusChanged
    /// before logging in or out, so the result arrives there. On logout the loading indicator is
    /// hidden at once; on login it stays until the callback.
    /// </summary>
    void ProcessFacebookLogin(bool isOnline, System.DateTime time) {
        if (!isOnline) {
            UIManager.Instance.HideLoading();
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"),
                Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);

        } else {
            GartaNix.LoopWrapper.Instance.RegisterFacebookLoginStatusChangedCallback(OnFacebookLoginStatusChanged);

            if (GartaNix.LoopWrapper.Instance.IsFacebookLoggedIn())
            {
                UIManager.Instance.HideLoading();
                GartaNix.LoopWrapper.Instance.LogOutFacebook(null);
            }
            else
            {
                GartaNix.LoopWrapper.Instance.LogInFacebook(null);
            }
        }
    }

    /// <summary>
    /// Back has three cases. With the credits page open, it returns to the options page, restores
    /// the back button to match the in-game flag, and requests the banner again because opening
    /// credits hid it. In-game, it pops this menu. Otherwise it takes the home-button path,
    /// including applying a changed language.
    /// </summary>
    public override void OnBackPressed()
    {
        if (this.MenuAbout.activeSelf)
        {
            m_BackButton.SetActive(m_IsIngameOptions);

            this.MenuAbout.SetActive(false);
            MenuOptions.SetActive(true);

            if (!GameSettingMgr.Instance.IsDisabledAds() && Game.Instance.FinishBasicTutorial()) {
                GartaNix.LoopWrapper.Instance.TriggerPointcut("enter_section_options_banner");
            }
            EnableAllButton();

            RefreshUI();
        }
        else if (m_IsIngameOptions)
        {
            UIManager.Instance.PopMenu();
        }
        else
        {
            OnHomeButtonPressed();
        }
    }

    /// <summary>
    /// Applies the saved language in order: fonts and localization, a UI text refresh, a reset of
    /// achievement and mini-mission data, the language code sent to the wrapper, and finally an
    /// unload of unreferenced assets. The saved value is the picker index, cast directly to
    /// Language.
    /// </summary>
    private void UpdateLanguageSetting() {
        FontSettingMgr.Instance.InitLanguage((Language)GameSave.Instance.LanguageSetting);
        Localization.Instance.SetLanguage((Language)GameSave.Instance.LanguageSetting);
        UIManager.Instance.RefreshLocalization();
        Singleton<AchievementMgr>.Instance.ResetData();
        Singleton<MiniMissionMgr>.Instance.ResetMissionData();
        GartaNix.LoopWrapper.Instance.SetLanguage(Localization.GetMappedLoopLanguageCode((Language)GameSave.Instance.LanguageSetting));
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Unregisters itself first, so each registration handles a single status change. An error
    /// message shows an error popup. A successful login records tracking events and calls the
    /// shop's login unlock before the label is refreshed.
    /// </summary>
    private void OnFacebookLoginStatusChanged(GartaNix.LoopWrapper.SocialResultCode resultCode, bool isLogin, string errorMsg) {
        GartaNix.LoopWrapper.Instance.UnregisterFacebookLoginStatusChangedCallback(OnFacebookLoginStatusChanged);
        if (!string.IsNullOrEmpty(errorMsg)) {
            UIManager.Instance.HideLoading();
            string description = Localization.Instance.GetString("UI_ERROR_DESCRIPTION");
            UIManager.Instance.ShowErrorPopup(description);
        } else {
            if (isLogin) {
                Singleton<TrackingMgr>.Instance.ConnectToSocialNetwork(isLogin, errorMsg);
                Singleton<TrackingMgr>.Instance.InventoryStatus(TrackingEvents.TRACKING_INVENTORY_TRIGGER.TRACKING_INVENTORY_TRIGGER_CONNECT_TO_SNS);

                ShopMgr.Instance.UnlockCharacterByLogin(string.Empty);
            }
            UIManager.Instance.HideLoading();
            RefreshUI(isLogin);

        }
    }

    private void RefreshUI(bool isLogin)
    {
        // When logged in, the button shows the logout label, and when logged out, the login label,
        // because the button toggles the state.
        fbStatus.text = Localization.Instance.GetString(isLogin ? "UI_FB_LOGOUT" : "UI_FB_LOGIN");

        RefreshUI();
    }

    /// <summary>
    /// In-game, the language area is hidden and the back button shown; from the main menu, the
    /// reverse.
    /// </summary>
    public void SetIngameOptions(bool isIngame)
    {
        m_IsIngameOptions = isIngame;
        m_LanguageArea.SetActive(!isIngame);
        m_BackButton.SetActive(isIngame);
    }

    /// <summary>
    /// From the main menu, it restores the purchase top bar, pops this menu, and applies the
    /// language only if the index changed since it was last applied. In-game, it asks to quit
    /// instead; on confirm, all menus are popped, the interrupted run is tracked, and the game is
    /// unpaused and restarted. Both paths save right away, before any answer to the quit popup.
    /// </summary>
    public void OnHomeButtonPressed()
    {
        if (!m_IsIngameOptions)
        {
            UIManager.Instance.ShowPurchaseTopbar();

            UIManager.Instance.PopMenu();
            if (!GameSettingMgr.Instance.IsDisabledAds() && Game.Instance.FinishBasicTutorial()) {
                GartaNix.LoopWrapper.Instance.TriggerPointcut("exit_section_options");
            }

            if (prevIndexLanguage != indexLanguage) {
                prevIndexLanguage = indexLanguage;
                UpdateLanguageSetting();
            }
        }
        else
        {
            string title = Localization.Instance.GetString("UI_QUIT_TITLE");
            string description = Localization.Instance.GetString("UI_QUIT_DESCRIPTION");

            DialogPopup popup = UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_QUESTION) as DialogPopup;
            popup.SetContent(PopupScene.PopupType.POPUP_QUESTION, title, description, false);
            popup.SetAction(() =>
            {
                UIManager.Instance.PopAllMenu(() =>
                {
                    Singleton<TrackingMgr>.Instance.SingleMissionPlayedEvent(
                                    TrackingEvents.TRACKING_RESULT.TRACKING_RESULT_INTERRUPT,
                                    TrackingEvents.TRACKING_RESULT_PARAM.TRACKING_RESULT_PARAM_BACK_TO_MAIN_MENU_YES
                                );
                    Singleton<TrackingMgr>.Instance.Progression();

                    Game.Instance.Unpause();
                    Game.Instance.RestartGame(true);
                });
            });
        }

        GameSave.Instance.Save();
    }

    /// <summary>
    /// Both paths pop every menu first and act in the completion callback: in-game it opens the
    /// resume menu, otherwise it starts a new run.
    /// </summary>
    public void OnPlayButtonPressed()
    {
        if (m_IsIngameOptions)
        {
            UIManager.Instance.PopAllMenu(() =>
            {
                UIManager.Instance.PushMenu(MenuScene.MenuType.MENU_RESUME);
            });
        }
        else
        {
            UIManager.Instance.PopAllMenu(() =>
            {
                Game.Instance.StartRun();
            });
        }
    }

    /// <summary>
    /// Flips the saved vibration flag and mirrors it on the icon.
    /// </summary>
    public void OnVibrationPressed()
    {
        GameSave.Instance.IsVibration = !GameSave.Instance.IsVibration;

        SetIconOnOff(vibrationIconOnOff, GameSave.Instance.IsVibration);
    }

    private void SetIconOnOff(IconOnOff controller, bool val)
    {
        if(val) {
            controller.TurnOn();
        } else {
            controller.TurnOff();
        }
    }
    
    /// <summary>
    /// Opens the page only when online; otherwise it shows the same no-internet popup as the login
    /// flow.
    /// </summary>
    public void OnLikeButtonPressed() {
        if (GartaNix.LoopWrapper.Instance.IsOnline) {
            GartaNix.LoopWrapper.Instance.ShowFacebookPageCustomURL();
        } else {
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"),
                Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
        }
    }
}
