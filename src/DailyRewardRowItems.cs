/*
 * Serializable wrapper that holds an array of DailyRewardRowItem entries in its values field.
 */
using System;

[Serializable]
public class DailyRewardRowItems
{
	public DailyRewardRowItem[] values;
}
