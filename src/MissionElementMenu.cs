/*
 * Menu variant of the mission row that also shows the mission's icon, looked up by name through
 * UIManager after the base row is drawn.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionElementMenu : MiniMissionItem
{
    public Image MissionIcon;

    public override void DisplayMission(MiniMissionBase mission, bool forceDisableClaim = false)
    {
        base.DisplayMission(mission, forceDisableClaim);

        SetMissionIcon(mission.GetIconName());
    }

    public void SetMissionIcon(string name)
    {
        MissionIcon.sprite = UIManager.Instance.GetMissionIconByName(name);
    }
}
