/*
 * A serializable edge shape from p0 to p1, with a one-way flag.
 */
using UnityEngine;
using System;

[System.Serializable]
public class EdgeDef : ShapeDef
{
	public Vector2 p0;
	public Vector2 p1;
	public bool isOneWay;

	public override ShapeType GetShapeType()
	{
		return ShapeType.EDGE;
	}
}
