/*
 * A serializable capsule shape between points p0 and p1, with a radius.
 */
using UnityEngine;

[System.Serializable]
public class CapsuleDef : ShapeDef
{
	public Vector2 p0;
	public Vector2 p1;
	public float radius;

	public override ShapeType GetShapeType()
	{
		return ShapeType.CAPSULE;
	}
}
