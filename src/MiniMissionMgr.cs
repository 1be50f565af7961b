/*
 * Keeps three regular counting missions, rebuilt from MiniMissionData and a comma-separated
 * completion string from GameSave, plus two generated special missions: reach the next 1000 m mark
 * and beat the best distance. Init restores the regular slots and then calls NewRun, which
 * restarts every mission for the run and regenerates the specials. Update runs while the game is
 * playing and advances both groups, showing a completion notice only when no sequence is active.
 * SkipMission (paid in medals) and ClaimMission both finish a slot through Data.FinishMission and
 * put the next mission from Data in its place. GetSaveString writes the slots back in the same
 * comma format.
 */
using System;
using System.Linq;
using System.Text;
using static TrackingEvents;
using UnityEngine;
using GartaNix;

public class MiniMissionMgr : Singleton<MiniMissionMgr>
{
    public static readonly int MISSION_COUNT = 3;
    public static readonly int SPECIAL_MISSION_COUNT = 2;
    /// <summary>
    /// Regular mission slots; the array index is passed to Data.GetMissionAt and
    /// Data.FinishMission, so a mission's position in the array matters.
    /// </summary>
    public CountingMission[] Missions = new CountingMission[MISSION_COUNT];
    /// <summary>
    /// Index 0 holds the 1000 m distance mission (serial 0) and index 1 holds the beat-record
    /// mission (serial 1), which may be null.
    /// </summary>
    public CountingMission[] SpecialMissions;

    private MiniMissionData Data;
    /// <summary>
    /// Highest serial seen among the regular slots; it is passed to Data.FinishMission whenever a
    /// slot is replaced.
    /// </summary>
    private int MaxSerialMission;
    /// <summary>
    /// Distance target of the current 1000 m mission; the next target is built on top of it.
    /// </summary>
    private int lastDistance = 0;

    public MiniMissionMgr()
    {
        Data = new MiniMissionData();
        SpecialMissions = new CountingMission[SPECIAL_MISSION_COUNT];
    }

    public void Init()
    {
        ResetMissionData();
        NewRun();
    }

    public void ResetMissionData()
    {
        // The save string has one entry per slot, and an entry of exactly "1" marks that slot
        // complete. Any other entry, or a missing one, leaves the fresh mission from Data. For
        // example, "1,,0" completes only slot 0.
        string[] save = GameSave.Instance.GetCurrentMission().Split(',');
        for (int i = 0; i < MISSION_COUNT; i++)
        {
            Missions[i] = Data.GetMissionAt(i);
            if (i < save.Length && !string.IsNullOrEmpty(save[i]))
            {
                if (string.Equals(save[i], "1"))
                    Missions[i].SetCompelete();
            }
            else
            {
                Missions[i] = Data.GetMissionAt(i);
            }
        }

        for (int i = 0; i < MISSION_COUNT; i++)
        {
            // Seeds MaxSerialMission from the restored slots before any slot is finished or
            // skipped.
            MaxSerialMission = Mathf.Max(MaxSerialMission, Missions[i].GetSerial());
        }
        
        lastDistance = 0;
        GetNew1000MMission(lastDistance);
        GetNewBeatRecordMission();
    }
    
    public void FinishSpecialMission(MiniMissionBase mission)
    {
        CountingMission countMission = mission as CountingMission;
        if (countMission == null)
        {
            Debug.LogWarning("Mission is not Count Mission.");
            return;
        }

        // Serial 0 is the 1000 m mission and is replaced at once by the next target. Serial 1 is
        // the beat-record mission and is cleared, so it returns only when NewRun or
        // ResetMissionData rebuild it.
        int serial = countMission.GetSerial();
        if(serial == 0)
            GetNew1000MMission(lastDistance);
        else if(serial == 1)
        {
            SpecialMissions[1] = null;
        }
    }

