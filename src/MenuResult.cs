/*
 * Shows the end-of-run results. On creation it picks a face sprite by player name and compares the
 * run distance with the stored best, saving it when higher. It then posts the score to the
 * leaderboard, fills the distance and best-score labels, and pauses the game until the menu is
 * destroyed. Home and replay both pop the menu first, then run a callback that sends tracking,
 * restarts the game and saves. Sharing is a chain of callbacks: an internet check, a Facebook
 * login when needed, then the post. Every end of that chain hides the loading overlay.
 */
using System;
using GartaNix;
using UnityEngine;
using UnityEngine.UI;

public class MenuResult : MenuScene
{
    /// <summary>
    /// Serializable so the list can be filled in the Inspector; pairs a lookup name with its
    /// sprite.
    /// </summary>
    [Serializable]
    public struct LaughFace
    {
        public string name;

        public Sprite icon;
    }

    public Text ResultDistance;

    public Text BestScore;

    public GameObject m_newRecord;

    public Image m_laughFace;

    public GameObject m_shareButton;

    public MissionBox missionBox;

    /// <summary>
    /// Searched by GetLaughFace with the player name as the key.
    /// </summary>
    public LaughFace[] m_laughFaceList;

    public override MenuScene.MenuType GetMenuType()
    {
        return MenuScene.MenuType.MENU_RESULT;
    }

    public void OnHomeButtonPressed()
    {
        // Ignored while the menu is not fully shown, so a press during a transition does nothing.
        if (this.isMenuShow)
        {
            UIManager.Instance.PopMenu(BackToMain);
        }
    }

    public void OnReplayButtonPressed()
    {
        if (this.isMenuShow)
        {
            UIManager.Instance.PopMenu(ReplayBtnCallback);
        }
    }

    void BackToMain()
    {
        Singleton<TrackingMgr>.Instance.SingleMissionPlayedEvent(TrackingEvents.TRACKING_RESULT.TRACKING_RESULT_LOSE, TrackingEvents.TRACKING_RESULT_PARAM.TRACKING_RESULT_PARAM_BACK_TO_MAIN_MENU_YES);
        Singleton<TrackingMgr>.Instance.Progression();

        // Unlike the pause menu's quit path, only the ads setting is checked here, not the
        // tutorial.
        if (!GameSettingMgr.Instance.IsDisabledAds())
        {
            Singleton<LoopWrapper>.Instance.TriggerPointcut("exit_section_results");
        }

        Game.Instance.RestartGame(true);
        GameSave.Instance.Save();
    }

    void ReplayBtnCallback()
    {
        Singleton<TrackingMgr>.Instance.SingleMissionPlayedEvent(TrackingEvents.TRACKING_RESULT.TRACKING_RESULT_LOSE, TrackingEvents.TRACKING_RESULT_PARAM.TRACKING_RESULT_PARAM_RESTART_LEVEL);
        Singleton<TrackingMgr>.Instance.Progression();
        Singleton<LoopWrapper>.Instance.TriggerPointcut("enter_section_replay");
        // Passes false where BackToMain passes true; that argument is the only restart difference
        // between replay and going home.
        Game.Instance.RestartGame(false);
        GameSave.Instance.Save();
    }

    public Sprite GetLaughFace(string name)
    {
        // Linear scan. The first entry with a matching name wins, and null is returned for no
        // match or an empty list, which leaves the image without a sprite.
        for (int i = 0; i < m_laughFaceList.Length; i++)
        {
            // string.Compare is case-sensitive and culture-aware, and 0 means the names are equal.
            if (string.Compare(m_laughFaceList[i].name, name) == 0)
            {
                return m_laughFaceList[i].icon;
            }
        }
        return null;
    }


