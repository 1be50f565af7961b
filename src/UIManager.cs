/*
 * Runs the game's UI. It spawns menus, popups and the HUD from Resources prefabs, keeps open menus
 * in a stack, and forwards HUD calls to one HUDMgr. Push and pop run as coroutines that hold
 * isInTransition for their whole run, so a second push or pop started meanwhile is dropped.
 * Callers chain steps through endAction, which runs after the flag clears. Each frame, Update
 * sends Escape and Menu keys to the top menu or the pause flow, then checks for pending ad
 * rewards. Awake must run before any push, since it builds the type-to-path maps and the stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GartaNix;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using LitJson;
using UnityEngine.SceneManagement; 

public class UIManager : MonoBehaviour
{
	/// <summary>
	/// Delay passed to CloseMenuDelay when an opaque menu covers the top one, or when the top one
	/// is popped above another.
	/// </summary>
	private const float CLOSE_STACK_MENU_DELAY_TIME = 0.05f;

	/// <summary>
	/// Each value is cast to an index into elementLayers, so that array must hold at least three
	/// transforms in this order.
	/// </summary>
	public enum ElementLayer
	{
		BACK,
		FRONT,
		OVERLAY
	}

	/// <summary>
	/// Assigned in Awake, so the last UIManager to wake is the one reached through Instance.
	/// </summary>
	public static UIManager Instance = null;

	[System.Serializable]
	public struct BoosterImage
	{
		public UI_BOOSTER_TYPE Type;
		public Sprite Image;
	}

	[System.Serializable]
	public struct MenuInfo
	{
		public MenuScene.MenuType type;
		public string name;
	}

	[System.Serializable]
	public struct PopupInfo
	{
		public PopupScene.PopupType type;
		public string name;
	}

	/// <summary>
	/// canSeeThrough records whether the menu below was only marked not shown rather than closed.
	/// Popping reads it to decide between reopening that menu and just showing it again.
	/// </summary>
	public struct MenuStackItem
	{
		public MenuScene menuScene;
		public bool isPopup;
		public bool canSeeThrough;
	}

	public Transform[] elementLayers;

	public List<BoosterImage> BoosterImageList;

	private Dictionary<string, GameObject> prefabCache;

	public MenuInfo[] menuInfos;
	/// <summary>
	/// Filled in Awake from menuInfos. A type listed twice makes Dictionary.Add throw, and a type
	/// with no entry makes SpawnMenu throw KeyNotFoundException.
	/// </summary>
	private Dictionary<MenuScene.MenuType, string> menuPathMap;

	public PopupInfo[] popupInfos;
	private Dictionary<PopupScene.PopupType, string> popupPathMap;

	public LoadingScreen loadingScreen;
	/// <summary>
	/// Count of ShowLoading calls not yet matched by HideLoading. The screen shows while it is
	/// above zero, and back and menu keys are ignored then.
	/// </summary>
	private int loadingCount;

	public RectTransform nativeAdsBanner;

	private Stack<MenuStackItem> menuStack;
	public Transform displayNode;
	public Transform inputBlocker;
	/// <summary>
	/// True while a push, pop or pause-check coroutine runs. PushMenu, PushPopup and both pop
	/// coroutines refuse to start while it is set.
	/// </summary>
	private bool isInTransition;

	public string hudPath;
	private HUDMgr hudManager;
    public bool IsSkipMainMenu = true;

	public Sprite[] MissionIconList;

	/// <summary>
	/// When set, Escape only shows the cannot-go-back notice and nothing else is handled.
	/// </summary>
	private bool isLockBackKey; 

	private void Awake()
	{
		Instance = this;

		prefabCache = new Dictionary<string, GameObject>();

		menuPathMap = new Dictionary<MenuScene.MenuType, string>();
		var count = menuInfos.Length;
		for (var i = 0; i < count; ++i)
		{
			menuPathMap.Add(menuInfos[i].type, menuInfos[i].name);
		}

		popupPathMap = new Dictionary<PopupScene.PopupType, string>();
		count = popupInfos.Length;
		for (var i = 0; i < count; ++i)
		{
			popupPathMap.Add(popupInfos[i].type, popupInfos[i].name);
		}

		menuStack = new Stack<MenuStackItem>();
		hudManager = null;
		isInTransition = false;

		loadingCount = 0;

		// Let LoopWrapper know the banner size
		if (nativeAdsBanner != null)
		{
			Rect bannerGameRect = GameUtility.GetScreenCoordinates(nativeAdsBanner);
			// The y handed on is Screen.height minus the rect's y plus height. For a
			// 1920-pixel-high screen and a rect at y 100 with height 150, that is 1670.
			LoopWrapper.Instance.SetNativeAdsSize(bannerGameRect.x, Screen.height - (bannerGameRect.y + bannerGameRect.height), bannerGameRect.width, bannerGameRect.height);
		}
	}

	private void Start()
	{
		
	}

	public void SetLockBackKey(bool val)
	{
		isLockBackKey = val; 
	}

	public void ClearPrefab(string path)
	{
        prefabCache.Remove(path);
	}

	/// <summary>
	/// Instantiates the prefab under the transform for the chosen layer and returns its UIElement,
	/// which is null if the clone's root has none.
	/// </summary>
	public UIElement AddUIElement(string path, ElementLayer layer)
	{
		var prefab = GetPrefab(path);

		var clone = GameObject.Instantiate(prefab, elementLayers[(int) layer]);

		return clone.GetComponent<UIElement>();
	}

	public bool IsInTransition()
	{
		return isInTransition;
	}

	/// <summary>
	/// Loads from Resources on every call. A wrong path gives null, and Instantiate then throws.
	/// </summary>
	private GameObject GetPrefab(string path)
	{
        return Resources.Load<GameObject>(path);
	}

	public void SetAllowScreenSleep(bool value)
	{
		if (value) {
	        // Allow the device to sleep.
	        Screen.sleepTimeout = SleepTimeout.SystemSetting;
		} else {
            // Prevent the device from sleeping.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
	}

	public void SetActiveHUD(bool value)
	{
		if(hudManager == null)
		{
			return;
		}
		hudManager.gameObject.SetActive(value);
	}

	/// <summary>
	/// The 'as' cast leaves hudManager null if the loaded UIElement is not a HUDMgr. Most
	/// forwarding methods below use hudManager directly, so LoadHUD must have succeeded before they
	/// are called.
	/// </summary>
	public void LoadHUD()
	{
		if (hudManager != null)
		{
			return;
		}

		hudManager = AddUIElement(hudPath, ElementLayer.BACK) as HUDMgr;
	}

	public void UnloadHUD()
	{
		if (hudManager != null)
		{
			Destroy(hudManager.gameObject);
			hudManager = null;
		}

		// Runs even when no HUD was loaded. After a destroy it frees assets that only the HUD
		// referenced.
		Resources.UnloadUnusedAssets();
	}

	private MenuScene SpawnMenu(MenuScene.MenuType type)
	{
		var prefab = GetPrefab(menuPathMap[type]);
		var clone = GameObject.Instantiate(prefab, displayNode);

		// Clones start inactive under displayNode; the push coroutine then calls OnCreateMenu and
		// OpenMenu on them.
		clone.SetActive(false);

		return clone.GetComponent<MenuScene>();
	}

	private PopupScene SpawnPopup(PopupScene.PopupType type)
	{
		var prefab = GetPrefab(popupPathMap[type]);
		var clone = GameObject.Instantiate(prefab, displayNode);

		clone.SetActive(false);

		return clone.GetComponent<PopupScene>();
	}

	public MenuScene GetTopMenu()
	{
		if (menuStack.Count == 0)
		{
			return null;
		}

		return menuStack.Peek().menuScene;
	}

	public MenuScene.MenuType GetTopMenuType()
	{
		if (menuStack.Count == 0)
		{
			return MenuScene.MenuType.NONE;
		}

		return menuStack.Peek().menuScene.GetMenuType();
	}

	public PopupScene.PopupType GetTopPopupType()
	{
		if (GetTopMenuType() != MenuScene.MenuType.POPUP)
		{
			return PopupScene.PopupType.NONE;
		}
		else
		{
			// Assumes a stacked menu reporting type POPUP is a PopupScene; otherwise the 'as' cast
			// yields null.
			return (menuStack.Peek().menuScene as PopupScene).GetPopupType();
		}
	}

	public void StartGame()
	{
		// With IsSkipMainMenu set, the run starts directly and no menu is pushed. Otherwise the
		// age gate comes first whenever LoopWrapper asks for it.
		if (IsSkipMainMenu)
		{
			Game.Instance.StartRun();
		}
		else
		{
			if (LoopWrapper.Instance.ShouldShowAgeGate())
			{
				PushMenu(MenuScene.MenuType.MENU_AGE_GATE);
			}
			else
			{
				PushMenu(MenuScene.MenuType.MENU_MAIN);
            }
		}
	}

	public void ShowLoading()
	{
		// Calls nest: the count goes 0→1 and shows the screen, 1→2 changes nothing, and two
		// HideLoading calls are then needed to hide it.
		++loadingCount;
		if (loadingCount == 1)
		{
			loadingScreen.SetActive(true);
		}
	}

	public void HideLoading()
	{
		// HideLoading at zero is ignored, so the count never goes negative.
		if (loadingCount > 0)
		{
			--loadingCount;
			if (loadingCount == 0)
			{
				loadingScreen.SetActive(false);
			}
		}
	}

	public void Update()
	{
		// Escape is handled in this order: the back lock, then any ad on screen, then the top
		// menu. The pause flow runs only when nothing is stacked. While loading, only the ad case
		// still runs.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (isLockBackKey)
			{
				GartaNix.Utility.ShowCannotGoBack();
				return; 
			}

			Debug.Log("[Game] OnBackPressed");

			if (LoopWrapper.Instance.IsAdsOnScreen())
			{
				LoopWrapper.Instance.HandleBackPressed();
			}
			else if(loadingCount == 0) 
			{
				MenuScene menu = GetTopMenu();
				if (menu != null)
				{
					menu.OnBackPressed();
					SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.BACK, false);
				}
				else
				{
					StartOpenPauseMenu();
				}
			}
		}
		else if (Input.GetKeyDown(KeyCode.Menu) && loadingCount == 0)
		{
			Debug.Log("[Game] OnMenuPressed");
		
			// The Menu key goes to OnMenuPressed only when the pause menu is on top; otherwise it
			// starts the pause flow.
			if (GetTopMenuType() == MenuScene.MenuType.MENU_PAUSE)
			{
				GetTopMenu().OnMenuPressed();
			}else{
				StartOpenPauseMenu();
			}
		}

		// Runs every frame, even after a key was handled; the method returns early in most menu
		// states.
		CheckPendingReward();
	}

	public void Restart()
	{
		hudManager.Restart();
	}

	private void EnableInputBlocker(MenuScene menuScene)
	{
		// Reparented as the first child of the new top menu, so it draws behind that menu's own
		// content. It is shown only once a menu has settled on top.
		inputBlocker.SetParent(menuScene.transform);
		inputBlocker.SetAsFirstSibling();
		inputBlocker.gameObject.SetActive(true);
	}

	private void DisableInputBlocker()
	{
		// Parked back under the manager and hidden at the start of every push and pop, so no
		// blocker sits under any menu during a transition.
		inputBlocker.SetParent(this.transform);
		inputBlocker.SetAsFirstSibling();
		inputBlocker.gameObject.SetActive(false);
	}

	public void ShowOKPopup(string title, string content, SoundDefine.UI soundType = SoundDefine.UI.ERROR)
	{
		SoundMgr.Instance.PlaySFX_UI(soundType, false);
		// Must not be called mid-transition: PushPopup then returns null, and the cast result is
		// used at once.
		var dialogPopup = PushPopup(PopupScene.PopupType.POPUP_OK) as DialogPopup;
		dialogPopup.SetContent(PopupScene.PopupType.POPUP_OK, title, content);
	}

	public void ShowErrorPopup(string contentText)
	{
		string title = Localization.Instance.GetString("UI_ERROR");
		ShowOKPopup(title, contentText, SoundDefine.UI.ERROR);
	}

	public void ShowRewardPopup(Sprite icon, string desc, Action claimAction)
	{
		var popup = (RewardPopup)PushPopup(PopupScene.PopupType.POPUP_REWARD);
		popup.SetContent(icon, desc, claimAction);
	}

	public void PushAdsErrorPopup(Action openAction = null, Action closeAction = null)
	{
		string title = string.Empty;
		string content = string.Empty;

		if (!LoopWrapper.Instance.IsOnline)
		{
			title = Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE");
			content = Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES");
		}
		else
		{
			title = Localization.Instance.GetString("ADS_ERROR_NO_ADS_TITLE");
			content = Localization.Instance.GetString("ADS_ERROR_NO_ADS_DES"); 
		}

		if (!title.Equals(string.Empty))
		{
			SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.ERROR, false);
			// openAction becomes PushPopup's endAction, so it runs once the popup has finished
			// opening. closeAction goes to the dialog itself.
			var popup = PushPopup(PopupScene.PopupType.POPUP_OK, openAction) as DialogPopup;
            popup.SetContent(PopupScene.PopupType.POPUP_OK, title, content);
			popup.SetAction(closeAction: closeAction);
		}
	}

	public PopupScene PushPopup(PopupScene.PopupType type, Action endAction = null)
	{
		if (isInTransition)
		{
			return null;
		}

		Debug.Log("Push Popup Successfully");
		PopupScene popup = SpawnPopup(type);
		StartCoroutine(PushMenu_Couroutine(
			popup, 
			popup.CanSeeThrough() && GetTopMenuType() != MenuScene.MenuType.POPUP, 
			endAction));
		return popup;
	}

	public MenuScene PushMenu(MenuScene.MenuType type, Action endAction = null)
	{
		if (isInTransition)
		{
			return null;
		}

		var menuScene = SpawnMenu(type);
		StartCoroutine(PushMenu_Couroutine(menuScene, menuScene.CanSeeThrough(), endAction));
		return menuScene;
	}

	private IEnumerator PushMenu_Couroutine(MenuScene menuScene, bool canSeeThrough, Action endAction)
	{
		isInTransition = true;
		DisableInputBlocker();

		// An opaque menu closes the one below after the short delay; a see-through one only marks
		// it not shown. The lower menu stays in the stack either way.
		if (menuStack.Count > 0)
		{
			if (!canSeeThrough)
			{
				yield return GetTopMenu().CloseMenuDelay(CLOSE_STACK_MENU_DELAY_TIME, false);
			}
			else
			{
				GetTopMenu().SetIsShown(false);
			}
		}

		menuScene.OnCreateMenu();
		yield return menuScene.OpenMenu();
		EnableInputBlocker(menuScene);

		var stackItem = new MenuStackItem();
		stackItem.menuScene = menuScene;
		stackItem.isPopup = menuScene.IsPopup();
		stackItem.canSeeThrough = canSeeThrough;
		// The new item is pushed only after OpenMenu finishes, so GetTopMenu still returns the
		// covered menu while the new one opens.
		menuStack.Push(stackItem);

		yield return Resources.UnloadUnusedAssets();

		// Cleared before endAction runs, so endAction can itself push or pop.
		isInTransition = false;

		if (endAction != null)
		{
			endAction();
		}

		Debug.Log("[UIManager] Push menu " + menuScene.gameObject.name);
	}

	public void PopAllMenu(Action endAction = null)
	{
		StartCoroutine(PopAllMenu_Couroutine(endAction));
	}

	public void PopMenu(Action endAction = null)
	{
		StartCoroutine(PopMenu_Couroutine(endAction));
	}

	private IEnumerator PopAllMenu_Couroutine(Action endAction)
	{
		if (isInTransition)
		{
			yield break;
		}

		isInTransition = true;
		DisableInputBlocker();

		if (menuStack.Count > 0)
		{
			var stackItem = menuStack.Pop();
			yield return stackItem.menuScene.CloseMenu();
			stackItem.menuScene.OnDestroyMenu();
			Destroy(stackItem.menuScene.gameObject);

			// Only the top menu plays its close; the rest get OnDestroyMenu and are destroyed at
			// once, leaving the stack empty.
			while(menuStack.Count > 0)
			{
				stackItem = menuStack.Pop();
				stackItem.menuScene.OnDestroyMenu();
				Destroy(stackItem.menuScene.gameObject);
			}
		}

		// Destroy takes effect at the end of the frame. The yields around GC.Collect let destroyed
		// menus go before collection and before UnloadUnusedAssets looks for unreferenced assets.
		yield return null;

		System.GC.Collect();

		yield return null;

		yield return Resources.UnloadUnusedAssets();

		isInTransition = false;

		if (endAction != null)
		{
			endAction();
		}

		Debug.Log("[UIManager] Pop menu");
	}

	private IEnumerator PopMenu_Couroutine(Action endAction)
	{
		if (isInTransition)
		{
			yield break;
		}
	
		isInTransition = true;
		DisableInputBlocker();

		// Example: with a pause menu pushed opaque over the main menu, popping it closes the pause
		// menu and calls OpenMenu on the main menu. Had the pause menu been see-through, the main
		// menu would only be set shown again.
		if (menuStack.Count > 1)
		{
			var stackItem = menuStack.Pop();
			yield return stackItem.menuScene.CloseMenuDelay(CLOSE_STACK_MENU_DELAY_TIME, true);

			var menuScene = GetTopMenu();
			if (!stackItem.canSeeThrough)
			{
				yield return menuScene.OpenMenu();
			}
			else
			{
				menuScene.SetIsShown(true);
			}

			// Waits for the popped menu's animation to end before putting the blocker under the
			// new top.
			while (stackItem.menuScene.IsInAnimation())
			{
				yield return null;
			}

			EnableInputBlocker(menuScene);
		}
		else
		{
			// With one item, the last menu closes and is destroyed, leaving the stack empty.
			var stackItem = menuStack.Pop();
			yield return stackItem.menuScene.CloseMenu();
			stackItem.menuScene.OnDestroyMenu();
			Destroy(stackItem.menuScene.gameObject);
		}

		yield return null;

		System.GC.Collect ();

		yield return null;

		yield return Resources.UnloadUnusedAssets();

		isInTransition = false;

		if (endAction != null)
		{
			endAction();
		}

		Debug.Log("[UIManager] Pop menu");
	}

	public bool IsMenuOnScreen()
	{
		return menuStack.Count > 0;
	}

	///This is for touch open pause menu
	public void StartOpenPauseMenu()
	{
		if (isInTransition)
		{
			return;
		}

		StartCoroutine(CheckOpenPauseMenu());
	}

	private IEnumerator CheckOpenPauseMenu()
	{
		// Holds isInTransition while the game finishes its own transition, so no push or pop
		// starts meanwhile. It is cleared before pushing, because PushMenu refuses while it is
		// set.
		isInTransition = true;

		while (Game.Instance.IsInGameTransition())
		{
			yield return null;
		}

		isInTransition = false;

		if (GetTopMenuType() == MenuScene.MenuType.MENU_RESUME)
		{
			// If the current menu is Resume menu then we pop it out before open pause menu
			// Not to stack the Resume menu up
			PopMenu(() =>
			{
				UnPause();
                OpenPauseMenu();
			});
		}
		else if (Game.Instance.IsPlaying() &&
			menuStack.Count <= 0 &&
			!isInTransition)
		{
			OpenPauseMenu();
		}
	}

	public void OpenPauseMenu()
	{
		Game.Instance.Pause();

		SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.PAUSE, false);   
		PushMenu(MenuScene.MenuType.MENU_PAUSE);
	}

	public void UnPause()
	{
		Game.Instance.Unpause();
	}

	public void Quit()
	{
		Game.Instance.Quit();
	}

	public void ShowIngameTopbar()
	{
		hudManager.ShowIngameTopbar();
	}

	public void SetDashbarActive(bool show)
	{
		hudManager.SetDashbarActive(show);
	}

	public void ShowPurchaseTopbar()
	{
		hudManager.ShowPurchaseTopbar();
	}

	public void HidePurchaseTopbar()
	{
		hudManager.HidePurchaseTopbar();
	}

	public void ZoomInCharacter()
	{
		Game.Instance.SetGameCameraState(CameraState.Menu,1);
	}

	public void ZoomOutCharacter()
	{
		Game.Instance.SetGameCameraState(CameraState.MenuEnd,1);
	}


	public void UpdateDashBar(float percentage)
	{
		hudManager.UpdateDashBar(percentage);
	}

	public void ResetDashBar()
	{
		hudManager.ResetDashBar();
	}

	public void SyncPlayerStack()
	{
		hudManager.SyncPlayerStack();
	}

	public void SetCharacterEmoticon(Player.FaceType emoticon)
	{
		hudManager.SetCharacterEmoticon(emoticon);
	}

	public void AddBooster(UI_BOOSTER_TYPE type, float activeTime, BoosterItem.APPEAR_TYPE appearType = BoosterItem.APPEAR_TYPE.FLY_FROM_LEFT, Vector3 startPosition = default(Vector3))
    {
		hudManager.AddBooster(type, activeTime, appearType, startPosition);
	}

	public void RemoveBooster(UI_BOOSTER_TYPE type)
	{
		hudManager.RemoveBooster(type);
	}

	public void RemoveAllBoosters()
	{
		hudManager.RemoveAllBoosters();
	}

    public void ShowMissionList()
    {
        hudManager.ShowMissionList();
    }

	public void StartRun(string playerName)
	{
		// Saves the last medal count before the in-game HUD is set up and the camera goes to its
		// MenuEnd state.
		GameSave.Instance.SaveLastMedal();
		SetUIIngame(playerName);
		ZoomOutCharacter();
	}

	private void SetUIIngame(string playerName)
	{
		Instance.SetAllowScreenSleep(true);
		ShowIngameTopbar();
		SyncPlayerStack();
		SoundMgr.Instance.PlayEnvironmentSound(1.5f);
    }

	public void SetPauseButtonActive(bool value)
	{
		hudManager.SetPauseButtonActive(value);
	}

	public void ShowMissionCompleteNotification(string des, string icon, SoundDefine.UI appearSFX = SoundDefine.UI.OBJECTIVE_COMPLETE_IN, SoundDefine.UI disappearSFX = SoundDefine.UI.OBJECTIVE_COMPLETE_OUT)
	{
		hudManager.ShowMissionCompleteNotification(des, icon, appearSFX, disappearSFX);
	}

	public void ClearMissionCompleteStack()
	{
		hudManager.ClearMissionCompleteStack();
	}

	public void SetFont(Font newFont)
	{
		// Called without includeInactive, so only active Texts change; menus spawned later keep
		// their prefab font.
		Text[] allText = this.gameObject.GetComponentsInChildren<Text>();
		for(var i = 0 ; i < allText.Length ; ++i)
		{
			allText[i].font = newFont;
		}
	}

	public void RefreshLocalization()
	{
		// Every stacked menu is relocalized, including ones covered or marked not shown.
		foreach(var menu in menuStack)
		{
			menu.menuScene.UpdateLocalization();
		}

		if (hudManager != null)
		{
			hudManager.UpdateLocalization();

			hudManager.RestartMedalCounter();
		}
	}

	public void OnGamePause()
	{
		MenuScene topMenu = GetTopMenu ();
		if (topMenu != null) {
			topMenu.OnGamePaused ();
		}
	}

	public void OnGameResume()
	{
		MenuScene topMenu = GetTopMenu ();
		if (topMenu != null) {
			topMenu.OnGameResumed ();
		}
	}

	public GameObject GetTopbarPurchaseCoin()
	{
		return hudManager.GetTopbarPurchaseCoin();
	}

	public Sprite GetMissionIconByName(string name)
	{
		// Linear search by exact, case-sensitive sprite name. The first match wins, and null is
		// returned if none matches.
		for (int i = 0; i < MissionIconList.Length; i++) 
		{
			if (string.Compare (MissionIconList [i].name, name) == 0) 
			{
				return MissionIconList [i]; 
			}
		}

		return null; 
	}

    public Sprite GetBoosterSprite(UI_BOOSTER_TYPE type)
    {
		// The first entry of the requested type wins; null if the list has none.
		foreach(BoosterImage boosterImg in BoosterImageList)
        {
			if (boosterImg.Type == type)
				return boosterImg.Image;
        }
		return null;
    }

    public void CloseMissionList()
    {
        hudManager.CloseMissionList();
    }

	public void SetFriendTargetPanelActive(bool value)
	{
		hudManager.SetFriendTargetPanelActive (value);
	}

	public void SetupFriendTargetPanelActive(Texture2D texture, int distance)
	{
		hudManager.SetupFriendTargetPanelActive (texture, distance);
	}

	public void SetMyBestScorePanelActive(bool value)
	{
		hudManager.SetMyBestScorePanelActive(value);
	}

	public void UpdateMyBestScorePanel(int distance)
	{
		hudManager.UpdateMyBestScorePanel(distance);
	}

	public void RefreshUI()
	{
		MenuScene topMenu = GetTopMenu ();
		if (topMenu != null) {
			topMenu.RefreshUI ();
		}
	}

	private bool isCheckAdReward;
	/// <summary>
	/// Ad rewards are offered only when ads are enabled, no transition runs, and a menu other than
	/// revive, result, resume or a popup is on top, so reward popups never cover those screens.
	/// </summary>
	void CheckPendingReward()
    {
	    if (GameSettingMgr.Instance.IsDisabledAds())
	        return;
        
		if (GetTopMenuType() == MenuScene.MenuType.NONE ||
			GetTopMenuType() == MenuScene.MenuType.MENU_REVIVE ||
			GetTopMenuType() == MenuScene.MenuType.MENU_RESULT ||
			GetTopMenuType() == MenuScene.MenuType.MENU_RESUME ||
		    GetTopMenuType() == MenuScene.MenuType.POPUP ||
		    IsInTransition())
		    return;
		
        // The first check after the profile config refreshes compares the profile's energy reward
        // total with the saved one. isCheckAdReward limits this to once per UIManager lifetime.
        if (!isCheckAdReward && LoopWrapper.Instance.IsConfigRefreshed())
        {
            isCheckAdReward = true;

            int energy = LoopWrapper.Instance.GetAdRewardFromProfile("energy");
            // On the very first check ever, the total is only stored as a baseline and nothing is
            // granted.
            if (GameSave.Instance.InitAdRewardEnergy != 1)
            {
                GameSave.Instance.AdRewardEnergy = energy;
                GameSave.Instance.InitAdRewardEnergy = 1;
                return;
            }
            else
            {
                // Example: saved 30 and profile 80 give rewardDiff 50, so 50 medals are offered
                // and the saved total becomes 80. A diff of 1000 or more, or a drop, grants
                // nothing.
                int rewardDiff = energy - GameSave.Instance.AdRewardEnergy;
                if (energy > GameSave.Instance.AdRewardEnergy)
                    GameSave.Instance.AdRewardEnergy = energy;

                if (rewardDiff > 0 && rewardDiff < 1000)
                {
                    // Medals are added in PushPopup's endAction, that is once the popup has
                    // opened, not when it is dismissed.
                    var dialog = (DialogPopup)PushPopup(PopupScene.PopupType.POPUP_OK, () =>
                        {
                            GameSave.Instance.MedalAmount += rewardDiff;
                            SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.CLAIM, false);
                            Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_AD_REWARD,0,rewardDiff,string.Empty,0,0);
                        });


                    string content = string.Format(Localization.Instance.GetString("UI_REWARD_MEDALS"), rewardDiff.ToString());
                    dialog.SetContent(PopupScene.PopupType.POPUP_OK, Localization.Instance.GetString("UI_REWARD_POPUP"),
                        content);
                    return;
                }
            }
        }

        // Otherwise, a pending reward from LoopWrapper named "energy" with a positive amount is
        // shown and granted the same way.
        LoopWrapper.RewardInfo rewardInfo = LoopWrapper.Instance.GetPendingReward();

        if (rewardInfo != null && rewardInfo.name.Equals("energy") && rewardInfo.amount > 0)
        {
            var dialog = (DialogPopup)PushPopup(PopupScene.PopupType.POPUP_OK, () =>
                {
                    GameSave.Instance.MedalAmount += rewardInfo.amount;

                    SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.CLAIM, false);
                    Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_AD_REWARD,0,rewardInfo.amount,string.Empty,0,0);
                });

            string content = string.Format(Localization.Instance.GetString("UI_REWARD_MEDALS"), rewardInfo.amount.ToString());
            dialog.SetContent(PopupScene.PopupType.POPUP_OK, Localization.Instance.GetString("UI_REWARD_POPUP"),
                content);

			// Raising the saved total to the profile value keeps a later baseline comparison from
			// counting this amount again.
			if(LoopWrapper.Instance.IsConfigRefreshed())
			{
				int energy = LoopWrapper.Instance.GetAdRewardFromProfile("energy");
				if(energy > GameSave.Instance.AdRewardEnergy)
                {
					GameSave.Instance.AdRewardEnergy = energy;
                }
			}
        }
	}

	public void UpdatePurchaseCounter()
	{
		hudManager.UpdatePurchaseCounter();
	}
}
