/*
 * A serializable box shape given by min and max corners and a radius.
 */
using UnityEngine;

[System.Serializable]
public class BoxDef : ShapeDef
{
	public Vector2 min;
	public Vector2 max;
	public float radius;

	public override ShapeType GetShapeType()
	{
		return ShapeType.BOX;
	}
}
