/*
 * Lists the section names for a map setting.
 */
using UnityEngine;

public class MapSettingDef : ScriptableObject
{
	public string[] sectionNames;
}
