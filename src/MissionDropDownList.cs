/*
 * Shows the current missions in a list of MissionCompletedPopup rows and closes them together.
 * Display activates the list and passes each row its mission's description and icon, up to the
 * shorter of the two lists.
 */
using UnityEngine;

public class MissionDropDownList : UIElement
{
    public MissionCompletedPopup[] Missions;

    public void Display()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        int numDisplay = Mathf.Min(Singleton<MiniMissionMgr>.Instance.Missions.Length, Missions.Length);
        for (int i = 0; i < numDisplay; ++i)
        {
            string missionName = Singleton<MiniMissionMgr>.Instance.Missions[i].GetDescription();
            string missionIcon = Singleton<MiniMissionMgr>.Instance.Missions[i].GetIconName();
            Missions[i].Display(missionName, missionIcon, SoundDefine.UI.OBJECTIVE_COMPLETE_IN, SoundDefine.UI.OBJECTIVE_COMPLETE_OUT);
        }
    }

    public void Reset()
    {
        for (int i = 0; i < Missions.Length; i++)
        {
            Missions[i].Reset();
        }
    }

    /// <summary>
    /// Finds the smallest remaining display time, capped at 100, and advances every row's timer by
    /// it. The row closest to its end then closes on the next frame, and the others keep their
    /// spacing: remaining times 3 and 5 become 0 and 2.
    /// </summary>
    public void Close()
    {
        float remainTime = 100;
        for (int i = 0; i < Missions.Length; i++)
        {
            if (remainTime > Missions[i].GetRemainTime())
            {
                remainTime = Missions[i].GetRemainTime();
            }
        }

        for (int i = 0; i < Missions.Length; i++)
        {
            Missions[i].PlusTime(remainTime);
        }        
    }

}
