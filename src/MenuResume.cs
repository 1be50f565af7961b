using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The countdown after the pause menu. The game stays paused while it counts down in real time,
/// then the menu pops and the game goes on.
/// </summary>
public class MenuResume : MenuScene
{
    public float countDownTime = 3.0f;

    public Text CountDownText;

    private float currentTimerCount;

    public override MenuScene.MenuType GetMenuType()
    {
        return MenuScene.MenuType.MENU_RESUME;
    }

    public override void OnCreateMenu()
    {
        base.OnCreateMenu();
        currentTimerCount = countDownTime;
        CountDownText.text = Mathf.CeilToInt(currentTimerCount).ToString();
    }

    public void Update()
    {
        if (!isMenuShow)
        {
            return;
        }

        currentTimerCount -= Time.unscaledDeltaTime;
        if (currentTimerCount > 0)
        {
            CountDownText.text = Mathf.CeilToInt(currentTimerCount).ToString();
        }
        else
        {
            isMenuShow = false;
            UIManager.Instance.PopMenu(UIManager.Instance.UnPause);
        }
    }

    // Back during the countdown opens the pause menu again.
    public override void OnBackPressed()
    {
        UIManager.Instance.StartOpenPauseMenu();
    }
}
