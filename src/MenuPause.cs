/*
 * Drives the in-game pause screen. Opening it triggers a banner pointcut when ads are enabled and
 * the basic tutorial is done. It also writes a best-score label that already counts the current
 * run. Resume and quit both go through UIManager.PopMenu with a callback, so the follow-up step
 * (pushing the resume menu, or unpausing and restarting) runs only after this menu is popped. The
 * back and menu keys map to resume, and the home key maps to the quit question.
 */
using GartaNix;
using UnityEngine;
using UnityEngine.UI;

public class MenuPause : MenuScene
{
    
    public Text BestScore;

    public override MenuScene.MenuType GetMenuType()
    {
        return MenuScene.MenuType.MENU_PAUSE;
    }

    public override void OnStartCloseMenu()
    {
        base.OnStartCloseMenu();
        // Runs on every close, even when opening triggered no banner pointcut.
        Singleton<LoopWrapper>.Instance.HideBanner();
    }

    public override void OnStartOpenMenu()
    {
        base.OnStartOpenMenu();

        // The quit confirmation uses the same guard, so neither pointcut fires with ads disabled
        // or before the basic tutorial is finished.
        if (!GameSettingMgr.Instance.IsDisabledAds() && Game.Instance.FinishBasicTutorial())
        {
            Singleton<LoopWrapper>.Instance.TriggerPointcut("enter_section_IGM_banner");
        }
        UpdateBestScore();
    }
    
    private void UpdateBestScore()
    {
        // The stored best is written by the results screen, not here, so the live run is merged in
        // only for display.
        int currentBestDistance = Singleton<RunRecord>.Instance.Get(RecordElement.DISTANCE_BEST);
        int currentGameDistance = (int)Game.Instance.GetNormalRunDistance();
        // Keeps the larger value. Example: stored 1200 and a run of 1350.7, which the cast makes
        // 1350, so the label shows 1350.
        currentBestDistance = currentGameDistance > currentBestDistance ? currentGameDistance : currentBestDistance;

        BestScore.text = Localization.Instance.GetString("UI_RESULTS_BESTSCORE") + " " + Localization.Instance.GetLocalizeNumber(currentBestDistance) + " " + Localization.Instance.GetString("UI_DISTANCE_UNIT");
    }

    public override void OnCreateMenu()
    {
        base.OnCreateMenu();
        SoundMgr.Instance.StopEnvironmentSound(1.5f);
        // Screen sleep is allowed while paused, and ResumeGame turns it off again.
        UIManager.Instance.SetAllowScreenSleep(true);
    }

    //Handle button callback
    public void OnQuitButtonClick()
    {
        // Presses are ignored while the menu is not fully shown, so no question popup opens during
        // a transition.
        if (isMenuShow)
        {
            string questionTitle = Localization.Instance.GetString("UI_QUIT_TITLE");
            string questionDescription = Localization.Instance.GetString("UI_QUIT_DESCRIPTION");
            DialogPopup dialogPopup = UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_QUESTION, null) as DialogPopup;
            dialogPopup.SetContent(PopupScene.PopupType.POPUP_QUESTION, questionTitle, questionDescription, false);
            // Only the confirm action is set, so tracking, the exit pointcut and the pop happen
            // only when the player confirms.
            dialogPopup.SetAction(delegate
            {
                Singleton<TrackingMgr>.Instance.SingleMissionPlayedEvent(TrackingEvents.TRACKING_RESULT.TRACKING_RESULT_INTERRUPT, TrackingEvents.TRACKING_RESULT_PARAM.TRACKING_RESULT_PARAM_BACK_TO_MAIN_MENU_YES);
                Singleton<TrackingMgr>.Instance.Progression();

                if (!GameSettingMgr.Instance.IsDisabledAds() && Game.Instance.FinishBasicTutorial())
                {
                    Singleton<LoopWrapper>.Instance.TriggerPointcut("exit_section_IGM");
                }
                // BackToMain runs once the pop has finished.
                UIManager.Instance.PopMenu(BackToMain);
            }, null, null);
        }
    }

    //Handle button callback
    public void OnResumeButtonClick()
    {
        UIManager.Instance.PopMenu(ResumeGame);
    }

    //Resume game and instantiate resume menu
    void ResumeGame()
    {
        UIManager.Instance.PushMenu(MenuScene.MenuType.MENU_RESUME, null);
        UIManager.Instance.SetAllowScreenSleep(false);
    }

    //Resume game and restart the gameplay
    void BackToMain()
    {
        Game.Instance.Unpause();
        // Passes true, as MenuResult's home path does, while its replay path passes false.
        Game.Instance.RestartGame(true);
    }

    public override void OnMenuPressed()
    {
        OnResumeButtonClick();
    }

    public override void OnBackPressed()
    {
        OnResumeButtonClick();
    }

    public void OnHomePressed()
    {
        OnQuitButtonClick();
    }

    public void OnSettingsPressed()
    {
        MenuSoundOption menuSettings = UIManager.Instance.PushMenu(MenuScene.MenuType.MENU_OPTIONS, null) as MenuSoundOption;
        // The result of PushMenu is cast and used directly.
        menuSettings.SetIngameOptions(true);
    }
}
