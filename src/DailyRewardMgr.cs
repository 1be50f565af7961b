/*
 * Runs a five-day daily reward cycle as a lazily created singleton. It holds the day counter and
 * the next reward time, restored from GameSave, and the reward rows, loaded from BadassDatabase or
 * UpdateDailyReward. Init loads the rows and the save. CheckInitRewardTime supplies a first time
 * when none was saved. GotReward advances the day and sets the next time 24 hours after server
 * time. It then recomputes the week, saves, flags a timer refresh and notifies callbacks.
 * currentWeek selects the block of five rows that GetItemAt reads.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using GartaNix;

public class DailyRewardMgr {
	
	static DailyRewardMgr instance = null;
	/// <summary>
	/// Created on first access; the private constructor leaves this property as the only way to get
	/// an instance.
	/// </summary>
	public static DailyRewardMgr Instance {
		get {
			if (instance == null) {
				instance = new DailyRewardMgr ();
			}
	
			return instance;
		}
	}
	#region General Field

	private bool isRewardTimeReady = false;
	private int currentDay = -1;
	private int currentWeek = 0;
	public const int MAX_DAILY_REWARD = 5;
	public DateTime NextRewardTime {
		get {
			return nextRewardTime;
		}
	}
	public int CurrentDay {
		get {
			return currentDay;
		}
	}
	#endregion
	
	#region Initialize
	// create with private constructor, mark for unity compiler about usage of the class
	private DailyRewardMgr(){
		dailyRewards = new List<DailyRewardRow> ();
	}
	
	public void Init ()
	{
		isRewardTimeReady = false;
		// query in database to get information only at init
		if (dailyRewards.Count <= 0) {
			// Runs only while the list is empty, so rows already supplied through
			// UpdateDailyReward are kept.
			BadassDatabase.Instance.QueryDailyReward(dailyRewards);
		}
		UpdateSave ();
	}
	
	public void CheckInitRewardTime(){
		if (isRewardTimeReady == true)
			return;
		if (LoopWrapper.Instance.IsOnline == true) {
			// With no saved time, the first reward opens three seconds after server time; while
			// offline readiness stays false and a later call retries.
			nextRewardTime = LoopWrapper.Instance.GetDateTimeNowSync ().AddSeconds (3);
			isRewardTimeReady = true;
		}
	}

	public void UpdateSave ()
	{
		string TimeString = GameSave.Instance.GetDailyRewardTime ();
		Utility.Log ("[Game] get Save Time string : " + TimeString);
		if (!TimeString.Equals (string.Empty)) {
			// A string that fails to parse sets readiness false; an empty string leaves readiness
			// unchanged.
			isRewardTimeReady = DateTime.TryParse (TimeString, out nextRewardTime);
		}
		currentDay = GameSave.Instance.GetDailyRewardCount ();
		
		if (currentDay < 0)
			currentDay = 0;
		else
			CheckDay ();
	}
	
	public bool IsReady ()
	{
		return isRewardTimeReady;
	}
	
	bool needRefreshTimer = false;
	TimeSpan offsetToServerTime;
	public bool NeedRefreshTime ()
	{
		return needRefreshTimer;
	}
	
	public void SetNeedRefreshTime (bool val)
	{
		needRefreshTimer = val;
	}
	
	void CheckDay ()
	{
		// Days below five keep the current week. Example with 15 rows: day 15 resets to 10, and
		// week becomes 10/5 = 2 (integer division happens before FloorToInt).
		if (currentDay >= MAX_DAILY_REWARD) {
			if (currentDay >= dailyRewards.Count)
			{
				// reset to the smallest count of cycle
				currentDay = dailyRewards.Count - MAX_DAILY_REWARD;
			}
		
			currentWeek = Mathf.FloorToInt (currentDay / MAX_DAILY_REWARD);
		}
	}
	
	List<DailyRewardRow> dailyRewards;

	public DailyRewardRow GetItemAt (int index){
		// Offsets the slot by the week's block, e.g. week 2, index 3 reads row 13; past the end
		// gives null.
		if (index + currentWeek*MAX_DAILY_REWARD >= dailyRewards.Count)
			return null;
		return dailyRewards [index + currentWeek*MAX_DAILY_REWARD];
	}

	public void ResetAll ()
	{
		currentDay = 0;
		currentWeek = 0;
	}
	
	public int GetCurrentDay ()
	{
		// Position inside the current five-day block, e.g. day 7 gives 2.
		return (currentDay%MAX_DAILY_REWARD);
	}
	#endregion
	System.Action gotRewardCallback;
	public void RegisterGotRewardCallback (System.Action callback)
	{
		gotRewardCallback += callback;
	}

	public void UnregisterGotRewardCallback (System.Action callback)
	{
		gotRewardCallback -= callback;
	}

	public void GotReward ()
	{
		currentDay ++;
		
		DateTime now = LoopWrapper.Instance.GetDateTimeNowSync ();
		nextRewardTime = now;
		nextRewardTime = nextRewardTime.AddHours (TIME_DAILY_INHOURS);
		
		CheckDay ();
		GameSave.Instance.Save ();
		
		// Stays set until a caller clears it through SetNeedRefreshTime(false).
		needRefreshTimer = true;

		// The delegate is null while nobody is registered, hence the check.
		if (gotRewardCallback != null)
			gotRewardCallback ();
	}
	#region Reward Operation
	public const float TIME_DAILY_INHOURS = 24;
	DateTime	nextRewardTime;
	public void UpdateDailyReward (DailyRewardInfo[] DailyReward)
	{
		if (DailyReward == null)
			return;
		dailyRewards.Clear ();
		for (int i = 0; i < DailyReward.Length; i ++) {
			dailyRewards.Add (new DailyRewardRow (DailyReward [i]));
			
			Utility.Log ("[DailyReward] dailyRewards[" + i + "].AdditionalInfo = " + dailyRewards [i].AdditionalInfo);
			Utility.Log ("[DailyReward] dailyRewards[" + i + "].Amount = " + dailyRewards [i].Amount);
			Utility.Log ("[DailyReward] dailyRewards[" + i + "].Type = " + dailyRewards [i].Type);
		}
	}
	
	string characterReward = string.Empty;
	public string GetRewardCharacter ()
	{
		// Caches the AdditionalInfo of the last row typed "Character"; with no such row the cache
		// stays empty and the scan repeats on each call.
		if (characterReward == string.Empty) {
			for (int i = 0; i < dailyRewards.Count; i ++) {
				if (string.Compare (dailyRewards [i].Type, "Character") == 0) {
					characterReward = dailyRewards [i].AdditionalInfo;
				}
			}
		}
		return characterReward;
	}
	
	public bool IsRewardReady ()
	{
		// Reads server time directly, without the readiness and online checks of
		// GetRemainTimeSpan.
		return ((NextRewardTime - LoopWrapper.Instance.GetDateTimeNowSync ()).TotalDays <= 0D);
	}
	
	public double GetRemainSeconds ()
	{
		return GetRemainTimeSpan().TotalSeconds;
	}
	
	public TimeSpan GetRemainTimeSpan ()
	{
		// Reports zero remaining when no time is known or offline; past the reward time the span
		// is negative.
		if (!isRewardTimeReady || !LoopWrapper.Instance.IsOnline) {
			return TimeSpan.Zero;
		}
		return NextRewardTime - LoopWrapper.Instance.GetDateTimeNowSync ();
	}
	#endregion
}
