/*
 * UFO patrol tuning: destination coordinates, speed, hit points and meet time.
 */
using UnityEngine;

public class UFOPatrolEnemyDef : ObjectDef
{
	public float DestPosX;
	public float DestPosY;
	public float speed;
	public int hp;
	public float meetTime;
}
