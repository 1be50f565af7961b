/*
 * Lazily created singleton holding the shop's character list, which Load fills from
 * BadassDatabase. Lookups scan the list for an ordinal name match. Each unlock path writes to
 * GameSave, saves and reports to TrackingMgr; the medal path first checks and deducts the price. A
 * character's price comes from LoopWrapper when it reports a positive value, and from the stored
 * price otherwise.
 */
using GartaNix;
using System.Collections.Generic;
using UnityEngine;

public class ShopMgr
{
    private static ShopMgr instance;

    /// <summary>
    /// Empty until Load runs; until then every lookup returns null and the unlock methods return
    /// false.
    /// </summary>
    private List<ShopCharacterInfo> shopCharacterDatabase = new List<ShopCharacterInfo>();

    private ShopMgr()
    {
    }

    public static ShopMgr Instance
    {
        get
        {
            if (null == instance)
            {
                instance = new ShopMgr();
            }

            return instance;
        }
    }

    ~ShopMgr()
    {
    }

    public void Load()
    {
        BadassDatabase.Instance.QueryCharacterInfo(shopCharacterDatabase);
    }

    #region Character

    public void GetAllCharacter(List<string> output)
    {
        output.Clear();

        int count = shopCharacterDatabase.Count;
        for (int i = 0; i < count; ++i)
        {
            output.Add(shopCharacterDatabase[i].Name);
        }
    }

    public void UnlockDefaultCharacter()
    {
        int count = shopCharacterDatabase.Count;
        for(int i = 0; i < count; ++i)
        {
            ShopCharacterInfo character = shopCharacterDatabase[i];

            if(character.UnlockByDefault)
            {
                GameSave.Instance.UnlockCharacter(character.Name);
            }
        }
    }

    /// <summary>
    /// Case-sensitive ordinal match; returns the first match, or null when none exists.
    /// </summary>
    public ShopCharacterInfo GetShopCharacterByName(string name)
    {
        int count = shopCharacterDatabase.Count;
        for (int i = 0; i < count; ++i)
        {
            ShopCharacterInfo character = shopCharacterDatabase[i];
            if (character.Name.Equals(name, System.StringComparison.Ordinal))
            {
                return character;
            }
        }
        return null;
    }
    public bool UnlockCharacterByMedal(string name)
    {
        ShopCharacterInfo character = GetShopCharacterByName(name);
        if (null == character)
        {
            Debug.LogError("Shop Character Not Found " + name);
            return false;
        }

        // The price is read only once, because UnlockPrice queries LoopWrapper on every read. With
        // 120 medals and a price of 100, the balance becomes 20; with 80 medals, nothing changes
        // and the method returns false.
        int balance = GameSave.Instance.MedalAmount;
        int price = character.UnlockPrice;
        if (balance < price)
        {
            Debug.LogError("Not Enough Money To Unlock " + name + " Required: " + character.UnlockPrice + " Balance: " + balance);
            return false;
        }

        GameSave.Instance.MedalAmount -= price;
        GameSave.Instance.UnlockCharacter(name);
        GameSave.Instance.Save();
        Singleton<TrackingMgr>.Instance.CurrencySpent(Singleton<TrackingMgr>.Instance.GetCharacter(name), price, TrackingEvents.TRACKING_SPEND_ACTION.TRACKING_SPEND_ACTION_UNLOCK, TrackingEvents.TRACKING_SCREEN.TRACKING_SCREEN_MAIN_MENU, 0);
        return true;
    }
    /// <summary>
    /// An empty name selects the first character whose UnlockType is "Share". If none exists, or
    /// the character is already unlocked, nothing is saved or tracked.
    /// </summary>
    public void UnlockCharacterByLogin(string characterName = "")
    {
        if (characterName.Equals(string.Empty))
        {
            int count = shopCharacterDatabase.Count;
            for (int i = 0; i < count; ++i)
            {
                ShopCharacterInfo character = shopCharacterDatabase[i];
                if (character.UnlockType.Equals("Share"))
                {
                    characterName = character.Name;
                    break;
                }
            }
        }

        if (!GameSave.Instance.IsCharacterUnlocked(characterName) && !characterName.Equals(string.Empty))
        {
            GameSave.Instance.UnlockCharacter(characterName);
            GameSave.Instance.Save();
            Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_CONNECT_TO_SOCIAL_NETWORK, 0, 0, string.Empty,Singleton<TrackingMgr>.Instance.GetCharacter(characterName),1);
        }
    }
    /// <summary>
    /// Unlocks by name alone, without checking price or UnlockType.
    /// </summary>
    public bool UnlockCharacterBySharedSocial(string name)
    {
        ShopCharacterInfo character = GetShopCharacterByName(name);
        if (null == character)
        {
            Debug.LogError("Shop Character Not Found " + name);
            return false;
        }

        GameSave.Instance.UnlockCharacter(name);
        GameSave.Instance.Save();
        Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_SHARE_TO_SOCIAL_NETWORK, 0, 0, string.Empty, Singleton<TrackingMgr>.Instance.GetCharacter(name), 1);
        return true;
    }

    /// <summary>
    /// Only increments the saved watch count; it is not compared with AdsToWatch here and nothing
    /// is unlocked.
    /// </summary>
    public bool IncreaseAdWatchForCharacter(string name)
    {
        ShopCharacterInfo character = GetShopCharacterByName(name);
        if (null == character)
        {
            Debug.LogError("Shop Character Not Found " + name);
            return false;
        }

        GameSave.Instance.IncreaseAdWatch(name);
        GameSave.Instance.Save();
        return true;
    }

    /// <summary>
    /// Unlocks without comparing the watch count, then tracks and saves.
    /// </summary>
    public bool UnlockCharacterByWatchAd(string name)
    {
        ShopCharacterInfo character = GetShopCharacterByName(name);
        if (null == character)
        {
            Debug.LogError("Shop Character Not Found " + name);
            return false;
        }

        GameSave.Instance.UnlockCharacter(name);
        Singleton<TrackingMgr>.Instance.CurrencyItemIncomes(TrackingEvents.TRACKING_INCOME_SOURCE.TRACKING_INCOME_SOURCE_SHARE_TO_SOCIAL_NETWORK, 0, 0, string.Empty, Singleton<TrackingMgr>.Instance.GetCharacter(name), 1);
        GameSave.Instance.Save();
        return true;
    }
    #endregion

    #region Sub-Class
    /// <summary>
    /// Shop entry for one character; any nonzero unlockDefault makes UnlockByDefault true.
    /// </summary>
    public class ShopCharacterInfo
    {
        public readonly string Name;
        private int unlockPrice;
        public readonly bool UnlockByDefault;
        public readonly string UnlockType;
        public readonly int AdsToWatch;

        public ShopCharacterInfo(string name, int unlockPrice, int unlockDefault, string unlockType, int adsToWatch)
        {
            Name = name;
            UnlockPrice = unlockPrice;
            UnlockByDefault = (unlockDefault != 0);
            UnlockType = unlockType;
            AdsToWatch = adsToWatch;
        }

        /// <summary>
        /// A LoopWrapper price of 0 or less falls back to the stored value; for example, 0 there
        /// and 500 stored gives 500.
        /// </summary>
        public int UnlockPrice
        {
            get
            {
                int productPrice = Singleton<LoopWrapper>.Instance.GetItemPriceByName(Name);
                return productPrice > 0 ? productPrice : unlockPrice;
            }
            set
            {
                unlockPrice = value;
            }
        }
    }
#endregion
}
