/*
 * A rocket booster definition with a boost speed and a boost time.
 */
using UnityEngine;

public class RocketBoosterDef : ObjectDef
{
	public float boostSpeed;
	public float boostTime;
}
