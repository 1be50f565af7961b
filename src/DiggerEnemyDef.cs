/*
 * Digger enemy timing: meet time, dig time per pile and rise time.
 */
using UnityEngine;

public class DiggerEnemyDef : ObjectDef
{
	public float meetTime;
	public float digTimePerPile;
	public float riseTime;
}
