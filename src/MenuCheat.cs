/*
 * Cheat overlay (CanSeeThrough returns true) that expands or collapses groups in groupObjects. The
 * last two children of each group are swapped against each other.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuCheat : MenuScene
{
    public GameObject[] groupObjects;
    [SerializeField]
    private Image watchAdCheatTimeImage;

    public override MenuType GetMenuType()
    {
        return MenuType.MENU_CHEAT;
    }
    public override bool CanSeeThrough() { return true; }

    public void ShowGroup(int id)
    {
        GameObject group = groupObjects[id];
        int childCount = group.transform.childCount;
        // For 5 children, indices 0 to 2 are shown, index 4 is shown and index 3 is hidden; a
        // group needs at least two children or GetChild is out of range.
        for (int i = 0; i < childCount - 2; i++)
        {
            group.transform.GetChild(i).gameObject.SetActive(true);
        }
        group.transform.GetChild(childCount - 1).gameObject.SetActive(true);
        group.transform.GetChild(childCount - 2).gameObject.SetActive(false);
    }

    public void HideGroup(int id)
    {
        GameObject group = groupObjects[id];
        int childCount = group.transform.childCount;
        // Exact mirror of ShowGroup: the content children and the last child are hidden and the
        // second-last is shown.
        for (int i = 0; i < childCount - 2; i++)
        {
            group.transform.GetChild(i).gameObject.SetActive(false);
        }
        group.transform.GetChild(childCount - 1).gameObject.SetActive(false);
        group.transform.GetChild(childCount - 2).gameObject.SetActive(true);
    }

    public void OnCloseCheatPressed()
    {
        UIManager.Instance.PopMenu();
    }

}
