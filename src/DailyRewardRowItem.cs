/*
 * Serializable record of one daily reward entry: its type, amount and additional info text.
 */
using System;

[Serializable]
public class DailyRewardRowItem
{
    public string AdditionInfo;

    public int Amount;

    public string Type;
}
