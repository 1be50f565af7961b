/*
 * A serializable circle shape with a center and radius, reporting CIRCLE.
 */
using UnityEngine;

[System.Serializable]
public class CircleDef : ShapeDef
{
	public Vector2 center;
	public float radius;

	public override ShapeType GetShapeType()
	{
		return ShapeType.CIRCLE;
	}
}
