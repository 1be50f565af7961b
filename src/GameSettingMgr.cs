using UnityEngine;
using System;
using GartaNix;
using System.Collections.Generic;

/// <summary>
/// The class <c>GameSettingMgr</c> 
/// Overview:
/// This class holds the game setting values and the remote game campaign configuration.
/// </summary>
internal class GameSettingMgr
{
    /// <summary>
    /// Created on first access through Instance. The constructor is private, so this is the only
    /// instance.
    /// </summary>
    static GameSettingMgr instance;                         // Singleton Handler

    private const string SETTING_INIT_MEDAL = "INITIAL_ENERGY";
    int initialMedal;

    private const string SETTING_REVIVE_MEDAL_COST = "REVIVE_ENERGY_COST";
    int reviveMedalCost;
    private const string SETTING_REVIVE_MEDAL_COST_MUL = "REVIVE_ENERGY_COST_MUL";

    private const string SETTING_ROCKET_BOOSTER_COST = "MOTOBOT_BOOSTER_COST";
    int rocketBoosterCost;

    private const string SETTING_DOUBLE_BOOSTER_COST = "DOUBLE_ENERGY_BOOSTER_COST";
    int doubleBoosterCost;

    private const string SETTING_MAX_DASH_VALUE = "MAX_DASH_VALUE";
    int maxDashValue;


    /// <summary>
    /// JsonUtility.FromJson needs Serializable, and it fills fields whose names match the JSON keys
    /// exactly, so renaming a field stops it from loading.
    /// </summary>
    [Serializable]
    public class GameCampaignSetting
    {
        public DailyRewardInfo[] DailyReward;
        public FreeGiftsInfo FreeRewards;
        public int ads_per_run = 1;
        public bool disable_ads;
        public bool disable_rate_game;
        public bool enable_IGP;
        public bool limit_watch_ad_UC_daily;
    }

    /// <summary>
    /// This stays null until the first accepted config arrives. Every getter below returns a
    /// fallback while it is null.
    /// </summary>
    GameCampaignSetting gameCampaignSetting;
    /// <summary>
    /// Counts revive ads in the current run. IsDisabledAdOnReviveRun compares it with ads_per_run.
    /// </summary>
    int countAdsPerRevive;

    /// <summary>
    /// Constructor for class <c>GameSettingMgr</c>
    /// </summary>
    private GameSettingMgr()
    {
        
    }

