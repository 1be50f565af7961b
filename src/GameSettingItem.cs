/*
 * Serializable pair of a string ID and a string Value for one game setting.
 */
using System;

[Serializable]
public class GameSettingItem
{
    public string ID;

    public string Value;
}
