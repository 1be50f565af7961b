/*
 * A shield definition holding the shield time value.
 */
using UnityEngine;

public class ShieldDef : ObjectDef
{
	public float shieldTime;
}
