/*
 * Serializable wrapper that holds an array of GameSettingItem entries in its values field.
 */
using System;

[Serializable]
public class GameSettingItems
{
	public GameSettingItem[] values;
}
