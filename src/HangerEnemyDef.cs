/*
 * Hanger enemy tuning for its descent, ascent, stop time and ground offset.
 */
using UnityEngine;

public class HangerEnemyDef : ObjectDef
{
	public float meetTime;
	public float downStartSpeed;
	public float minDownTime;
	public float upSpeed;
	public float stopTime;
	public float groundOffset;
}
