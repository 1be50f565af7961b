/*
 * Serializable record of a shop character: its ID, unlock defaults, price, unlock type and number
 * of ads to watch.
 */
using System;

[Serializable]
public class ShopCharacterInfoItem
{
    public string ID;

    public int UnlockByDefault;

    public int UnlockPrice;

    public string UnlockType;

	public int AdsToWatch;
}
