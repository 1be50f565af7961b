/*
 * A magnet definition giving the radius and time of its medal lock.
 */
using UnityEngine;

public class MagnetDef : ObjectDef
{
	public float medalLockRadius;
	public float medalLockTime;
}
