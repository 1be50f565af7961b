/*
 * The base shape asset. Shape subclasses override GetShapeType, and this base returns UNKNOWN.
 */
using UnityEngine;

public class ShapeDef : ScriptableObject
{
	public enum ShapeType
	{
		UNKNOWN = -1,

		POLYGON,
		EDGE,
		CIRCLE,
		CAPSULE,
		BOX,

		COUNT,
	}

	public virtual ShapeType GetShapeType()
	{
		return ShapeType.UNKNOWN;
	}
}
