/*
 * Leaderboard screen with global and friends tabs backed by LoopWrapper. Opening registers
 * OnGetLeaderboard, and the first Update after isInAnimation clears selects the global tab.
 * ChangeTab checks connectivity, clears the rows and calls CheckInternetStatus with
 * GetLeaderboard, which issues the request for currentTab. Results return through
 * OnGetLeaderboard, which fills the rows, may ask for the entries around the player, and ends
 * loading. The player's row is cloned into top and bottom anchor panels whose visibility follows
 * the scroll position. The Facebook button logs in or out through callbacks that reload the
 * current tab.
 */
using GartaNix;
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuLeaderboard : MenuScene
{

    public enum Type
    {
        GLOBAL,
        FRIENDS,
        NONE
    }

    private enum State
    {
        IDLE,
        LOADING_DATA
    }

    public GameObject rankRowCommonPrefab;
    public GameObject rankRowFirstPrefab;
    public GameObject rankRowCurrentPlayerPrefab;
    public GameObject rankRowEmtyPrefab;

    public Transform rankContentContainer;
    public Transform topRankPanel;
    public Transform botRankPanel;

    public GameObject playerContainer;
    public GameObject loginContainer;
    public GameObject fullRankContainer;
    public GameObject scrollBar;

    public Button globalButton;
    public Button friendButton;
    public Sprite activeTabSprite;
    public Sprite deactiveTabSprite;

    public Text FBConnectText;

    public RectTransform ContentContainer;
    /// <summary>
    /// Captured in Awake so the content area can be restored after being shrunk for the login
    /// panel.
    /// </summary>
    Vector2 ContentOriginalSize;

    /// <summary>
    /// NONE means no tab is chosen; GetLeaderboard requests nothing in that state.
    /// </summary>
    Type currentTab = Type.NONE;

    /// <summary>
    /// The player's row inside the scroll list, not a clone; null until a filled board contains the
    /// player's rank.
    /// </summary>
    GameObject m_userRank;

    /// <summary>
    /// Starts true and is only ever cleared, so the automatic global-tab selection in Update
    /// happens once per component instance.
    /// </summary>
    bool isNeedGetAnchorPos = true;

    public override void Awake()
    {
        Debug.Log("[Game] MenuLeaderboard Awake");
        base.Awake();
        ContentOriginalSize = ContentContainer.sizeDelta;
    }

    public override MenuType GetMenuType()
    {
        return MenuType.MENU_LEADERBOARD;
    }

    public override void OnCreateMenu()
    {
        base.OnCreateMenu();
        // Resetting to NONE keeps the tab-click guards from treating a tab as already shown.
        currentTab = Type.NONE;
        Game.Instance.Pause();
    }

    public override void OnDestroyMenu()
    {
        base.OnDestroyMenu();
        Game.Instance.Unpause();
    }

    public override void OnStartOpenMenu()
    {
        base.OnStartOpenMenu();

        // Paired with UnRegisterGetLeaderboardCallback in OnStartCloseMenu.
        LoopWrapper.Instance.RegisterGetLeaderboardCallback(OnGetLeaderboard);

        if (!GameSettingMgr.Instance.IsDisabledAds() && Game.Instance.FinishBasicTutorial())
        {
            GartaNix.LoopWrapper.Instance.TriggerPointcut("enter_section_leaderboards_banner");
        }
    }

    public override void OnStartCloseMenu()
    {
        base.OnStartCloseMenu();
        LoopWrapper.Instance.HideBanner();

        LoopWrapper.Instance.UnRegisterGetLeaderboardCallback(OnGetLeaderboard);
    }

    public void Update()
    {
        // Waits until isInAnimation is false before making the one automatic switch to the global
        // tab.
        if(isNeedGetAnchorPos && !isInAnimation)
        {
            ChangeTab(Type.GLOBAL);
            isNeedGetAnchorPos = false;
        }
    }


    /// <summary>
    /// Callback for CheckInternetStatus; the time argument is not used.
    /// </summary>
    private void GetLeaderboard(bool isOnline, DateTime time)
    {
        if (isOnline)
        {

            // Requests Max_Entry_Leaderboard entries for the current tab; with NONE the switch
            // matches no case and nothing is requested.
            switch (currentTab)
            {
                case Type.GLOBAL:
                    LoopWrapper.Instance.GetTopLeaderboard(
                        Max_Entry_Leaderboard
                    );
                    break;
                case Type.FRIENDS:
                    LoopWrapper.Instance.GetFriendLeaderboard(Max_Entry_Leaderboard

                       );
                    break;
            }
        }
        else
        {
            // When offline, it hides the loading indicator and shows the no-internet popup instead
            // of making a request.
            DoneLoading(false);
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
        }
    }

    /// <summary>
    /// Requests the top 100 entries, plus 5 around the player when ranked beyond them. 12 is the
    /// rank above which the bottom anchor starts out shown.
    /// </summary>
    int Max_Entry_Leaderboard = 100;
    int Max_Entry_Around_Me = 5;
    int Max_Entry_Display = 12;

    public void ChangeTab(Type tab)
    {
        // Checked before anything changes, so an offline click leaves the current tab and rows as
        // they are.
        if (!LoopWrapper.Instance.IsOnline)
        {
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
            return;
        }

        Debug.Log("[Game] Change tab " + tab);

        // Only the chosen tab button keeps its Image enabled; NONE disables both.
        globalButton.GetComponent<Image>().enabled = (tab == Type.GLOBAL);
        friendButton.GetComponent<Image>().enabled = (tab == Type.FRIENDS);

        ClearLeaderboard();
        currentTab = tab;

        switch (tab)
        {
            case Type.GLOBAL:
                // Moving the active button to the first sibling makes Unity UI draw it behind the
                // other siblings.
                globalButton.transform.SetAsFirstSibling();
                if (LoopWrapper.Instance.IsFacebookLoggedIn())
                {
                    loginContainer.SetActive(false);
                    ContentContainer.sizeDelta = ContentOriginalSize;
                        
                }
                else
                {
                    loginContainer.SetActive(true);
                    // When logged out on the global tab, the list shrinks to 82% of its height to
                    // make room for the login panel; e.g. a height of 1000 becomes 820.
                    ContentContainer.sizeDelta = new Vector2(ContentOriginalSize.x, ContentOriginalSize.y * 0.82f);
                }
                Singleton<GartaNix.LoopWrapper>.Instance.CheckInternetStatus(GetLeaderboard);
                StartLoading();
                break;
            // Friends without a Facebook login shows only the login panel; no request is made and
            // loading is not started.
            case Type.FRIENDS:
                friendButton.transform.SetAsFirstSibling();
                if (LoopWrapper.Instance.IsFacebookLoggedIn())
                {
                    loginContainer.SetActive(false);
                    Singleton<GartaNix.LoopWrapper>.Instance.CheckInternetStatus(GetLeaderboard);
                    StartLoading();
                }
                else
                {
                    loginContainer.SetActive(true);
                }
                break;
        }
        // Both anchors start hidden; FillTopLeaderboard and UpdateAvailableRect turn them on as
        // the data and scroll position require.
        topRankPanel.gameObject.SetActive(false);
        botRankPanel.gameObject.SetActive(false);
    }

    public void OnGlobalButtonClick()
    {
        Debug.Log("[Game] MenuLeaderboard OnGlobalButtonClick");
        if (currentTab == Type.GLOBAL)
            return;

        ChangeTab(Type.GLOBAL);
        SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.CLICK_BUTTON);

        // The share text is set even if ChangeTab returned early because the device is offline.
        FBConnectText.text = Localization.Instance.GetString("UI_LEADERBOARD_GLOBAL_SHARE");
    }

    public void OnFriendsButtonClick()
    {
        Debug.Log("[Game] MenuLeaderboard OnFriendsButtonClick");
        if (currentTab == Type.FRIENDS)
            return;

        ChangeTab(Type.FRIENDS);
        SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.CLICK_BUTTON);

        FBConnectText.text = Localization.Instance.GetString("UI_LEADERBOARD_FRIEND_SHARE");
    }

    public void OnBackButtonClick()
    {
        Debug.Log("[Game] MenuLeaderboard OnBackButtonClick");

        if (!GameSettingMgr.Instance.IsDisabledAds() && Game.Instance.FinishBasicTutorial())
        {
            GartaNix.LoopWrapper.Instance.TriggerPointcut("exit_section_leaderboards");
        }


        UIManager.Instance.ShowPurchaseTopbar();

        UIManager.Instance.PopMenu();
    }

    private void ClearLeaderboard()
    {

        // Destroy takes effect at the end of the frame, so cleared rows stay in the hierarchy
        // until then.
        foreach (Transform child in rankContentContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in topRankPanel)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in botRankPanel)
        {
            Destroy(child.gameObject);
        }

    }

    /// <summary>
    /// Replaces any earlier anchor clones with fresh copies of the player's row in both panels. It
    /// also keeps the row itself so UpdateAvailableRect can compare its position.
    /// </summary>
    public void PushMeToAchors(GameObject myRow)
    {

        foreach (Transform child in topRankPanel)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in botRankPanel)
        {
            Destroy(child.gameObject);
        }

        GameObject.Instantiate(myRow, topRankPanel); // Create clone to move to topRankPanel
        GameObject.Instantiate(myRow, botRankPanel); // Create clone to move to botRankPanel

        m_userRank = myRow;
    }

    private void FillTopLeaderboard(LoopWrapper.Leaderboard leaderboard)
    {
        ClearLeaderboard();

        foreach (var entry in leaderboard.data)
        {
            GameObject element = rankRowCommonPrefab;
            // Rank 1 is checked last, so a player in first place gets the first-place row; the
            // later rank check still pushes that row to the anchors.
            if (entry.rank == leaderboard.my_entry.rank)
            {
                element = rankRowCurrentPlayerPrefab;
            }

            if (entry.rank == 1)
                element = rankRowFirstPrefab;

            GameObject newRow = GameObject.Instantiate(element, rankContentContainer);
            newRow.GetComponent<LeaderBoardElement>().Display(entry);

            if (entry.rank == leaderboard.my_entry.rank)
            {
                PushMeToAchors(newRow);
            }
        }

        // Query around me
        if (currentTab == Type.GLOBAL && leaderboard.my_entry.rank > Max_Entry_Leaderboard)
        {
            // Only the global tab asks for more. If the player ranks beyond the 100 shown, e.g.
            // 250, an around-me request follows, and FillAroundMe appends its result.
            Singleton<GartaNix.LoopWrapper>.Instance.GetAroundMeLeaderboard(Max_Entry_Around_Me);
        }

        // The bottom anchor is shown up front only for a logged-in player ranked below the 12 rows
        // in view.
        if (GartaNix.LoopWrapper.Instance.IsFacebookLoggedIn())
        {
            if (leaderboard.my_entry.rank > Max_Entry_Display)//its mean anchor will display
                botRankPanel.gameObject.SetActive(true);
        }


    }

    private void FillAroundMe(LoopWrapper.Leaderboard leaderboard)
    {
        // Adds a gap row when the around-me block doesn't follow rank 100 directly. Integer math
        // makes 5 / 2 equal 2, so rank 104 gives 103 > 102 and adds the gap, while rank 103 does
        // not.
        if (leaderboard.my_entry.rank - 1 > Max_Entry_Leaderboard + Max_Entry_Around_Me / 2)
        {
            GameObject.Instantiate(rankRowEmtyPrefab, rankContentContainer);
        }

        // Rows are appended after the top rows without clearing. Entries at rank 100 or better are
        // skipped because the top list already shows them.
        foreach (var entry in leaderboard.data)
        {
            if (entry.rank > Max_Entry_Leaderboard)
            {
                GameObject element = (entry.rank == leaderboard.my_entry.rank) ? rankRowCurrentPlayerPrefab : rankRowCommonPrefab;

                GameObject newRow = GameObject.Instantiate(element, rankContentContainer);
                newRow.GetComponent<LeaderBoardElement>().Display(entry);
                if (entry.rank == leaderboard.my_entry.rank)
                {
                    PushMeToAchors(newRow);
                }
            }
        }
    }

    private void OnGetLeaderboard(LoopWrapper.LBResultCode resultCode, LoopWrapper.Leaderboard leaderboard)
    {
        if (resultCode == LoopWrapper.LBResultCode.OK)
        {
            Debug.Log("[Game] OnGetLeaderboard Total: " + leaderboard.data.Length);
            // Global and friends results share FillTopLeaderboard; only around-me results are
            // appended differently.
            switch (leaderboard.type)
            {
                case LoopWrapper.LBType.TOP:
                    FillTopLeaderboard(leaderboard);
                    break;
                case LoopWrapper.LBType.FRIENDS:
                    FillTopLeaderboard(leaderboard);
                    break;
                case LoopWrapper.LBType.AROUND_ME:
                    FillAroundMe(leaderboard);
                    break;
            }
        }
        else
        {
            Debug.Log("[Game] OnGetLeaderboard Error:" + (resultCode));
            // Clearing and the popup are wrapped so that a thrown exception is logged and
            // DoneLoading below still runs.
            try
            {

                ClearLeaderboard();
                UIManager.Instance.ShowErrorPopup(Localization.Instance.GetString("UI_ERROR_DESCRIPTION"));
            }
            catch (Exception e)
            {
                GartaNix.Utility.Log(e.Message);
            }
        }
        // Runs after both success and error, hiding the loading indicator and showing the player
        // container.
        DoneLoading();
    }

    private void SetActiveLoginContainer(bool isActive)
    {
        loginContainer.SetActive(isActive);
        fullRankContainer.SetActive(!isActive);
    }

    /// <summary>
    /// Hides the player container and scroll bar while the indicator is up; DoneLoading brings back
    /// only the player container.
    /// </summary>
    private void StartLoading()
    {
        UIManager.Instance.ShowLoading();
        playerContainer.SetActive(false);
        scrollBar.SetActive(false);
    }

    /// <summary>
    /// With forceRefresh it re-runs ChangeTab for the current tab, which requests the data again,
    /// instead of showing the player container.
    /// </summary>
    private void DoneLoading(bool forceRefresh = false)
    {
        UIManager.Instance.HideLoading();
        if (forceRefresh)
            ChangeTab(currentTab);
        else
            playerContainer.SetActive(true);
    }

    public void OnFacebookButtonClick()
    {
        // Loading is shown before the connectivity check; ProcessFacebookButtonClick ends it
        // directly or through the login callbacks.
        StartLoading();
        Singleton<GartaNix.LoopWrapper>.Instance.CheckInternetStatus(ProcessFacebookButtonClick);
    }

    private void ProcessFacebookButtonClick(bool isOnline, DateTime time)
    {
        if (!isOnline)
        {
            DoneLoading(false);

            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
            return;
        }


        // A logged-in player is logged out here with no tab reload. Otherwise both login callbacks
        // are registered before LogInFacebook so they are in place for its results.
        if (LoopWrapper.Instance.IsFacebookLoggedIn())
        {
            DoneLoading();
            LoopWrapper.Instance.LogOutFacebook();
        }
        else
        {
            LoopWrapper.Instance.RegisterFacebookLoginGaiaCallback(OnFacebookLoginGaia);
            LoopWrapper.Instance.RegisterFacebookLoginStatusChangedCallback(OnFacebookLoginStatusChanged);
            LoopWrapper.Instance.LogInFacebook();
        }
    }

    public override void OnBackPressed()
    {
        OnBackButtonClick();
    }

    public void OnFacebookLoginGaia(LoopWrapper.SocialResultCode resultCode)
    {
        // Unregisters itself so it runs once per login attempt, then reloads the current tab
        // whatever the result code.
        LoopWrapper.Instance.UnregisterFacebookLoginGaiaCallback(OnFacebookLoginGaia);
        DoneLoading(true);
    }

    private void OnFacebookLoginStatusChanged(LoopWrapper.SocialResultCode resultCode, bool isLogin, string errorMsg)
    {
        LoopWrapper.Instance.UnregisterFacebookLoginStatusChangedCallback(OnFacebookLoginStatusChanged);
        // When an error message arrives, the Gaia callback is also unregistered, so no reload
        // follows the failed login.
        if (!string.IsNullOrEmpty(errorMsg))
        {
            DoneLoading(false);
            string desc = Localization.Instance.GetString("UI_ERROR_DESCRIPTION");
            UIManager.Instance.ShowErrorPopup(desc);

            LoopWrapper.Instance.UnregisterFacebookLoginGaiaCallback(OnFacebookLoginGaia);
            return;
        }
        Debug.Log("[Game] OnFacebookLoginStatusChanged " + isLogin);
        // On success the loading indicator is left up; OnFacebookLoginGaia, if called, hides it
        // and reloads the tab.
        if (isLogin)
        {
            //  Unlock character related to facebook
            ShopMgr.Instance.UnlockCharacterByLogin(string.Empty);
            TrackingMgr.Instance.ConnectToSocialNetwork(isLogin, errorMsg);

            TrackingMgr.Instance.InventoryStatus(TrackingEvents.TRACKING_INVENTORY_TRIGGER.TRACKING_INVENTORY_TRIGGER_CONNECT_TO_SNS);
        }
        else
        {
            DoneLoading();
        }
    }

    public void OnScrollChanged(Vector2 value)
    {
        // Anchors are updated only once the player's row exists and the player is logged in to
        // Facebook.
        if (m_userRank == null || !Singleton<GartaNix.LoopWrapper>.Instance.IsFacebookLoggedIn())
        {
            return;
        }
        UpdateAvailableRect();
    }

    public void UpdateAvailableRect()
    {
        // Compares world-space heights. The top anchor shows when the player's row lies above the
        // top panel, and the bottom anchor when it lies below the bottom panel. With no row, both
        // anchors are hidden.
        if (m_userRank != null)
        {
            if (m_userRank.transform.position.y > topRankPanel.transform.position.y)
            {
                topRankPanel.gameObject.SetActive(true);
            }
            else
            {
                topRankPanel.gameObject.SetActive(false);
            }
        }
        else
        {
            topRankPanel.gameObject.SetActive(false);
        }

        if (m_userRank != null)
        {
            if (m_userRank.transform.position.y < botRankPanel.transform.position.y)
            {
                botRankPanel.gameObject.SetActive(true);
            }
            else
            {
                botRankPanel.gameObject.SetActive(false);
            }
        }
        else
        {
            botRankPanel.gameObject.SetActive(false);
        }
    }
}
