/*
 * Holds sounds shared across environments: helicopter, main menu and story.
 */
using UnityEngine;

public class EnvironmentSharedSoundpackDef : ScriptableObject
{
	public SoundDefine.SoundInfo helicopter;

	public SoundDefine.SoundInfo mainmenu;
	public SoundDefine.SoundInfo story;
}
