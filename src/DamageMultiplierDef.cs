/*
 * Holds a multiplier value and a time value for damage multiplying.
 */
using UnityEngine;

public class DamageMultiplierDef : ObjectDef
{
	public float multiplier;
	public float time;
}
