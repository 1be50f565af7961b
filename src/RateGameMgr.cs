/*
 * Decides when to ask the player to rate the game. It never asks once the game is rated, when
 * settings disable it, or after it has already asked on the current day of the month. When the
 * save's FirstRatePopup flag is false, it waits for enough total play time. When the flag is true,
 * it waits for the third call since the manager was created. Either path uses the system review
 * dialog when one is available and falls back to a popup, then records the day.
 */
using UnityEngine;
using System;
using GartaNix;

public class RateGameMgr : Singleton<RateGameMgr>
{
    private bool isSameDay = false;
    private int missionCompleteCount = 0;

    int currentDay = 0;

    const int MISSION_COMPLETED_TO_RATE = 3;
    const int MAX_TIME_TO_SHOW_RATING = 10 * 60;

    public RateGameMgr()
    {
        missionCompleteCount = 0;
        // Only the day of the month is compared with the saved day.
        currentDay = System.DateTime.Now.Day;

        isSameDay = currentDay == GameSave.Instance.CurrentDay;
    }

    public void UpdateDay()
    {
        // Clearing the saved time restarts the play-time wait used by the path where
        // FirstRatePopup is false.
        GameSave.Instance.LastStartTime = 0;
        GameSave.Instance.CurrentDay = currentDay;
        isSameDay = true;
    }

    public bool IsSameDay { get { return isSameDay; } }

    public void ShowRateGamePopup(bool isFromDailyReward = false)
    {
        if(GameSettingMgr.Instance.IsDisabledRateGame())
        {
            return;
        }

        if (!GameSave.Instance.IsRated && !isSameDay)
        {
            if(GameSave.Instance.FirstRatePopup)
            {
                if (isFromDailyReward)
                {
                    return;
                }
                // Calls made for the daily reward are excluded. With a threshold of 3, the first
                // two counted calls do nothing and the third shows the prompt.
                missionCompleteCount++;
                bool isFirstCompleteMission = missionCompleteCount >= MISSION_COMPLETED_TO_RATE;
                if(isFirstCompleteMission)
                {
                    if (LoopWrapper.Instance.CanUseSystemRateGameFunction())
                    {
                        LoopWrapper.Instance.ShowGameReview(true);
                    }
                    else
                    {
                        UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_RATEGAME, null);
                    }
                    UpdateDay();
                }
            }
            else
            {
                // Saved LastStartTime plus seconds since startup. The prompt appears once this
                // total passes 600 seconds.
                float currentTime = Time.realtimeSinceStartup + GameSave.Instance.LastStartTime;
                if(currentTime > MAX_TIME_TO_SHOW_RATING)
                {
                    if (LoopWrapper.Instance.CanUseSystemRateGameFunction())
                    {
                        LoopWrapper.Instance.ShowGameReview(true);
                    }
                    else
                    {
                        UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_RATEGAME, null);
                    }
                    UpdateDay();
                }
            }
        }
    }
}
