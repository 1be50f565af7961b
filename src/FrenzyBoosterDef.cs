/*
 * A frenzy booster definition holding the frenzy time value.
 */
using UnityEngine;

public class FrenzyBoosterDef : ObjectDef
{
	public float frenzyTime;
}
