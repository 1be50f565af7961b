/*
 * A mine definition naming its explosion path and explosion scale.
 */
using UnityEngine;

public class MineDef : ObjectDef
{
	public string explosionPath;
	public float explosionScale;
}
