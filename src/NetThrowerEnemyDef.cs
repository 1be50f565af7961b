/*
 * Net thrower tuning: throw speed, throw angle and throw wait time.
 */
using UnityEngine;

public class NetThrowerEnemyDef : ObjectDef
{
	public float throwSpeed;
	public float throwAngle;
	public float throwWaitTime;
}
