/*
 * Hopper enemy tuning: jump height, horizontal speed, delay and count, hit points, meet time and
 * death sound.
 */
using UnityEngine;

public class HopperEnemyDef : ObjectDef
{
	public float jumpHeight;
	public float jumpHorizontalSpeed;
	public float jumpDelayTime;
	public int maxJumpNum;
	public int hp;
	public float meetTime;

	public SoundDefine.ENEMY dieSFX;
}
