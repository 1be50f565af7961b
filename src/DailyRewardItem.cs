/*
 * Drives one day tile of the daily reward screen. SetReward fills its day label and reward text,
 * and SetStatus picks its animator state and whether its button can be clicked. A claim passes
 * through OnButtonPressed, then OnAnimPressedEnd, then Update. The boolean flags hand work from
 * those calls to the next Update, which hides the loading overlay and either shows the reward
 * popup or asks DailyRewardMgr to refresh its time.
 */
using UnityEngine;
using UnityEngine.UI;
using GartaNix;

[RequireComponent(typeof(Animator))]
public class DailyRewardItem : MonoBehaviour
{
	public Image ItemIcon;
	public Text AdditionalNote;
	public Text AdditionalNoteBegin;
	public Text AdditionalNoteEnd;
	public Text RewardBold;
	public Text Day;

	private Animator animator = null;
	private bool isReceivedReward = false;
	private bool isFailedGetReward = false;

	/// <summary>
	/// Row from the last non-null SetReward; the popup and both text builders read its Type, Amount
	/// and AdditionalInfo.
	/// </summary>
	private DailyRewardRow item;

	void Start()
	{
		if (null == animator)
		{
			animator = GetComponent<Animator>();
		}
	}

	public void SetReward(int day, DailyRewardRow reward)
	{
		// A null row leaves the tile and any earlier row untouched.
		if (null == reward)
		{
			return;
		}
		item = reward;
		if (Day != null)
			Day.text = string.Format(Localization.Instance.GetString("UI_DAY"), day.ToString());

		ProcessItem();
	}

	public void SetIcon(Sprite icon)
	{
		ItemIcon.sprite = icon;
	}

	public enum STATUS
	{
		DISABLE = 0,
		ENABLE = 1,
		CLAIMED = 2,
	}

	public void SetStatus(STATUS status)
	{
		if (null == animator)
		{
			animator = GetComponent<Animator>();
		}
		Button button = GetComponent<Button>();
		// The button starts disabled for every status and only the ENABLE branch turns it back on,
		// so claimed and locked days can't be pressed.
		button.enabled = false;
		if (STATUS.CLAIMED == status)
		{
			animator.SetTrigger("Normal");
		}
		else if (STATUS.DISABLE == status)
		{
			animator.SetTrigger("Disabled");
		}
		else
		{
			if (null != animator)
			{
				animator.SetTrigger("Highlighted");
				button.enabled = true;
			}
		}
	}

	void ProcessItem()
	{
		if (AdditionalNote != null && RewardBold != null)
		{
			string note = GetRewardText();
			AdditionalNote.text = note;
			RewardBold.text = note;
		}
	}

	/// <summary>
	/// Unlike GetRewardText, this builds the full sentence for the popup; any Type other than
	/// Character or Booster is treated as a medal amount.
	/// </summary>
	string GetPopupRewardString()
	{
		string note = string.Empty;
		if (item.Type.Equals("Character"))
		{
			note = Localization.Instance.GetString("UI_REWARD_CHARACTER");
		}
		else if(item.Type.Equals("Booster"))
		{
			note = Localization.Instance.GetString("UI_REWARD_BOOSTER");
		}
		else
		{
			note = string.Format(Localization.Instance.GetString("UI_REWARD_MEDALS"), Localization.Instance.GetLocalizeNumber(item.Amount));
		}
		return note;
	}

	string GetRewardText()
	{
		string note = string.Empty;
		if (item.Type.Equals("Character"))
		{
			note = item.AdditionalInfo;
		}
		else if (item.Type.Equals("Booster"))
		{
			note = Localization.Instance.GetString("UI_BOOSTER");
		}
		else
		{
			note = Localization.Instance.GetLocalizeNumber(item.Amount);
		}
		return note;
	}

	/// <summary>
	/// When offline or when DailyRewardMgr is not ready, only an error popup appears; otherwise the
	/// press animation and loading overlay start, and the claim waits for OnAnimPressedEnd.
	/// </summary>
	public void OnButtonPressed(bool isPlaySound = true)
	{
		if (Singleton<LoopWrapper>.Instance.IsOnline && DailyRewardMgr.Instance.IsReady())
		{
			animator.SetTrigger("Pressed");
			if (isPlaySound) SoundMgr.Instance.PlaySFX_UI(SoundDefine.UI.CLAIM);
			UIManager.Instance.ShowLoading();
		}
		else
		{
			UIManager.Instance.ShowOKPopup(Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_TITLE"), Localization.Instance.GetString("ADS_ERROR_NO_INTERNET_DES"), SoundDefine.UI.ERROR);
		}
	}

	public void OnAnimPressedEnd()
	{
		isReceivedReward = true;
		UIManager.Instance.HideLoading();
	}

	void Update()
	{
		if (isReceivedReward)
		{
			Utility.Log("[Daily Reward] Receive item");
			// Clearing the flag first makes the popup open once per claim.
			isReceivedReward = false;
			UIManager.Instance.HideLoading();
		
			if (item != null)
			{                
				// The PushPopup callback grants the reward, tells DailyRewardMgr, locks this tile
				// and offers the rate popup; the OK action set below only asks for notification
				// permission.
				DialogPopup popup = UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_OK, () => {
					item.GiveReward();                
					DailyRewardMgr.Instance.GotReward();
					GetComponent<Button>().enabled = false;
					animator.SetTrigger("Normal");
					Singleton<RateGameMgr>.Instance.ShowRateGamePopup(true);
				}) as DialogPopup;
                popup.SetContent(PopupScene.PopupType.POPUP_OK, Localization.Instance.GetString("UI_REWARD_POPUP"), GetPopupRewardString(), false);
                popup.SetAction(null, null, () => {
					Singleton<LoopWrapper>.Instance.AskForNotificationPermission();
				}) ;
			}
		}
		if (isFailedGetReward)
		{
			UIManager.Instance.HideLoading();
			isFailedGetReward = false;
			DailyRewardMgr.Instance.SetNeedRefreshTime(true);
		}
	}
}
