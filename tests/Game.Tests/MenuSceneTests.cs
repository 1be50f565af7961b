/*
 * Builds a UIManager by hand and pushes test menus through it. The component is added to an
 * inactive object, its menu table, empty popup list, display node and input blocker are filled,
 * and only then is the object activated. TestMainMenu logs every lifecycle callback, so each test
 * can compare the exact order after pushes, pops and the back key. UnityHost.Run(10) after each
 * step lets opening and closing finish.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Menus pushed and popped through UIManager, as placeholder prefabs named after these test menus.
public class MenuSceneTests
{
    public class TestMainMenu : MenuScene
    {
        public List<string> log = new List<string>();
        /// <summary>
        /// Exposes the protected isMenuShow flag so tests can tell shown from merely active.
        /// </summary>
        public bool IsShown { get { return isMenuShow; } }
        public override MenuType GetMenuType() { return MenuType.MENU_MAIN; }
        public override void OnCreateMenu() { log.Add("Create"); }
        public override void OnStartOpenMenu() { log.Add("Open"); }
        public override void OnMenuEnabled() { log.Add("Enabled"); }
        public override void OnStartCloseMenu() { log.Add("Close"); }
        public override void OnFinishCloseMenu() { log.Add("Closed"); }
        public override void OnDestroyMenu() { log.Add("Destroy"); }
    }

    public class TestOptionsMenu : MenuScene
    {
        public override MenuType GetMenuType() { return MenuType.MENU_OPTIONS; }
    }

    private readonly UIManager ui;

    public MenuSceneTests()
    {
        UnityHost.Reset();
        var go = new GameObject("UIManager");
        // Adding a component to an inactive object defers Awake until SetActive(true), so the
        // manager starts with these fields already set.
        go.SetActive(false);
        ui = go.AddComponent<UIManager>();
        ui.menuInfos = new[]
        {
            new UIManager.MenuInfo { type = MenuScene.MenuType.MENU_MAIN, name = "UI/TestMainMenu" },
            new UIManager.MenuInfo { type = MenuScene.MenuType.MENU_OPTIONS, name = "UI/TestOptionsMenu" },
            new UIManager.MenuInfo { type = MenuScene.MenuType.MENU_CHEAT, name = "UI/MenuCheat" }
        };
        ui.popupInfos = new UIManager.PopupInfo[0];
        ui.displayNode = new GameObject("Display").transform;
        ui.inputBlocker = new GameObject("InputBlocker").transform;
        go.SetActive(true);
    }

    private T Push<T>(MenuScene.MenuType type) where T : MenuScene
    {
        // The ten frames let the push's opening finish before the test inspects the menu.
        var menu = (T)UIManager.Instance.PushMenu(type);
        UnityHost.Run(10);
        return menu;
    }

    [Fact]
    public void PushOpensTheMenuOnTopAndPopDestroysIt()
    {
        var main = Push<TestMainMenu>(MenuScene.MenuType.MENU_MAIN);
        Assert.Equal(MenuScene.MenuType.MENU_MAIN, ui.GetTopMenuType());
        Assert.True(main.gameObject.activeSelf);
        Assert.True(main.IsShown);
        Assert.Equal(new[] { "Create", "Open", "Enabled" }, main.log);

        ui.PopMenu();
        UnityHost.Run(10);
        Assert.Equal(MenuScene.MenuType.NONE, ui.GetTopMenuType());
        // Unity's overloaded equality makes the destroyed component compare equal to null, while
        // the C# reference can still read its log.
        Assert.True(main == null);
        Assert.Equal(new[] { "Create", "Open", "Enabled", "Close", "Closed", "Destroy" }, main.log);
    }

    [Fact]
    public void OpaqueMenuClosesTheOneBelowAndPopReopensIt()
    {
        var main = Push<TestMainMenu>(MenuScene.MenuType.MENU_MAIN);
        Push<TestOptionsMenu>(MenuScene.MenuType.MENU_OPTIONS);
        Assert.Equal(MenuScene.MenuType.MENU_OPTIONS, ui.GetTopMenuType());
        // An opaque menu on top deactivates the one below, which logs Close and Closed. Popping
        // reopens it with Open and Enabled, without a second Create.
        Assert.False(main.gameObject.activeSelf);

        ui.PopMenu();
        UnityHost.Run(10);
        Assert.Equal(MenuScene.MenuType.MENU_MAIN, ui.GetTopMenuType());
        Assert.True(main.gameObject.activeSelf);
        Assert.True(main.IsShown);
        Assert.Equal(new[] { "Create", "Open", "Enabled", "Close", "Closed", "Open", "Enabled" }, main.log);
    }

    [Fact]
    public void SeeThroughMenuOnlyHidesTheOneBelow()
    {
        var main = Push<TestMainMenu>(MenuScene.MenuType.MENU_MAIN);
        Push<MenuCheat>(MenuScene.MenuType.MENU_CHEAT);
        Assert.Equal(MenuScene.MenuType.MENU_CHEAT, ui.GetTopMenuType());
        Assert.True(main.gameObject.activeSelf);
        // MenuCheat leaves the main menu active but not shown and logs no close. On pop only
        // Enabled is logged again.
        Assert.False(main.IsShown);

        ui.PopMenu();
        UnityHost.Run(10);
        Assert.True(main.IsShown);
        Assert.Equal(new[] { "Create", "Open", "Enabled", "Enabled" }, main.log);
    }

    [Fact]
    public void BackKeyPopsTheTopMenu()
    {
        Push<TestMainMenu>(MenuScene.MenuType.MENU_MAIN);
        Push<TestOptionsMenu>(MenuScene.MenuType.MENU_OPTIONS);

        // Escape acts as back and pops the options menu, leaving the main menu on top.
        UnityHost.PressKey(KeyCode.Escape);
        UnityHost.Run(10);
        Assert.Equal(MenuScene.MenuType.MENU_MAIN, ui.GetTopMenuType());
    }
}
