/*
 * Tracks one achievement through NUM_STAGE stages, each with a target amount and a reward. Update
 * compares the run record value for Id with the current stage's target and sets isCompleted.
 * ClaimReward pays the reward, advances the stage, refreshes the description and saves the game.
 * isFullCompleted marks that every stage is done.
 */
using UnityEngine;
using System.Text;

public class AchievementRow
{
	public static readonly int NUM_STAGE = 4;
	public static readonly string TITLE_PREFIX = "AT_";
	public static readonly string DESCRIPTION_PREFIX = "AD_";

	public RecordElement Id;
	public string Title;
	public string Description;
	public string IconString;

	private int[] amount;
	private int[] reward;

	private int stage = 0;

	private bool isCompleted = false;
	private bool isFullCompleted = false;

	public AchievementRow(RecordElement id, string iconString, int[] amount, int[] reward)
	{
		IconString = iconString;
		Id = id;
		
		// An array shorter than NUM_STAGE is replaced by a zero-filled one of that length, so
		// later indexing by stage stays in range.
		if (amount.Length < NUM_STAGE)
		{
			Debug.LogError("Achievement is not enough amount." + amount.Length);
			this.amount = new int[NUM_STAGE];
		}
		else
		{
			this.amount = amount;
		}
		
		Title = Localization.Instance.GetString(TITLE_PREFIX + id.ToString());
		Description = string.Format(Localization.Instance.GetString(DESCRIPTION_PREFIX + id.ToString()), Localization.Instance.GetLocalizeNumber(amount[0]));

		if (reward.Length < NUM_STAGE)
		{
			Debug.LogError("Achievement is not enough reward." + reward.Length);
			this.reward = new int[NUM_STAGE];
		}
		else
		{
			this.reward = reward;
		}
	}

	public string RewardString
	{
		get
		{
			// After the last stage there is no reward left to show, so the string is empty.
			if (stage == NUM_STAGE)
			{
				return string.Empty;
			}
			
			return Localization.Instance.GetLocalizeNumber(reward[stage]);
		}
	}

	public bool IsCompleted
	{
		get
		{
			return isCompleted;
		}
	}

	public bool IsFullCompleted
	{
		get
		{
			return isFullCompleted;
		}
	}

	public int Stage
	{
		get
		{
			return stage;
		}
	}

	public void Update()
	{
		// Returns early while a reached stage is still unclaimed, so this path notifies Game only
		// once per stage.
		if (isCompleted || isFullCompleted)
		{
			return;
		}
		
		if (stage == NUM_STAGE)
		{
			isFullCompleted = true;
			return;
		}
		
		int value = RunRecord.Instance.Get(Id);
		
		if (value >= amount[stage])
		{
			isCompleted = true;
			Game.Instance.NotifyAchievementComplete();
		}
		else
		{
			isCompleted = false;
		}
	}

	public string GetProcessString()
	{
		// Clamps the stage to the last index so a finished row shows progress against its final
		// target: with NUM_STAGE 4 and stage 4, amount[3] is used.
		int stageTmp = Mathf.Min(stage, NUM_STAGE - 1);
		
		return Localization.Instance.GetLocalizeNumber(RunRecord.Instance.Get(Id)) + "/" + Localization.Instance.GetLocalizeNumber(amount[stageTmp]);
	}

	public void SetStage(int stage)
	{
		this.stage = stage;

		// Reaching NUM_STAGE sets both flags, so the row is never claimable again.
		if (stage == NUM_STAGE)
		{
			isFullCompleted = true;
			isCompleted = true;
		}
		
		int stageTmp = Mathf.Min(stage, NUM_STAGE - 1);
		Description = string.Format(Localization.Instance.GetString(DESCRIPTION_PREFIX + Id.ToString()), Localization.Instance.GetLocalizeNumber(amount[stageTmp]));

		Update();
	}

	public bool IsWaitingForClaim()
	{
		// Refreshes the flags first, so calling this can fire the completion notification.
		Update();

		return isCompleted && !isFullCompleted;
	}

	/// <summary>
	/// Returns the paid reward, or -1 when every stage is done or the current target is not yet
	/// reached.
	/// </summary>
	public int ClaimReward()
	{
		if (isFullCompleted)
		{
			return -1;
		}

		if (isCompleted)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("TRACKING_INCOME_CRITERIA_AC_");
			sb.Append(Id.ToString());
			
			TrackingMgr.Instance.CurrencyItemIncomes(
					TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_ACHIEVEMENT,
					amount[stage], 
					reward[stage], 
					sb.ToString(),
					TrackingEvents.TRACKING_ITEM_NAME.NONE,
					0);
			
			// The reward is read before the stage advances, because reward[stage] then points at
			// the next stage.
			int getReward = reward[stage];

			stage++;
			
			if (stage == NUM_STAGE)
			{
				isFullCompleted = true;
				int stageTmp = Mathf.Min(stage, NUM_STAGE - 1);
				Description = string.Format(Localization.Instance.GetString(DESCRIPTION_PREFIX + Id.ToString()), Localization.Instance.GetLocalizeNumber(amount[stageTmp]));
			}
			else
			{
				isCompleted = false;
				Description = string.Format(Localization.Instance.GetString(DESCRIPTION_PREFIX + Id.ToString()), Localization.Instance.GetLocalizeNumber(amount[stage]));
			}

			GameSave.Instance.Save();

			return getReward;
		}

		return -1;
	}
}
