/*
 * Holds the player's persistent progress in memory and moves it to and from SaveMgr under string
 * keys. LoadSave loads the store and wipes it when the stored version differs from ACCEPT_VERSION.
 * Init then reads every value into fields, clamping negatives and parsing packed strings, and Save
 * writes them back, pulling state from other managers, before committing with SaveGame. Counters
 * such as medals and boosters are kept in ProtectedInt, whose stored field is offset by a random
 * key. Medal increases are also reported to RunRecord.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the stored field as the value minus a random key and adds the key back on read. For
/// example, with key 100, assigning 5 stores -95 and reading returns 5. Arithmetic runs unchecked,
/// so wraparound still round-trips any int.
/// </summary>
internal class ProtectedInt
{
   private int key;
   private int value;

   public ProtectedInt()
   {
       System.Random random = new System.Random();

       key = random.Next();
       // Storing minus key makes a fresh instance read as 0.
       value = -key;
   }

   public ProtectedInt(int value)
   {
      System.Random random = new System.Random();

      key = random.Next();
      this.value = -key;

      Value = value;
   }

   public int Value
   {
      get
      {
         return value + key;
      }

      set
      {
         this.value = value - key;
      }
   }

   public static implicit operator int(ProtectedInt value)
   {
      return value.Value;
   }

   /// <summary>
   /// Every int assignment to a ProtectedInt field creates a new instance with a new key, rather
   /// than updating the old one.
   /// </summary>
   public static implicit operator ProtectedInt(int value)
   {
      return new ProtectedInt(value);
   }
}

public class GameSave{
	private static GameSave _instance;

	public class AdWatchUnlockCharacter
	{
		public string character;
		public int count;
	}
		
	#region Data
	ProtectedInt medalAmount;
	int lastmedalAmount; // to show the medals that player has after done mini mission

	// booster
	ProtectedInt boosterDoubleMedalAmount;
	ProtectedInt boosterHelicopterAmount;

	List<string> unlockedCharacter;
	List<AdWatchUnlockCharacter> adWatchedUC;
	MiniMissionDone doneMission;
    bool isDoneAllMission;

	int saveVersion;
	/// <summary>
	/// Any save whose SaveVersion differs from this value is wiped by LoadSave.
	/// </summary>
	private readonly int ACCEPT_VERSION = 38;
	private bool shouldWatchIntroStory = false;

	int limitDailyAdUnlockCharacter = 0;
	System.DateTime watchAdUCNextTime;

	int adRewardEnergy = 0; // cache energy for ads reward
	int initAdRewardEnergy = 0; // reset energy for ads reward when we can't get it
	#endregion

	private GameSave()
	{
		unlockedCharacter = new List<string>();

		adWatchedUC = new List<AdWatchUnlockCharacter>();
	}
	public static GameSave Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameSave();
			}
			return _instance;
		}
	}

	public int MedalAmount
	{
		get{ return (int)medalAmount; }
		set
		{
			// Only increases are recorded. Going from 10 to 25 adds 15 to MEDAL, while spending
			// medals records nothing. Init must have run so that medalAmount exists.
			if (value > (int)medalAmount)
			{
				RunRecord.Instance.Add(RecordElement.MEDAL, value - (int)medalAmount);
			}
			medalAmount.Value = value;
		}
	}

	public int BoosterDoubleMedalsAmount
	{
		get{ return boosterDoubleMedalAmount.Value ; }
		set{ boosterDoubleMedalAmount.Value = value; }
	}

	public int BoosterHelicopterAmount
	{
		get{ return boosterHelicopterAmount.Value ; }
		set{ boosterHelicopterAmount.Value = value; }
	}

	public List<string> UnlockedCharacter{ get{ return unlockedCharacter; }}

	public MiniMissionDone DoneMission{ get{ return doneMission; }}

    public bool IsDoneAllMission{
        get{ return isDoneAllMission;}
        set{ isDoneAllMission = value; }
    }

	public int IsCompletedStepTutorial{ 
		set{ 
			PlayerPrefs.SetInt ("IsCompletedStepTutorial", value);  
		}
		get{ 
			return PlayerPrefs.GetInt ("IsCompletedStepTutorial", 0);
		}
	}

	public void Init()
	{
        medalAmount = SaveMgr.Instance.GetInt("MedalAmount");
        if (medalAmount == -1) // == -1 if key does not exist
        	medalAmount = GameSettingMgr.Instance.GetInitialMedal();


        boosterDoubleMedalAmount = SaveMgr.Instance.GetInt ("BoosterDoubleMedals");
		// A negative stored booster count, such as from a missing key, is clamped to 0.
		BoosterDoubleMedalsAmount = BoosterDoubleMedalsAmount < 0 ? 0 : BoosterDoubleMedalsAmount;
		boosterHelicopterAmount = SaveMgr.Instance.GetInt ("BoosterHelicopter");
		BoosterHelicopterAmount = BoosterHelicopterAmount < 0 ? 0 : BoosterHelicopterAmount;

        string characterStr = SaveMgr.Instance.GetString("UnlockedCharacter");
        // The list is cleared so that repeated Init calls do not duplicate names. An empty save
        // defers to ShopMgr to unlock the default character.
        unlockedCharacter.Clear();
        if (string.IsNullOrEmpty(characterStr))
        {
            ShopMgr.Instance.UnlockDefaultCharacter();
        }
        else
        {
            string[] characters = characterStr.Split(',');
            foreach (string c in characters)
                unlockedCharacter.Add(c);
        }

        doneMission = new MiniMissionDone(SaveMgr.Instance.GetString("DoneMission"));
        isDoneAllMission = SaveMgr.Instance.GetInt("IsDoneAllMission") == 1;

		LanguageSetting = SaveMgr.Instance.GetInt("LanguageSetting");

		// With no stored choice, the language is derived from the device language; either way it
		// is then pushed to LoopWrapper.
		if (LanguageSetting == -1)
			LanguageSetting = (int)Localization.GetGameLanguageFromLoopLanguageCode(GartaNix.LoopWrapper.Instance.GetDeviceLanguage());

		GartaNix.LoopWrapper.Instance.SetLanguage(Localization.GetMappedLoopLanguageCode((Language)LanguageSetting));
        IsVibration = SaveMgr.Instance.GetInt("IsVibration") == 1;
		IsRated = SaveMgr.Instance.GetInt ("IsRated") == 1;
		// The flag is stored as -1 for true, matching how Save writes it; the watchedIntro flag
		// below uses the same encoding.
		FirstRatePopup = SaveMgr.Instance.GetInt ("FirstRatePopup") == -1;
		CurrentDay = SaveMgr.Instance.GetInt ("CurrentDay");
		LastStartTime = SaveMgr.Instance.GetFloat ("LastStartTime");
		if( LastStartTime < 0)
			LastStartTime = 0f;

		// track watched intro
		shouldWatchIntroStory = SaveMgr.Instance.GetInt("watchedIntro") == -1;
		//============BEGIN: PARSE adWatchedUC STRING============
		string adWatchedUCStr = SaveMgr.Instance.GetString("adWatchedUC");
		// The format is "name,count" pairs joined by '|', as Save writes them. Pairs with fewer
		// than two fields are skipped, and a count that fails to parse becomes 0.
		if(!string.IsNullOrEmpty(adWatchedUCStr))
		{
			string[] characters = adWatchedUCStr.Split('|');
			for(int i=0; i< characters.Length; i++)
			{
				string[] properties = characters[i].Split(',');
				if(properties.Length > 1)
				{
					string _char = properties[0];

					string _countStr = properties[1];
					int _count = 0;
					int.TryParse(_countStr, out _count);
					AdWatchUnlockCharacter item = new AdWatchUnlockCharacter();
					item.character = _char;
					item.count = _count;

					adWatchedUC.Add(item);
				}
			}
		}
		//============END: PARSE adWatchedUC STRING============

		//============BEGIN: load watchAdUCNextTime============
		string timeLoadStr = SaveMgr.Instance.GetString("watchAdUCNextTime");
		GartaNix.Utility.Log("[GameSave] get watchAdUCNextTime string : " + timeLoadStr);
		if(!string.IsNullOrEmpty(timeLoadStr))
		{
			// Parsing uses the current culture, matching Save's ToString. A string that fails to
			// parse leaves DateTime.MinValue, and an empty one keeps the current value.
			System.DateTime.TryParse(timeLoadStr, out watchAdUCNextTime);
		}
		//============END: load watchAdUCNextTime============

		limitDailyAdUnlockCharacter = SaveMgr.Instance.GetInt("limitDailyAdUnlockCharacter");
		// Negative stored values, including a missing key, are clamped to 0 here and for both
		// ad-energy fields below.
		if(limitDailyAdUnlockCharacter < 0){
			limitDailyAdUnlockCharacter = 0;
		}

		initAdRewardEnergy = SaveMgr.Instance.GetInt("initAdRewardEnergy");
		if(initAdRewardEnergy < 0){
			initAdRewardEnergy = 0;
		}

		adRewardEnergy = SaveMgr.Instance.GetInt("adRewardEnergy");
		if(adRewardEnergy < 0){
			adRewardEnergy = 0;
		}
	}

	public int LanguageSetting { get; set; }
	public bool IsVibration { get; set; }
	public bool IsRated { get; set; }
	public bool FirstRatePopup { get; set; }
	public int CurrentDay { get; set; }
	public float LastStartTime { get; set; }

	public string GetRunRecordSave() {
		return SaveMgr.Instance.GetString("RunRecord");
	}
	public string GetAchievementSave() {
		return SaveMgr.Instance.GetString("Achievement");
	}
	public string GetCurrentMission() {
		return SaveMgr.Instance.GetString("CurrentMission");
	}

	public int GetDailyRewardCount()
	{
		return SaveMgr.Instance.GetInt("DailyRewardCount");
	}

	public string GetDailyRewardTime()
	{
		return SaveMgr.Instance.GetString("DailyRewardTime");
	}

	public string GetFreeRewardTime()
	{
		return SaveMgr.Instance.GetString("FreeRewardTime");
	}
	public int GetFreeRewardTimerIndex()
	{
		return SaveMgr.Instance.GetInt("FreeRewardTimerIndex");
	}

	public void LoadSave()
	{
		SaveMgr.Instance.LoadGame();
		saveVersion = SaveMgr.Instance.GetInt("SaveVersion");
		// On a version mismatch the store is cleared and stamped with ACCEPT_VERSION, and then the
		// method reloads, which is expected to find a matching version and stop.
		if (saveVersion != ACCEPT_VERSION)
		{
			SaveMgr.Instance.ClearSaveFile();
			SaveMgr.Instance.SaveInt("SaveVersion", ACCEPT_VERSION);
			SaveMgr.Instance.SaveGame();
			LoadSave();
			return;
		}
	}

	public void UnlockCharacter (string name)
	{
		// Duplicate names are ignored, so CHARACTER_UNLOCK counts each character once.
		if (unlockedCharacter.Contains(name))
			return;

		unlockedCharacter.Add(name);
		RunRecord.Instance.Add(RecordElement.CHARACTER_UNLOCK, 1);
	}

	/// <summary>
	/// Returns the new watch count; a character's first watch adds an entry with count 1.
	/// </summary>
	public int IncreaseAdWatch (string name)
	{
		for(int i=0; i< adWatchedUC.Count ; i++)
		{
			if(adWatchedUC[i] != null
				&& adWatchedUC[i].character.Equals(name))
			{
				adWatchedUC[i].count++;
				return adWatchedUC[i].count;
			}
		}
		//============WHEN NO Match================
		AdWatchUnlockCharacter item = new AdWatchUnlockCharacter();
		item.character = name;
		item.count = 1;

		adWatchedUC.Add(item);
		//==========================================
		return 1;
	}

	/// <summary>
	/// Returns 0 for a character that has no entry.
	/// </summary>
	public int GetAdsWatched(string name){
		for(int i=0; i< adWatchedUC.Count ; i++)
		{
			if(adWatchedUC[i] != null
				&& adWatchedUC[i].character.Equals(name))
			{
				return adWatchedUC[i].count;
			}
		}
		return 0;
	}

	public bool IsCharacterUnlocked (string name)
	{
		if (unlockedCharacter.Contains(name))
			return true;

		return false;
	}

	public int GetCharacterUnlockedNum ()
	{
		return unlockedCharacter.Count;
	}

	public int GetLastMedal()
	{
		return lastmedalAmount;
	}

	/// <summary>
	/// Snapshots the current medal total so GetLastMedal can show it later.
	/// </summary>
	public void SaveLastMedal()
	{
		lastmedalAmount = (int)medalAmount;
	}

	public void DoneWatchedIntro(){
		shouldWatchIntroStory = false;
	}

	public bool ShouldWatchIntroStory{
		get{ return shouldWatchIntroStory; }
	}

	public int LimitDailyAdUnlockCharacter
	{
		get { return limitDailyAdUnlockCharacter; }
		set { limitDailyAdUnlockCharacter = value; }
	}

	public void SetWatchAdUCNextTime (System.DateTime value)
	{
		watchAdUCNextTime = value;
	}

	public System.DateTime GetWatchAdUCNextTime ()
	{
		return watchAdUCNextTime;
	}

	public int AdRewardEnergy{
		get{ return adRewardEnergy; }
		set{ adRewardEnergy = value; }
	}


	public int InitAdRewardEnergy{
		get{ return initAdRewardEnergy; }
		set{ initAdRewardEnergy = value; }
	}

	/// <summary>
	/// Each value goes back under the same key Init reads it from, and nothing reaches storage
	/// until the final SaveGame. DailyRewardTime and FreeRewardTime are written only while their
	/// manager reports ready, so otherwise the previously stored time remains.
	/// </summary>
	public void Save()
	{
		SaveMgr.Instance.SaveInt("SaveVersion", ACCEPT_VERSION);
		SaveMgr.Instance.SaveInt("MedalAmount", (int)medalAmount);
		SaveMgr.Instance.SaveInt("LanguageSetting", LanguageSetting);
		SaveMgr.Instance.SaveInt("DailyRewardCount", DailyRewardMgr.Instance.CurrentDay);
		if (DailyRewardMgr.Instance.IsReady())
			SaveMgr.Instance.SaveString("DailyRewardTime", DailyRewardMgr.Instance.NextRewardTime.ToString());
		SaveMgr.Instance.SaveInt("BoosterDoubleMedals", BoosterDoubleMedalsAmount);
		SaveMgr.Instance.SaveInt("BoosterHelicopter", BoosterHelicopterAmount);
		SaveMgr.Instance.SaveInt("IsVibration", IsVibration ? 1 : 0);
		SaveMgr.Instance.SaveInt("IsRated", IsRated ? 1 : 0);
		SaveMgr.Instance.SaveInt("FirstRatePopup", FirstRatePopup ? -1 : 0);
		SaveMgr.Instance.SaveInt("CurrentDay", CurrentDay);
		SaveMgr.Instance.SaveFloat("LastStartTime", LastStartTime);

		SaveMgr.Instance.SaveString("UnlockedCharacter", string.Join(",", unlockedCharacter.ToArray()));
        
		SaveMgr.Instance.SaveString("RunRecord", RunRecord.Instance.GetSaveString());
        SaveMgr.Instance.SaveString("CurrentMission", MiniMissionMgr.Instance.GetSaveString());
        SaveMgr.Instance.SaveString("DoneMission", doneMission.GetSaveString());
        SaveMgr.Instance.SaveInt("IsDoneAllMission", isDoneAllMission ? 1 : 0);

        SaveMgr.Instance.SaveString("Achievement", AchievementMgr.Instance.GetSaveString());
		SaveMgr.Instance.SaveInt("FreeRewardTimerIndex", FreeRewardMgr.Instance.CurrentTimerIndex);

		if (FreeRewardMgr.Instance.IsRewardTimeReady())
			SaveMgr.Instance.SaveString("FreeRewardTime", FreeRewardMgr.Instance.NextRewardTime.ToString());
		
		SaveMgr.Instance.SaveInt("watchedIntro", shouldWatchIntroStory ? -1 : 0);

		//============BEGIN: SAVE adWatchedUC============
		StringBuilder sb	= new StringBuilder();
		// Builds the string Init parses. For example, A watched twice and B once gives "A,2|B,1".
		// Names must not contain ',' or '|' if they are to round-trip.
		for(int i=0;i<adWatchedUC.Count;i++)
		{
			sb.Append(adWatchedUC[i].character);
			sb.Append(",");
			sb.Append(adWatchedUC[i].count.ToString());

			if(i < adWatchedUC.Count - 1)
				sb.Append("|");
		}
		SaveMgr.Instance.SaveString("adWatchedUC", sb.ToString());
		//============END: SAVE adWatchedUC============


		if (GameSettingMgr.Instance.IsLimitWatchAdUCDaily()) {
			// Written only when the daily limit applies; otherwise the previously stored time is
			// left as is.
			SaveMgr.Instance.SaveString("watchAdUCNextTime", watchAdUCNextTime.ToString());
		}

		SaveMgr.Instance.SaveInt("limitDailyAdUnlockCharacter", limitDailyAdUnlockCharacter);
		SaveMgr.Instance.SaveInt("initAdRewardEnergy", initAdRewardEnergy);
		SaveMgr.Instance.SaveInt("adRewardEnergy", adRewardEnergy);

		SaveMgr.Instance.SaveGame();
	}
}
