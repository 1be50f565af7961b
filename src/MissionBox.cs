/*
 * Builds a fixed number of mission rows under this object and fills them from MiniMissionMgr each
 * time it is enabled. DisplayOnMenu picks the row prefab and behaviour: the result screen uses its
 * own prefab, the pause screen puts every row into the disable-claim state, and the result and
 * achievement screens reset row state before each display. Rows call RefreshButtonState to redraw
 * all their siblings.
 */
using UnityEngine;

public class MissionBox : MonoBehaviour
{
    public enum DisplayPlace
    {
        RESULT_SCREEN,
        PAUSE_SCREEN,
        ACHIEVEMENT_SCREEN,
    }
    public int NumDisplayMission = 3;
    public DisplayPlace DisplayOnMenu;
    private MiniMissionItem[] MissionList;

    private bool forceDisableClaim;

    void Awake()
    {
        // Rows are created once. A failed load leaves that slot null. On the achievement screen,
        // forceDisableClaim stays at its default false.
        MissionList = new MiniMissionItem[NumDisplayMission];
        for (int i = 0; i < NumDisplayMission; ++i)
        {
            GameObject obj;
            if (DisplayOnMenu == DisplayPlace.RESULT_SCREEN)
            {
                obj = Instantiate(Resources.Load("UI/MissionElementResult") as GameObject, transform);
            }
            else {
                obj = Instantiate(Resources.Load("UI/MissionElementMenu") as GameObject, transform);
            }
                

            if (obj)
            {
                MissionList[i] = obj.GetComponent<MiniMissionItem>();

                switch (DisplayOnMenu)
                {
                    case DisplayPlace.RESULT_SCREEN:
                        forceDisableClaim = false;
                        break;
                    case DisplayPlace.PAUSE_SCREEN:
                        forceDisableClaim = true;
                        break;
                }
            }
        }
    }

    public void OnEnable()
    {
        // Only as many rows are filled as both the row array and the manager's mission list allow:
        // with three rows and two missions, the third row is left untouched.
        int numDisplay = Mathf.Min(MissionList.Length, Singleton<MiniMissionMgr>.Instance.Missions.Length);
        for (int i = 0; i < numDisplay; ++i)
        {
            if (DisplayOnMenu == DisplayPlace.ACHIEVEMENT_SCREEN || DisplayOnMenu == DisplayPlace.RESULT_SCREEN) {
                MissionList[i].ResetButtonState();
            }
            MissionList[i].DisplayMission(Singleton<MiniMissionMgr>.Instance.Missions[i], forceDisableClaim);

            if (DisplayOnMenu == DisplayPlace.PAUSE_SCREEN)
            {
                MissionList[i].SetDisableClaim(true);
            }
        }
    }

    /// <summary>
    /// Loops over all NumDisplayMission rows, not just the filled count, and each row redraws its
    /// current mission.
    /// </summary>
    public void RefreshButtonState() {
        for (int i = 0; i < NumDisplayMission; ++i) {
            MissionList[i].RefreshButton();
        }
    }
}
