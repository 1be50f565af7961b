/*
 * A serializable polygon shape built from a point list, with a radius.
 */
using UnityEngine;

[System.Serializable]
public class PolygonDef : ShapeDef
{
	public Vector2[] points;
	public float radius;

	public override ShapeType GetShapeType()
	{
		return ShapeType.POLYGON;
	}
}
