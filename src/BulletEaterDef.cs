/*
 * Holds an explosion path and scale, plus a list of grow scales.
 */
using UnityEngine;

public class BulletEaterDef : ObjectDef
{
	public string explosionPath;
	public float explosionScale;
	public float[] growScales;
}