    /// <summary>
    /// Property for singleton.
    /// </summary>
    /// <returns>
    /// The <c>Instance</c>.
    /// </returns>
    public static GameSettingMgr Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameSettingMgr();
            }
            return instance;
        }
    }

    /// <summary>
    /// Destructor for class <c>GameSettingMgr</c>
    /// </summary>
    ~GameSettingMgr()
    {
        
    }

    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init()
    {
        // Config arrives through this callback, so the getters can run before any config exists
        // and then return their fallbacks.
        LoopWrapper.Instance.SetConfigCallbackAction(UpdateGameGamepaign);
    }

    /// <summary>
    /// Updates the game gamepaign.
    /// </summary>
    /// <param name="config">Config.</param>
    void UpdateGameGamepaign(string config)
    {
        // An empty config, or any campaign status other than NORMAL, is ignored and the previous
        // setting stays in place.
        if (!string.IsNullOrEmpty(config) && LoopWrapper.Instance.GetGameCampaignStatus() == GartaNix.GameCampaignStatusType.NORMAL)
        {
            // Read before the replacement so that a flip of the IGP flag can be detected below.
            bool oldIGP = IsEnableIGP();

            gameCampaignSetting = JsonUtility.FromJson<GameCampaignSetting>(config);

            Utility.Log("[Meldatro]=================================");
            Utility.Log("Is Disabled Ads : " + gameCampaignSetting.disable_ads);
            Utility.Log("Is Disabled Rate Game : " + gameCampaignSetting.disable_rate_game);
            Utility.Log("Is Limit 1 Ad per day to unlock Yaya : " + gameCampaignSetting.limit_watch_ad_UC_daily);
            Utility.Log("[Meldatro]=================================");

            DailyRewardMgr.Instance.UpdateDailyReward(gameCampaignSetting.DailyReward);

            // Runs after gameCampaignSetting is assigned, so anything it reads through this
            // manager sees the new config.
            FreeRewardMgr.Instance.UpdateRewardPacks();

            // The UI is only refreshed when the IGP flag actually changed and no popup or menu is
            // showing.
            if (oldIGP != IsEnableIGP() && UIManager.Instance.GetTopMenuType() == MenuScene.MenuType.NONE)
            {
                UIManager.Instance.RefreshUI();
            }

            //need init or config
            if (GameSave.Instance.LimitDailyAdUnlockCharacter == 0)
            {
                // Zero means not yet set. The value is written once, so later configs never change
                // it. A character already unlocked by name gives 3, the campaign limit flag gives
                // 2, and otherwise it is 1.
                if (GameSave.Instance.IsCharacterUnlocked("Yaya"))
                {
                    GameSave.Instance.LimitDailyAdUnlockCharacter = 3;
                }
                else if (gameCampaignSetting.limit_watch_ad_UC_daily)
                {
                    GameSave.Instance.LimitDailyAdUnlockCharacter = 2;
                }
                else
                {
                    GameSave.Instance.LimitDailyAdUnlockCharacter = 1;
                }
            }
        }
    }

    /// <summary>
    /// Load setting values.
    /// </summary>
    public void Load()
    {
        Dictionary<string, string> values = new Dictionary<string, string>();
        BadassDatabase.Instance.QueryGameSettings(values);

        // A missing or unparseable key falls back to the value given here, e.g. 3000 initial
        // medals.
        initialMedal = GetParseIntValue(values, SETTING_INIT_MEDAL, 3000);
        reviveMedalCost = GetParseIntValue(values, SETTING_REVIVE_MEDAL_COST, 1000);
        rocketBoosterCost = GetParseIntValue(values, SETTING_ROCKET_BOOSTER_COST, 100);
        doubleBoosterCost = GetParseIntValue(values, SETTING_DOUBLE_BOOSTER_COST, 100);
        maxDashValue = GetParseIntValue(values, SETTING_MAX_DASH_VALUE, 100);
    }

    /// <summary>
    /// Returns defaultVal when the key is missing or the text is not an integer, e.g. "12.5" or
    /// "abc". TryParse sets val to 0 on failure, which is why defaultVal is assigned again.
    /// </summary>
    int GetParseIntValue(Dictionary<string, string> values, string key, int defaultVal)
    {
        string strValue;

        if (!values.TryGetValue(key, out strValue))
            return defaultVal;

        int val = defaultVal;
        if (!int.TryParse(strValue, out val))
            val = defaultVal;

        return val;
    }

    /// <summary>
    /// float.TryParse uses the current culture's decimal separator.
    /// </summary>
    float GetParseFloatValue(Dictionary<string, string> values, string key, float defaultVal)
    {
        string strValue;

        if (!values.TryGetValue(key, out strValue))
            return defaultVal;

        float val = defaultVal;
        if (!float.TryParse(strValue, out val))
            val = defaultVal;

        return val;
    }

    string GetParseStringValue(Dictionary<string, string> values, string key, string defaultVal)
    {
        string strValue;

        if (!values.TryGetValue(key, out strValue))
            return defaultVal;

        return strValue;
    }

    public int[] GetEnergyPack()
    {
        if (gameCampaignSetting == null)
            return null;

        // Returns null only before the first config. After that, FreeRewards is read directly.
        return gameCampaignSetting.FreeRewards.EnergyPacks;
    }

    public float GetEnergyPercentage()
    {
        if (gameCampaignSetting == null)
            return 1;

        // The config holds a percentage, so 50 becomes 0.5. The result is 1 before any config.
        return gameCampaignSetting.FreeRewards.EnergyPercentage / 100f;
    }

    public BoosterPackInfo[] GetBoosterPack()
    {
        if (gameCampaignSetting == null)
            return null;

        return gameCampaignSetting.FreeRewards.BoosterPacks;
    }

    public int[] GetFreeRewardTimer()
    {
        if (gameCampaignSetting == null)
            return null;

        return gameCampaignSetting.FreeRewards.Timers;
    }

    /// <summary>
    /// Determines whether this instance is disabled ads.
    /// </summary>
    /// <returns><c>true</c> if this instance is disabled ads; otherwise, <c>false</c>.</returns>
    public bool IsDisabledAds()
    {
        if (gameCampaignSetting == null)
            return false;

        return gameCampaignSetting.disable_ads;
    }

    /// <summary>
    /// Determines whether this instance is enable IGP.
    /// </summary>
    /// <returns><c>true</c> if this instance is enable IGP; otherwise, <c>false</c>.</returns>
    public bool IsEnableIGP()
    {
        if (gameCampaignSetting == null)
            return false;

        return gameCampaignSetting.enable_IGP;
    }

    /// <summary>
    /// Determines whether this instance is disabled rate game.
    /// </summary>
    /// <returns><c>true</c> if this instance is disabled rate game; otherwise, <c>false</c>.</returns>
    public bool IsDisabledRateGame()
    {
        if (gameCampaignSetting == null)
            return false;

        return gameCampaignSetting.disable_rate_game;
    }

    /// <summary>
    /// Determines whether this instance is limit watch ad UC daily.
    /// </summary>
    /// <returns><c>true</c> if this instance is limit watch ad UC daily; otherwise, <c>false</c>.</returns>
    public bool IsLimitWatchAdUCDaily()
    {
        if (gameCampaignSetting == null)
            return false;

        return gameCampaignSetting.limit_watch_ad_UC_daily;
    }


    /// <summary>
    /// Increases the ads per revive.
    /// </summary>
    public void IncreaseAdsPerRevive()
    {
        countAdsPerRevive++;
    }

    /// <summary>
    /// Returns disable ad when revive run.
    /// </summary>
    /// <returns><c>true</c>, if disabled ad on revive run was ised, <c>false</c> otherwise.</returns>
    public bool IsDisabledAdOnReviveRun()
    {
        bool isDisabled = false;
        if (gameCampaignSetting != null)
        {
            // With ads_per_run = 1, revive ads are disabled after the first one. Before any
            // config, they are never disabled.
            isDisabled = (countAdsPerRevive >= gameCampaignSetting.ads_per_run);
        }

        return isDisabled;
    }

    public void ResetReviveCount()
    {
        countAdsPerRevive = 0;
    }

    /// <summary>
    /// Gets initial medals.
    /// </summary>
    /// <returns>initial medal value.</returns>
    public int GetInitialMedal()
    {
        return initialMedal;
    }

    /// <summary>
    /// Gets the revive price.
    /// </summary>
    /// <returns>The revive medal cost.</returns>
    public int GetReviveCost(int sequenceNum = 1)
    {
        // The key is the base name plus "_" plus (sequenceNum + 1), so the default sequenceNum 1
        // looks up "REVIVE_ENERGY_COST_2". A price of 0 or less counts as unset and falls back to
        // the local value.
        int itemPrice = LoopWrapper.Instance.GetItemPriceByName(SETTING_REVIVE_MEDAL_COST + "_" + (sequenceNum + 1));
        if (itemPrice <= 0)
        {
            itemPrice = reviveMedalCost;
        }

        return itemPrice;
    }

    /// <summary>
    /// Gets the motobot booster cost.
    /// </summary>
    /// <returns>The motobot booster cost.</returns>
    public int GetRocketBoosterCost()
    {
        // A remote price of 0 or less falls back to the value loaded from the database.
        int itemPrice = LoopWrapper.Instance.GetItemPriceByName(SETTING_ROCKET_BOOSTER_COST);
        if (itemPrice <= 0)
        {
            itemPrice = rocketBoosterCost;
        }

        return itemPrice;
    }

    /// <summary>
    /// Gets the double booster cost.
    /// </summary>
    /// <returns>The double booster cost.</returns>
    public int GetDoubleBoosterCost()
    {
        int itemPrice = LoopWrapper.Instance.GetItemPriceByName(SETTING_DOUBLE_BOOSTER_COST);
        if (itemPrice <= 0)
        {
            itemPrice = doubleBoosterCost;
        }

        return itemPrice;
    }

    /// <summary>
    /// Maximum dash value
    /// </summary>
    public int MaxDashValue {
        get
        {
            // Reuses the item price lookup for a non-price value. Values of 0 or less fall back to
            // the database value.
            int itemValue = LoopWrapper.Instance.GetItemPriceByName(SETTING_MAX_DASH_VALUE);
            if (itemValue <= 0)
            {
                itemValue = maxDashValue;
            }

            return itemValue;
        }
    }
}
