/*
 * A medal multiplier definition with a multiplier value and a time.
 */
using UnityEngine;

public class MedalMultiplierDef : ObjectDef
{
	public float multiplier;
	public float time;
}
