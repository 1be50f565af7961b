/*
 * The base definition asset for level objects: prefab path, collision shapes, pool type, CCD flag,
 * key and value properties, and display bounds.
 */
using UnityEngine;

public class ObjectDef : ScriptableObject
{
	public string prefabPath;
	public ShapeDef[] shapes;
	public LevelObject.PoolType poolType;
	public bool useCCD;
	public EntryDef[] properties;
	public Vector2 minDisplay = Vector2.zero;
	public Vector2 maxDisplay = Vector2.zero;
	public bool hasEnvMapper = true;
	public string animationExtraPath = string.Empty;
}
