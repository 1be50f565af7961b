/*
 * A jumper enemy definition with a jump height and a meet time.
 */
using UnityEngine;

public class JumperEnemyDef : ObjectDef
{
	public float jumpHeight;
	public float meetTime;
}
