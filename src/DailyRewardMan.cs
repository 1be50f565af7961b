/*
 * Serializable data holders describing a list of daily reward entries.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The attribute lets Unity serialize these public fields.
/// </summary>
[System.Serializable]
public class DailyRewardList
{
    public DailyRewardInfo[] DailyReward;
}

[System.Serializable]
public class DailyRewardInfo
{ 
    public string type, additionalInfo;
    public int amount;
}
