/*
 * Serializable free-gift settings: energy packs, named booster packs with amounts, and timers.
 */
using UnityEngine;

[System.Serializable]
public class FreeGiftsInfo {

	public int[] EnergyPacks;
	public BoosterPackInfo[] BoosterPacks;
	public int[] Timers;
	public float EnergyPercentage = 100f;
}

[System.Serializable]
public class BoosterPackInfo{
	public string name;
	public int amount;
}
