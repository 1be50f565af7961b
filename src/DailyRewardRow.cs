/*
 * One daily reward entry: a type string, extra info and an amount, copied from a DailyRewardInfo
 * or given directly. GiveReward applies it to GameSave by type. "Energy" adds medals, "Booster"
 * adds to the booster named by AdditionalInfo, and "Character" unlocks the character named by it.
 * Boosters and characters also play a sound, every granted reward is reported to TrackingMgr, and
 * unknown types are only logged.
 */
using UnityEngine;

public class DailyRewardRow
{
    string type;
    string additionalInfo;
    int amount;

    #region constructors
    public DailyRewardRow(DailyRewardInfo dailyRewardInfo)
    {
        this.type = dailyRewardInfo.type;
        this.additionalInfo = dailyRewardInfo.additionalInfo;
        this.amount = dailyRewardInfo.amount;
    }

    public DailyRewardRow(string type, string additionalInfo, int amount)
    {
        this.type = type;
        this.additionalInfo = additionalInfo;
        this.amount = amount;
    }
    #endregion

    #region accessors
    public string AdditionalInfo
    {
        get { return this.additionalInfo; }
    }

    public int Amount
    {
        get { return this.amount; }
    }

    public string Type
    {
        get { return this.type; }
    }
    #endregion

    /// <summary>
    /// Matching uses the exact type string, so "energy" falls through to default.
    /// </summary>
    public void GiveReward()
    {
        switch (this.type)
        {
                case "Energy":
                    RewardMedal();
                    break;
                case "Booster":
                    RewardBooster();
                    break;
                case "Character":
                    RewardCharacter();
                    break;
            default:
                Debug.Log("Daily reward type is not found : " + this.type);
                break;
        }
    }

    void RewardMedal()
    {
        GameSave.Instance.MedalAmount += this.amount;

        // Tracking is given CurrentDay + 1 as the day value, so CurrentDay 0 is reported as 1.
        Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_DAILY_REWARD, DailyRewardMgr.Instance.CurrentDay + 1, this.amount, "");
    }

    void RewardBooster()
    {
        // Equals matches exact text. An unmatched booster name grants nothing, and a null
        // AdditionalInfo throws NullReferenceException.
        if (this.AdditionalInfo.Equals("MOTOBOT_BOOSTER"))
        {
            GameSave.Instance.BoosterHelicopterAmount += this.amount;
            SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.COLLECTED_AIRSTRIKE);
			// Boosters report 0 currency and pass the amount as an item count instead.
			Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_DAILY_REWARD, DailyRewardMgr.Instance.CurrentDay + 1, 0, "", TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_MOTOBOT_PUSH, this.amount);
        }
        else if (this.AdditionalInfo.Equals("DOUBLE_ENERGY_BOOSTER"))
        {
            GameSave.Instance.BoosterDoubleMedalsAmount += this.amount;
            SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.COLLECTED_MEGACASH);
			Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_DAILY_REWARD, DailyRewardMgr.Instance.CurrentDay + 1, 0, "", TrackingEvents.TRACKING_ITEM_NAME.TRACKING_ITEM_NAME_BELLBOT_DOUBLE_ENERGY, this.amount);
        }
    }
    
    void RewardCharacter()
    {
        SoundMgr.Instance.PlaySFX_Character(SoundDefine.CHARACTER.LAUGH, AdditionalInfo);
        GameSave.Instance.UnlockCharacter(this.AdditionalInfo);

		// Ignores amount and reports one unit of the character's tracking item.
		Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_DAILY_REWARD, DailyRewardMgr.Instance.CurrentDay + 1, 0, "", Singleton<TrackingMgr>.Instance.GetCharacter(this.AdditionalInfo), 1);
    }
}
