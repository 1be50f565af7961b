using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of every menu and popup that UIManager stacks. UIManager calls OnCreateMenu once after
/// spawning the menu, OpenMenu and CloseMenu each time it comes to or leaves the top, SetIsShown
/// when a see-through menu covers or uncovers it, and OnDestroyMenu before destroying it.
/// </summary>
public class MenuScene : UIElement
{
    public enum MenuType
    {
        NONE,
        MENU_MAIN,
        MENU_PAUSE,
        MENU_RESUME,
        MENU_OPTIONS,
        MENU_RESULT,
        MENU_REVIVE,
        MENU_LEADERBOARD,
        MENU_ARCHIVEMENT,
        MENU_CHARACTER,
        MENU_DAILY_REWARD,
        MENU_AGE_GATE,
        MENU_CHEAT,
        POPUP
    }

    /// <summary>
    /// True only while the menu is open and nothing covers it; its buttons ignore presses otherwise.
    /// </summary>
    protected bool isMenuShow = false;
    protected bool isInAnimation = false;

    [SerializeField]
    protected Animator m_Animator;

    public virtual MenuType GetMenuType()
    {
        return MenuType.NONE;
    }

    /// <summary>
    /// A see-through menu only hides the menu below it; an opaque one closes it.
    /// </summary>
    public virtual bool CanSeeThrough()
    {
        return false;
    }

    public bool IsPopup()
    {
        return GetMenuType() == MenuType.POPUP;
    }

    public bool IsInAnimation()
    {
        return isInAnimation;
    }

    public virtual void Awake()
    {
    }

    public virtual void RefreshUI()
    {
    }

    public virtual void OnCreateMenu()
    {
    }

    public virtual void OnDestroyMenu()
    {
    }

    public virtual void OnStartOpenMenu()
    {
    }

    public virtual void OnStartCloseMenu()
    {
    }

    public virtual void OnFinishCloseMenu()
    {
    }

    /// <summary>
    /// Runs each time the menu becomes the one the player uses: at the end of opening, and when a
    /// see-through menu above it is popped.
    /// </summary>
    public virtual void OnMenuEnabled()
    {
    }

    /// <summary>
    /// Back closes the menu unless a menu handles it itself.
    /// </summary>
    public virtual void OnBackPressed()
    {
        UIManager.Instance.PopMenu();
    }

    public virtual void OnMenuPressed()
    {
    }

    public virtual void OnGamePaused()
    {
    }

    public virtual void OnGameResumed()
    {
    }

    public void SetIsShown(bool value)
    {
        isMenuShow = value;
        if (value)
        {
            OnMenuEnabled();
        }
    }

    public IEnumerator OpenMenu()
    {
        // Set before activation so an Update that waits for the animation sees it from the first
        // frame.
        isInAnimation = true;
        gameObject.SetActive(true);
        OnStartOpenMenu();

        yield return PlayAnimation("Open");

        isInAnimation = false;
        SetIsShown(true);
    }

    public IEnumerator CloseMenu()
    {
        isInAnimation = true;
        isMenuShow = false;
        OnStartCloseMenu();

        yield return PlayAnimation("Close");

        gameObject.SetActive(false);
        isInAnimation = false;
        OnFinishCloseMenu();
    }

    /// <summary>
    /// The delay is in real time, since menus also close while the game is paused. A popped menu is
    /// destroyed after closing; a covered one stays on the stack, closed.
    /// </summary>
    public IEnumerator CloseMenuDelay(float delay, bool isDestroy)
    {
        yield return new WaitForSecondsRealtime(delay);
        yield return CloseMenu();

        if (isDestroy)
        {
            OnDestroyMenu();
            Destroy(gameObject);
        }
    }

    public void ActiveButton(Button button, bool value)
    {
        button.enabled = value;
    }

    public void EnableAllButton()
    {
        foreach (Button button in GetComponentsInChildren<Button>(true))
        {
            button.enabled = true;
        }
    }

    /// <summary>
    /// Waits while the state started by the trigger plays. Without a controller, or when the
    /// controller has no such state, there is nothing to wait on.
    /// </summary>
    private IEnumerator PlayAnimation(string trigger)
    {
        if (m_Animator == null)
        {
            yield break;
        }

        m_Animator.SetTrigger(trigger);
        int state = Animator.StringToHash(trigger);
        while (m_Animator.GetCurrentAnimatorStateInfo(0).shortNameHash == state &&
               m_Animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            yield return null;
        }
    }
}
