/*
 * Holds sound data in two ScriptableObject assets: one with a character's own footstep, weapon,
 * movement and emote sounds, and one with portal, shield, down-attack and rescue sounds kept apart
 * from any single character. Neither type contains logic; code elsewhere reads the fields.
 */
using UnityEngine;

#region Character
public class CharacterSoundpackDef : ScriptableObject
{
	public string m_name;
	[Header("Sfxs")]
	public SoundDefine.SoundInfo[] footStep_desert;
	public SoundDefine.SoundInfo[] footStep_jungle;
	public SoundDefine.SoundInfo[] footStep_spaceship;
	public SoundDefine.SoundInfo[] shoot;
	public SoundDefine.SoundInfo impactWeaponHitObstacle;
	public SoundDefine.SoundInfo jump;
	public SoundDefine.SoundInfo doubleJump;
	public SoundDefine.SoundInfo die;
	public SoundDefine.SoundInfo revive;
	public SoundDefine.SoundInfo dash;
	public SoundDefine.SoundInfo[] laugh;
	public SoundDefine.SoundInfo[] angry;
	public SoundDefine.SoundInfo surprise;
}

public class CharacterSharedSoundpackDef : ScriptableObject
{
	[Header("Sfxs")]
	public SoundDefine.SoundInfo enterPortal;
	public SoundDefine.SoundInfo enterPortalTransition;
	public SoundDefine.SoundInfo impactHitObstacle;
	public SoundDefine.SoundInfo shieldHitObstacle;
	public SoundDefine.SoundInfo shieldHitEnemy;
	public SoundDefine.SoundInfo downAttackLand;
	public SoundDefine.SoundInfo downAttackWhoosh;
	public SoundDefine.SoundInfo[] downAttackSmall;
	public SoundDefine.SoundInfo mcRescue;
}
#endregion