    public override void OnStartOpenMenu()
    {
        base.OnStartOpenMenu();
        SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.POPUP, false, false);
        // RefreshUI runs on every open, not only on creation, so the share button follows the
        // current online state.
        RefreshUI();
    }

    public override void OnStartCloseMenu()
    {
        base.OnStartCloseMenu();
    }

    public override void OnCreateMenu()
    {
        base.OnCreateMenu();
        m_laughFace.sprite = GetLaughFace(Game.Instance.GetPlayerName());
        int distance = (int)Game.Instance.GetNormalRunDistance();
        // Strictly greater, so tying the best is not a record. Example: best 800, a run of 800
        // shows no badge, while 801 shows it and stores 801.
        if (distance > Singleton<RunRecord>.Instance.Get(RecordElement.DISTANCE_BEST))
        {
            m_newRecord.SetActive(true);
            Singleton<RunRecord>.Instance.Set(RecordElement.DISTANCE_BEST, distance);
            Game.Instance.ReceiveFriendTargetList();
        }
        else
        {
            m_newRecord.SetActive(false);
        }

        SoundMgr.Instance.PlaySFX(SoundMgr.Instance.GetSoundPackUI().debrief, SoundDefine.GroupName.UseMusicMixer, false, false);

        //Post score to leaderboard
        try
        {
            Singleton<LoopWrapper>.Instance.PostScoreToLeaderboard(distance);
        }
        catch (Exception e)
        {
            Debug.LogError("[Error] Cannot post score with reason: "+e.Message);
        }
        
        ResultDistance.text = Localization.Instance.GetLocalizeNumber(distance) + " " + Localization.Instance.GetString("UI_DISTANCE_UNIT");
        // Reads the best after the possible Set above, so a new record shows here at once.
        BestScore.text = Localization.Instance.GetString("UI_RESULTS_BESTSCORE") + " " + Localization.Instance.GetLocalizeNumber(Singleton<RunRecord>.Instance.Get(RecordElement.DISTANCE_BEST)) + " " + Localization.Instance.GetString("UI_DISTANCE_UNIT");

        SoundMgr.Instance.StopEnvironmentSound(1.5f);
        //Toggle on/off the share button 
        if (Coppa.GetCoppaFlow() == Coppa.COPPA_FLOW.COPPA)
        {
            m_shareButton.SetActive(false);
        }
        else
        {
            m_shareButton.SetActive(true);
        }
        UIManager.Instance.ClearMissionCompleteStack();

        // Paused here and unpaused in OnDestroyMenu, so the game stays paused for the menu's whole
        // life.
        Game.Instance.Pause();
    }

    public override void OnDestroyMenu()
    {
        base.OnDestroyMenu();
        Game.Instance.Unpause();
    }

    public override void OnBackPressed()
    {
        OnHomeButtonPressed();
    }

    public override void RefreshUI()
    {
        m_shareButton.GetComponent<CustomButton>().SetEnable(Singleton<LoopWrapper>.Instance.IsOnline);
        missionBox.RefreshButtonState();
    }

    public void OnShareButtonPressed()
    {
        UIManager.Instance.ShowLoading();
        // The loading overlay stays up until ProcessFacebookShare or a later callback in the chain
        // hides it.
        Singleton<LoopWrapper>.Instance.CheckInternetStatus(new Action<bool, DateTime>(this.ProcessFacebookShare));

    }

    private void ProcessFacebookShare(bool isOnline, DateTime time)
    {
        // When offline, the chain ends here with an error popup.
        if (!isOnline)
        {
            UIManager.Instance.HideLoading();
            UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
            return;
        }

        if (Singleton<LoopWrapper>.Instance.IsFacebookLoggedIn())
        {
            this.PostToFacebook();
        }
        else
        {
            // The callback is registered before the login starts so the result reaches
            // OnFacebookLoginFinished, which unregisters it again.
            Singleton<LoopWrapper>.Instance.RegisterFacebookLoginStatusChangedCallback(new Action<LoopWrapper.SocialResultCode, bool, string>(this.OnFacebookLoginFinished));
            Singleton<LoopWrapper>.Instance.LogInFacebook(null);
        }
    }

    private void PostToFacebook()
    {
        Debug.Log("PostToFacebook");
        string message = Localization.Instance.GetString("FB_SHARE_MESSAGE_RESULT");
        // The localized message gets the run distance as its {0} argument.
        message = string.Format(message, Localization.Instance.GetLocalizeNumber(((int) Game.Instance.GetNormalRunDistance())));
        string caption = Localization.Instance.GetString("FB_SHARE_TITLE");
        string name = Localization.Instance.GetString("ABOUT_GAME_NAME");
        string picture = "SNS_Icon_v001.jpg";
        Singleton<LoopWrapper>.Instance.FacebookShare(message, caption, picture, name, new Action<LoopWrapper.SocialResultCode>(this.OnFacebookPostFinished), Localization.Instance.GetCurrentLanguageCode());
    }

    private void OnFacebookLoginFinished(LoopWrapper.SocialResultCode resultCode, bool isLogin, string errorMsg)
    {
        // Unregistered first, so a later login status change does not post again from this menu.
        // Delegates built from the same instance and method compare equal, which lets this removal
        // match.
        Singleton<LoopWrapper>.Instance.UnregisterFacebookLoginStatusChangedCallback(new Action<LoopWrapper.SocialResultCode, bool, string>(this.OnFacebookLoginFinished));
        // A non-empty error message takes precedence over isLogin.
        if (!string.IsNullOrEmpty(errorMsg))
        {
            UIManager.Instance.HideLoading();
            string description = Localization.Instance.GetString("UI_ERROR_DESCRIPTION");
            UIManager.Instance.ShowErrorPopup(description);
        }
        else if (isLogin)
        {
            // On a successful login the overlay stays up; the post follows, and
            // OnFacebookPostFinished hides it.
            ShopMgr.Instance.UnlockCharacterByLogin(string.Empty);
            Singleton<TrackingMgr>.Instance.ConnectToSocialNetwork(isLogin, errorMsg);
            Singleton<TrackingMgr>.Instance.InventoryStatus(TrackingEvents.TRACKING_INVENTORY_TRIGGER.TRACKING_INVENTORY_TRIGGER_CONNECT_TO_SNS);
            this.PostToFacebook();
        }
        else
        {
            UIManager.Instance.HideLoading();
        }
    }

    private void OnFacebookPostFinished(LoopWrapper.SocialResultCode resultCode)
    {
        // Hides the overlay whatever the result code is.
        UIManager.Instance.HideLoading();
    }
}
