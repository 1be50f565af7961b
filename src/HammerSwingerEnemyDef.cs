/*
 * Hammer swinger tuning: swing wait time, maximum distance and the time to reach it, and hammer
 * radius.
 */
using UnityEngine;

public class HammerSwingerEnemyDef : ObjectDef
{
	public float swingWaitTime;
	public float swingMaxDistance;
	public float swingMaxDistanceTime;
	public float hammerRadius;
}
