/*
 * A falling platform definition holding its fall impulse value.
 */
using UnityEngine;

public class FallingPlatformDef : ObjectDef
{
	public float fallImpulse;
}