    private void GetNew1000MMission(int lastdistance)
    {
        // The target is 1000 above the previous one and moves up a further 1000 when a regular
        // distance mission already asks for that amount. For example, a previous target of 2000
        // and a regular mission for 3000 give 4000.
        int nextDistance = lastdistance + 1000;
        foreach (CountingMission countMission in Missions)
        {
            if(countMission.Id == RecordElement.DISTANCE && countMission.Amount == nextDistance)
                nextDistance += 1000;
        }

        lastDistance = nextDistance;
        // Serial 0 is what FinishSpecialMission uses to recognise this mission.
        SpecialMissions[0] = new CountingMission(RecordElement.DISTANCE, 0, "MS_FINISH_1000M", nextDistance, 0, "Record",lastdistance);
    }

    private void GetNewBeatRecordMission()
    {
        // The record target is one past the stored best distance; e.g. a best of 2500 gives 2501.
        // With no best yet (0 or less) the slot is left null.
        int currRecord = RunRecord.Instance.Get(RecordElement.DISTANCE_BEST);
        if (currRecord > 0)
            SpecialMissions[1] = new CountingMission(RecordElement.DISTANCE, 1, "MS_NEW_RECORD", currRecord + 1, 0, "Record",0);
        else
            SpecialMissions[1] = null;
    }
    
    

