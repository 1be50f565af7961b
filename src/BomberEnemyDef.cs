/*
 * Bomber enemy tuning: explosion path, scale and time, meet time and speed.
 */
using UnityEngine;

public class BomberEnemyDef : ObjectDef
{
	public string explosionPath;
	public float meetTime;
	public float explosionScale;
	public float explosionTime;
	public float speed;
}
