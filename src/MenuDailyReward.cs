/*
 * Runs the daily reward menu: it builds up to five reward tiles, fills them from DailyRewardMgr
 * and counts down to the next reward. RefreshUI calls InitCountDownTimer before InitDailyReward
 * because the tile statuses read the stopCountDown flag that the timer sets. The countdown runs in
 * Update. When it reaches zero it shows the claim button and enables the current day's tile.
 * OnGotReward, registered with the manager, makes the next refresh reload every tile.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using GartaNix;

public class MenuDailyReward : MenuScene
{
	public Sprite[] rewardIcons;
	public Transform dailyRewardsGrid;
	public DailyRewardItem specialItem;
	public Text countDownText;
	public GameObject NextRewardPanel;
	public Text dailyRewardTitle;

	private const int ICON_MEDAL = 0;
	private const int ICON_HELLICOPSTER = 1;
	private const int ICON_DOUBLE_MEDAL = 2;
	private const int ICON_FANG = 3;
	private const int ICON_BIG_MEDALS = 4;

	/// <summary>
	/// Tiles by day: four clones at indices 0 to 3, with specialItem last at index 4 as the final
	/// day.
	/// </summary>
	private List<DailyRewardItem> DailyRewardItems;

	public Text dailyRewardLastDay;
	public Text finalRewardEnergy;

	private System.DateTime today;

	public override MenuScene.MenuType GetMenuType()
	{
		return MenuType.MENU_DAILY_REWARD;
	}

	private int currentDay = -1;
	private bool isFirstTimeOpen = true;

	void InitDailyReward()
	{
		// The first pass reads the day and every row, then fills texts and icons; later passes
		// reuse currentDay and only reset statuses.
		if (isFirstTimeOpen)
		{
			int day = DailyRewardMgr.Instance.GetCurrentDay();
			isFirstTimeOpen = false;
			currentDay = day;

			for (int i = 0; i < DailyRewardMgr.MAX_DAILY_REWARD; ++i)
			{
				DailyRewardRow item = DailyRewardMgr.Instance.GetItemAt(i);
				if (item != null)
				{
					DailyRewardItems[i].SetReward(i + 1, item);
                
					if (item.Type.Equals("Energy"))
					{
						// Index 4 is the final-day tile, so an Energy reward there gets the big
						// icon and the special final-reward texts.
						if (i == 4)
						{
							DailyRewardItems[i].SetIcon(rewardIcons[ICON_BIG_MEDALS]);
							string rewardString = Localization.Instance.GetLocalizeNumber(item.Amount);
							finalRewardCharacter.text = rewardString;
							finalRewardCharacter.enabled = true;
							specialItem.AdditionalNoteBegin.enabled = false;
							specialItem.AdditionalNote.enabled = false;
							specialItem.AdditionalNoteEnd.enabled = false;
							finalRewardEnergy.text = string.Format(Localization.Instance.GetString("UI_REWARD_MEDALS_DAY7"), Localization.Instance.GetLocalizeNumber(item.Amount)) ;
							finalRewardEnergy.gameObject.SetActive(true);
                        
						}
						else
						{
							DailyRewardItems[i].SetIcon(rewardIcons[ICON_MEDAL]);
						}
					}
					else if (item.Type.Equals("Character"))
					{
						Sprite characterSprite = rewardIcons[ICON_FANG];
						DailyRewardItems[i].SetIcon(characterSprite);
						DailyRewardItems[i].AdditionalNote.text = Localization.Instance.GetString("UI_GET_CHARACTER");
						// The name key is AdditionalInfo in upper case; a value of abc gives
						// MC_NAME_ABC.
						finalRewardCharacter.text = Localization.Instance.GetString("MC_NAME_" + item.AdditionalInfo.ToUpper());
					}
					else if (item.Type.Equals("Booster"))
					{
						if (item.AdditionalInfo.Equals("MOTOBOT_BOOSTER"))
						{
							DailyRewardItems[i].SetIcon(rewardIcons[ICON_HELLICOPSTER]);
						}
						else if (item.AdditionalInfo.Equals("DOUBLE_ENERGY_BOOSTER"))
						{
							DailyRewardItems[i].SetIcon(rewardIcons[ICON_DOUBLE_MEDAL]);
						}
					}
				}
				// Only the current day can be claimed, and only when online, when the manager is
				// ready and when the countdown has stopped; earlier days show as claimed and later
				// ones as locked. With currentDay 2 and the timer stopped, tiles 0 and 1 are
				// claimed, 2 is enabled, and 3 and 4 are disabled.
				if (Singleton<LoopWrapper>.Instance.IsOnline && DailyRewardMgr.Instance.IsReady() && currentDay == i && stopCountDown)
				{
					DailyRewardItems[i].SetStatus(DailyRewardItem.STATUS.ENABLE);
				}
				else if (i < currentDay)
				{
					DailyRewardItems[i].SetStatus(DailyRewardItem.STATUS.CLAIMED);
				}
				else
				{
					DailyRewardItems[i].SetStatus(DailyRewardItem.STATUS.DISABLE);
				}
			}
		}
		else
		{
			for (int i = 0; i < 5; ++i)
			{
				if (Singleton<LoopWrapper>.Instance.IsOnline && DailyRewardMgr.Instance.IsReady() && currentDay == i && stopCountDown)
				{
					DailyRewardItems[i].SetStatus(DailyRewardItem.STATUS.ENABLE);
				}
				else if (i < currentDay)
				{
					DailyRewardItems[i].SetStatus(DailyRewardItem.STATUS.CLAIMED);
				}
				else
				{
					DailyRewardItems[i].SetStatus(DailyRewardItem.STATUS.DISABLE);
				}
			}
		}
	}

	public void InitCountDownTimer()
	{
		System.TimeSpan span = DailyRewardMgr.Instance.GetRemainTimeSpan();
		currentHour = span.Hours;
		currentMinute = span.Minutes;
		currentSecond = span.Seconds;
		// The timer counts as finished when no time remains or when offline, which also hides the
		// countdown panel.
		stopCountDown = (currentHour + currentMinute + currentSecond) <= 0 || !Singleton<LoopWrapper>.Instance.IsOnline;
		NextRewardPanel.SetActive(!stopCountDown);
		dailyRewardTitle.gameObject.SetActive(stopCountDown);
		buttconClaim.gameObject.SetActive(stopCountDown && Singleton<LoopWrapper>.Instance.IsOnline && DailyRewardMgr.Instance.IsReady());
		UpdateCountDownText();
	}

	private float tickerSecond = 0;
	int currentHour = 0;
	int currentMinute = 0;
	int currentSecond = 0;
	bool stopCountDown = false;
	private System.DateTime savedTime;
    
	void UpdateCountDown()
	{
		if (!Singleton<LoopWrapper>.Instance.IsOnline)
		{
			return;
		}
		if (DailyRewardMgr.Instance.NeedRefreshTime())
		{
			DailyRewardMgr.Instance.SetNeedRefreshTime(false);
			RefreshUI();
		}
		if (stopCountDown)
		{
			return;
		}
		tickerSecond += Time.deltaTime;
        
		// Each full second of frame time removes one second and borrows across the fields, so
		// 1:00:00 becomes 0:59:59.
		if (tickerSecond > 1)
		{
			tickerSecond--;
			if (--currentSecond < 0)
			{
				currentSecond = 59;
				if (--currentMinute < 0)
				{
					currentMinute = 59;
					// Past 0:00:00 the fields are clamped to zero instead of going negative.
					if (--currentHour < 0)
					{
						currentHour = 0;
						currentMinute = 0;
						currentSecond = 0;
					}
				}
			}
		}

		// At zero the panel swaps to the claim state and the tile at the manager's current day is
		// enabled directly.
		if (currentHour <= 0 && currentMinute <= 0 && currentSecond <= 0)
		{
			stopCountDown = true;
			NextRewardPanel.SetActive(false);
			buttconClaim.gameObject.SetActive(true);
			dailyRewardTitle.gameObject.SetActive(true);
			DailyRewardItems[DailyRewardMgr.Instance.GetCurrentDay()].SetStatus(DailyRewardItem.STATUS.ENABLE);

		}   
		UpdateCountDownText();
	}

	void UpdateCountDownText()
	{
		if (!NextRewardPanel.gameObject.activeSelf) return;
		countDownText.text = string.Format("{0:00}:{1:00}:{2:00}", currentHour, currentMinute, currentSecond);
	}

	/// <summary>
	/// Static, so the prefab loaded from Resources is shared by every instance of this menu and
	/// loaded only once.
	/// </summary>
	static Object DailyRewardItemTemplate;
	public Button buttconClaim;

	private void InstantiateRewardItems()
	{
		// Tiles are built once per created menu; OnDestroyMenu clears the list so the next
		// creation builds them again.
		if (null != DailyRewardItems)
		{
			return;
		}
		DailyRewardItems = new List<DailyRewardItem>();
		DailyRewardItems.Add(specialItem);
		for (int i = 0; i < 4; ++i)
		{
			GameObject dailyItemGameObject = Instantiate(DailyRewardItemTemplate, dailyRewardsGrid) as GameObject;
			DailyRewardItem dailyItem = dailyItemGameObject.GetComponent<DailyRewardItem>();
			if (dailyItem != null)
			{
				// Inserting at the front keeps specialItem at the end.
				DailyRewardItems.Insert(0, dailyItem);
			}
		}
	}


	public Transform rewardContainer;
	public Text finalRewardCharacter;

	public override void Awake()
	{
		base.Awake();

	}

	public override void OnGameResumed()
	{
		base.OnGameResumed();
		NextRewardPanel.SetActive(false);
		// After a resume the countdown is stopped and hidden until the next RefreshUI restarts it.
		stopCountDown = true;
	}

	public override void RefreshUI()
	{
		InitCountDownTimer();
		InitDailyReward();
	}

	public override void OnStartCloseMenu()
	{
		base.OnStartCloseMenu();
		DailyRewardMgr.Instance.UnregisterGotRewardCallback(OnGotReward);
	}

	public override void OnStartOpenMenu()
	{
		base.OnStartOpenMenu();
		UIManager.Instance.ShowPurchaseTopbar();
		RefreshUI();
	}

	public override void OnCreateMenu()
	{
		base.OnCreateMenu();

		if (DailyRewardItemTemplate == null) DailyRewardItemTemplate = Resources.Load("UI/DailyRewardItem");

		DailyRewardMgr.Instance.RegisterGotRewardCallback(OnGotReward);
		InstantiateRewardItems();
		// The last-day label is fixed at day 5, matching the fifth tile.
		dailyRewardLastDay.text = string.Format(Localization.Instance.GetString("UI_DAY"), 5);
	}

	public override void OnDestroyMenu()
	{
		base.OnDestroyMenu();
		DailyRewardItems = null;
	}

	void OnGotReward()
	{
		// Forces the next InitDailyReward to reread the day and the rows.
		isFirstTimeOpen = true;
	}

	void Update()
	{
		UpdateCountDown();
	}

	public void OnClaimButtonPressed()
	{
		// Presses the current day's tile without its sound; the tile handles the online check and
		// the claim flow.
		DailyRewardItems[DailyRewardMgr.Instance.GetCurrentDay()].OnButtonPressed(false);
	}
}
