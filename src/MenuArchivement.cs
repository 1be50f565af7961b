/*
 * Fills a list of achievement rows from Singleton<AchievementMgr>.Instance.AchievementData and
 * keeps it in step with that data. The rows are built once, on the first RefreshUI (reached from
 * OnEnable). Later refreshes only re-display the existing rows in the same enumeration order, so
 * row i always shows data item i. Icons are then looked up by sprite name and set on those same
 * rows. The game is paused while the menu exists, and a flag switches between an achievement tab
 * and a missions tab so that repeat clicks change nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using GartaNix;

public class MenuArchivement : MenuScene
{
    public Transform AchievementHolder;
    public GameObject AchievementItemPrefab;
    [Space(20)]
    public GameObject AchievementTab;
    public GameObject MissionsTab;

    /// <summary>
    /// True while the achievement tab is the visible one; ShowMission and ShowAchievement only act
    /// when the tab would actually change.
    /// </summary>
    bool IsShowAchievement;
    /// <summary>
    /// Row components in the same order as AchievementData; null until the first RefreshUI builds
    /// them.
    /// </summary>
    List<AchievementItem> Achis;

    /// <summary>
    /// Matched by each sprite's name; the first entry serves as the default icon, so the array must
    /// not be empty for GetDefaultAchievementIcon.
    /// </summary>
    public Sprite[] AchievementIcons;


    public override MenuType GetMenuType()
    {
        return MenuType.MENU_ARCHIVEMENT;
    }

    public override void Start()
    {
        base.Start();
        AchievementTab.SetActive(true);
        MissionsTab.SetActive(false);
        IsShowAchievement = true;
    }

    public void OnEnable()
    {
        RefreshUI();
    }

    public override void RefreshUI()
    {
        if (Achis == null)
        {
            Achis = new List<AchievementItem>();

            // UpdateDisplayList runs only before the first build; later refreshes read
            // AchievementData as it stands.
            Singleton<AchievementMgr>.Instance.UpdateDisplayList();
            foreach (var item in Singleton<AchievementMgr>.Instance.AchievementData)
            {
                var item1 = Instantiate(AchievementItemPrefab, AchievementHolder).GetComponent<AchievementItem>();
                item1.DisplayAchievement(item);
                Achis.Add(item1);
            }
        }
        else
        {
            // Later refreshes never add or remove rows, so a count change is logged and the
            // refresh stops before any icons are set; e.g. 10 rows against 12 items logs "From 10
            // to 12".
            if (Achis.Count != Singleton<AchievementMgr>.Instance.AchievementData.Count)
            {
                Debug.LogError("Display and data Achievement doesn't match." + "From " + Achis.Count + " to " + Singleton<AchievementMgr>.Instance.AchievementData.Count);
                return;
            }

            int Count = Achis.Count;
            int i = 0;
            foreach (var item in Singleton<AchievementMgr>.Instance.AchievementData)
            {
                if (i >= Count)
                    break;

                Achis[i++].DisplayAchievement(item);
            }
        }
        SetAchievementIcons();
    }

    public override void OnCreateMenu()
    {
        base.OnCreateMenu();
        Game.Instance.Pause();
    }

    public override void OnDestroyMenu()
    {
        base.OnDestroyMenu();
        Game.Instance.Unpause();
    }

    public void SetAchievementIcons()
    {
        var NumberArchi = Achis.Count;
        int i = 0;
        foreach (var item in Singleton<AchievementMgr>.Instance.AchievementData)
        {
            if (i >= NumberArchi)
                break;

            // GetAchievementIcon returns null when no sprite name matches, and that null is still
            // passed to the row.
            var Image = GetAchievementIcon(item.IconString);
            Achis[i++].SetAchievementIcon(Image);
        }
    }

    public void ShowMission()
    {
        if (IsShowAchievement)
        {
            AchievementTab.SetActive(false);
            MissionsTab.SetActive(true);
            IsShowAchievement = false;
        }
    }

    public void ShowAchievement()
    {
        if (!IsShowAchievement)
        {
            AchievementTab.SetActive(true);
            MissionsTab.SetActive(false);
            IsShowAchievement = true;
        }
    }

    public void OnButtonClose()
    {
        if (!GameSettingMgr.Instance.IsDisabledAds() && Game.Instance.FinishBasicTutorial())
        {
            GartaNix.LoopWrapper.Instance.TriggerPointcut("exit_section_achievements");
        }

        UIManager.Instance.PopMenu();
    }

    public override void OnBackPressed()
    {
        OnButtonClose();
    }

    public Sprite GetDefaultAchievementIcon()
    {
        return AchievementIcons[0];
    }
    public Sprite GetAchievementIcon(string name)
    {
        for (int i = 0; i < AchievementIcons.Length; i++)
        {
            // Two-argument String.Compare is case-sensitive, so a name "Gold" does not match a
            // sprite named "gold".
            if (String.Compare(name, AchievementIcons[i].name) == 0)
            {
                return AchievementIcons[i];
            }
        }
        return null;
    }

    public void OnPlayButtonPressed()
    {
        // Starting the run waits for the callback so that it happens after the menus are popped.
        UIManager.Instance.PopAllMenu(() =>
       {
           Game.Instance.StartRun();
       });

    }

    public override void OnStartCloseMenu()
    {
        base.OnStartCloseMenu();
         Singleton<LoopWrapper>.Instance.HideBanner();
    }
    public override void OnStartOpenMenu()
    {
        base.OnStartOpenMenu();

        if (!GameSettingMgr.Instance.IsDisabledAds() && Game.Instance.FinishBasicTutorial())
        {
            GartaNix.LoopWrapper.Instance.TriggerPointcut("enter_section_achievements_banner");
        }
    }
}
