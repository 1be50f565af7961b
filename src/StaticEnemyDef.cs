/*
 * Static enemy tuning: hit points, move speed, bite area, death sound and death effect name.
 */
using UnityEngine;

public class StaticEnemyDef : ObjectDef
{
	public int hp;
	public float moveSpeed;
	public float biteArea;
	public SoundDefine.ENEMY dieSFX;
	public string deadFXName;
}
