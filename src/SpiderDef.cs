/*
 * Spider tuning: meet time, mass, speed, jump height, face range and hug face time.
 */
using UnityEngine;

public class SpiderDef : ObjectDef
{
	public float meetTime;
	public float mass;
	public float speed;
	public float jumpHeight;
	public float faceRange;
	public float hugFaceTime;
}