    public bool SkipMission(MiniMissionBase mission, MiniMissionItem item)
    {
        CountingMission countMission = mission as CountingMission;
        if (countMission == null)
        {
            Debug.LogWarning("Mission is not Count Mission.");
            return false;
        }
        
        // Finds the slot holding the same serial. If several slots match, the last one wins; if
        // none match, index stays 0.
        int serial = countMission.GetSerial();
        int index = 0;
        for (int i = 0; i < Missions.Length; i++)
        {
            if (Missions[i].GetSerial() == serial)
                index = i;
        }

        // Falls back to 500 medals when the store gives no positive price.
        int price = LoopWrapper.Instance.GetItemPriceByName("skip_mission");
        if (price <= 0)
            price = 500;
        
        if (GameSave.Instance.MedalAmount >= price)
        {
            Data.FinishMission(index, MaxSerialMission);
            Missions[index] = Data.GetMissionAt(index);
            MaxSerialMission = Mathf.Max(MaxSerialMission, Missions[index].GetSerial());
            item.SetNextMissionData(Missions[index]);

            // Medals are deducted and saved right away; only the topbar animation waits for the
            // transition callback.
            GameSave.Instance.MedalAmount -= price;
            GameSave.Instance.Save();
            item.StartTransition(true, delegate()
            {
                UIManager.Instance.GetTopbarPurchaseCoin().GetComponent<Animator>().SetTrigger("Swollen");
            });
            
            
            StringBuilder eventSource = new StringBuilder();
            eventSource.Append("TRACKING_ITEM_NAME_MS_");
            eventSource.Append(countMission.Id.ToString());
            Singleton<TrackingMgr>.Instance.CurrencySpent(eventSource.ToString(), price, TRACKING_SPEND_ACTION.TRACKING_SPEND_ACTION_SKIP_MISSION
                ,TRACKING_SCREEN.TRACKING_SCREEN_MISSIONS,countMission.Amount);
            
            return true;
        }
        else
        {
            // With too few medals, only the popup is shown and no mission or medal count changes.
            var popup = UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_OK) as DialogPopup;
            popup.SetContent(PopupScene.PopupType.POPUP_OK, Localization.Instance.GetString("UI_ERROR_MEDALS"),
                Localization.Instance.GetString("UI_NOT_ENOUGHT_MEDAL"), false);
            return false;
        }
    }
    
    public bool ClaimMission(MiniMissionBase mission, MiniMissionItem item)
    {
        CountingMission countMission = mission as CountingMission;
        if (countMission == null)
        {
            Debug.LogWarning("Mission is not Count Mission.");
            return false;
        }

        int serial = countMission.GetSerial();
        int index = 0;
        for (int i = 0; i < Missions.Length; i++)
        {
            if (Missions[i].GetSerial() == serial)
                index = i;
        }

        // The slot is replaced immediately, while the reward is added and saved only in the
        // transition callback. That closure captures the finished countMission, so the old
        // mission's reward is paid, not the new one's.
        Data.FinishMission(index, MaxSerialMission);
        Missions[index] = Data.GetMissionAt(index);
        MaxSerialMission = Mathf.Max(MaxSerialMission, Missions[index].GetSerial());
        item.SetNextMissionData(Missions[index]);

        item.StartTransition(false, delegate ()
        {
            UIManager.Instance.GetTopbarPurchaseCoin().GetComponent<Animator>().SetTrigger("Swollen");
            GameSave.Instance.MedalAmount += countMission.GetReward();
            GameSave.Instance.Save();
            UIManager.Instance.RefreshUI();
        });

        //Tracking misison finish            
        StringBuilder eventSource = new StringBuilder();
        eventSource.Append("TRACKING_INCOME_CRITERIA_MS_");
        eventSource.Append(countMission.Id.ToString());
        Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_QUEST_COMPLETED,
                    countMission.Amount, countMission.GetReward(), eventSource.ToString(),0,0);

        // Counts the claim toward the MINIMISSION_COMPLETED record.
        Singleton<RunRecord>.Instance.Increase(RecordElement.MINIMISSION_COMPLETED);

        return true;
    }

    public void NewRun()
    {
        int max = Missions.Length;
        for (int i = 0; i < max; i++)
        {
            var mission = Missions[i];
            mission.StartRun();
        }

        // Restarts the 1000 m chain at 1000 and rebuilds the record mission from the current best
        // before the special missions are started below.
        lastDistance = 0;
        GetNew1000MMission(lastDistance);
        GetNewBeatRecordMission();
        
        max = SpecialMissions.Length;
        for (int i = 0; i < max; i++)
        {
            var mission = SpecialMissions[i];
            // The record slot can be null when no best distance exists yet.
            if (mission != null) mission.StartRun();
        }
    }
    
    public void Update()
    {
        if (!Game.Instance.IsPlaying())
        {
            return;
        }

        // Notices, and the finishing of special missions, happen only when no sequence is running.
        bool isIdle = Game.Instance.GetCurrentSequenceType() == Game.SequenceType.NONE;
        
        for (int i = 0; i < SPECIAL_MISSION_COUNT; i++)
        {
            // If a special mission reports COMPLETED while a sequence is active, it is left in its
            // slot and is not finished in this frame.
            if (SpecialMissions[i] != null && SpecialMissions[i].Update() == (int)CountingMission.STATUS.COMPLETED)
            {
                if (isIdle)
                {
                    SoundDefine.UI transInSFX = SoundDefine.UI.OBJECTIVE_COMPLETE_IN;
                    SoundDefine.UI transOutSFX = SoundDefine.UI.OBJECTIVE_COMPLETE_OUT;

                    if (SpecialMissions[i].GetDescriptionID().Equals("MS_NEW_RECORD"))
                    {
                        transInSFX = SoundDefine.UI.NEW_RECORD_IN;
                        transOutSFX = SoundDefine.UI.NEW_RECORD_OUT;
                    }
                    UIManager.Instance.ShowMissionCompleteNotification(SpecialMissions[i].GetDescription(), SpecialMissions[i].GetIconName(), transInSFX, transOutSFX);
                    // This call replaces or clears SpecialMissions[i], so the notice above reads
                    // the slot before it.
                    FinishSpecialMission(SpecialMissions[i]);
                }
            }
        }

        int max = Missions.Length;
        for (int i = 0; i < max; i++)
        {
            var mission = Missions[i];
            // Completed regular missions are not updated again; they stay in their slot until
            // ClaimMission or SkipMission replaces them.
            if (!mission.IsCompleted() && mission.Update() == (int)CountingMission.STATUS.COMPLETED)
            {
                if (isIdle)
                {
                    UIManager.Instance.ShowMissionCompleteNotification(mission.GetDescription(), mission.GetIconName(), SoundDefine.UI.OBJECTIVE_COMPLETE_IN, SoundDefine.UI.OBJECTIVE_COMPLETE_OUT);
                }
            }
        }

    }

    public string GetSaveString()
    {
        // Produces one entry per slot in array order, matching the split done in ResetMissionData.
        return string.Join(",", Missions.Select(x => x.GetSaveString()).ToArray());
    }
}
