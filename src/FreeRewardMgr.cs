/*
 * Singleton tracking a timed free reward. The timer minutes, energy packs and booster packs come
 * from GameSettingMgr; the next reward time and timer index come from GameSave. IsReady needs both
 * a known time and loaded packs. GotReward advances the timer index cyclically and schedules the
 * next reward that many minutes after server time.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using GartaNix;

public class FreeRewardMgr : Singleton<FreeRewardMgr> {
	
	public Text countDown;
	Animator animator;
	int currentTimerIndex = 0;
	DateTime nextRewardTime;
	int[] timerPack;
	int[] energyPacks;
	BoosterPackInfo[] boosterPack;

	bool isRewardTimeReady = false;
	bool isPacksReady = false;

	#region Property
	public int CurrentTimerIndex {
		get {
			return currentTimerIndex;
		}
	}
	public DateTime NextRewardTime {
		get {
			return nextRewardTime;
		}
	}
	#endregion

	public void Init ()
	{
		isPacksReady = false;
		isRewardTimeReady = false;
		UpdateRewardPacks ();
		UpdateSave ();
	}
	
	public void UpdateSave ()
	{
		string TimeString = GameSave.Instance.GetFreeRewardTime ();
		if (!TimeString.Equals (string.Empty)) {
			DateTime.TryParse (TimeString, out nextRewardTime);
			// Any non-empty saved string marks the time ready, whether or not it parses.
			isRewardTimeReady = true;
		}
		currentTimerIndex = GameSave.Instance.GetFreeRewardTimerIndex ();
	}
	
	public void UpdateRewardPacks ()
	{
		timerPack = GameSettingMgr.Instance.GetFreeRewardTimer ();
		energyPacks = GameSettingMgr.Instance.GetEnergyPack ();
		boosterPack = GameSettingMgr.Instance.GetBoosterPack ();
		isPacksReady = (timerPack != null && energyPacks != null && boosterPack != null);
		// only check current timer index when pack ready.
		if (isPacksReady)
			currentTimerIndex = (currentTimerIndex < timerPack.Length) ? currentTimerIndex : 0;
	}
	
	public void CheckInitRewardTime ()
	{
		if (isRewardTimeReady == true)
			return;
		if (LoopWrapper.Instance.IsOnline == true) {
			nextRewardTime = LoopWrapper.Instance.GetDateTimeNowSync ().AddSeconds (3);
			isRewardTimeReady = true;
		}
	}
	
	public bool IsReady ()
	{
		return (isRewardTimeReady && isPacksReady);
	}
	
	public bool IsRewardTimeReady ()
	{
		return isRewardTimeReady;
	}
	
	public double GetRemainSeconds ()
	{
		return GetRemainTimeSpan().TotalSeconds;
	}
	
	public TimeSpan GetRemainTimeSpan ()
	{
		if (!isRewardTimeReady || !LoopWrapper.Instance.IsOnline) {
			return TimeSpan.Zero;
		}
		return nextRewardTime - LoopWrapper.Instance.GetDateTimeNowSync ();
	}
	
	public int GetRandomEnergyPack ()
	{
		if (!isPacksReady)
			return -1;
		// The integer upper bound is exclusive, so every pack can be picked; -1 means packs are
		// not loaded.
		int randomIndex = UnityEngine.Random.Range (0, energyPacks.Length);
		return energyPacks [randomIndex];
	}
	
	
	public BoosterPackInfo GetRandomeBoosterPack ()
	{
		if (!isPacksReady)
			return null;
		int randomIndex = UnityEngine.Random.Range (0, boosterPack.Length);
		return boosterPack [randomIndex];
	}

	public void GotReward ()
	{
		currentTimerIndex ++;
		// Example: timers {5, 10, 30} at index 2 wrap to 0, so the next reward comes in 5 minutes.
		if(currentTimerIndex >= timerPack.Length) currentTimerIndex = 0;
		nextRewardTime = LoopWrapper.Instance.GetDateTimeNowSync().AddMinutes(timerPack[currentTimerIndex]);
	}
}
