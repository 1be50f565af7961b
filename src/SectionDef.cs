/*
 * A level section asset: its width plus the objects placed in it, each with a name, position,
 * scale, rotation, layer, tag and string properties.
 */
using System;
using UnityEngine;

public class SectionDef : ScriptableObject
{
	public float width;
	public SectionObjectDef[] objects;
}

[Serializable]
public class SectionObjectDef
{
	public string name;
	public Vector2 position;
	public Vector2 scale;
	public float rotation;
	public int layer;
	public string objectTag;
	public string[] properties;
}
