/*
 * The sound set for one environment type: music, lose music, ambience, hole fall and landing
 * sounds, and special crate explosion variants.
 */
using UnityEngine;

public class EnvironmentSoundpackDef : ScriptableObject
{
	public string m_name;

	public SoundDefine.ENVIRONMENT_TYPE type;

	public SoundDefine.SoundInfo music;
	public SoundDefine.SoundInfo loseMusic;

	public SoundDefine.SoundInfo ambience;

	public SoundDefine.SoundInfo playerFallHole;

	public SoundDefine.SoundInfo[] crateSpecialExplode;

	public SoundDefine.SoundInfo mcLanding;
}
