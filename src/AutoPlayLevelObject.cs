/*
 * Links a level object to the LevelObjectUnspawner on its game object, if there is one:
 * SetGameObject registers this object with it, and Reset clears the link after the base reset.
 */
using UnityEngine;

public class AutoplayLevelObject : LevelObject
{
	public AutoplayLevelObject()
		: base()
	{
	}
	
	public override void Reset()
	{
		base.Reset();
		
		LevelObjectUnspawner unspawner = gameObject.GetComponent<LevelObjectUnspawner>();
		if (unspawner != null)
		{
			unspawner.SetLevelObject(null);
		}
	}
	
	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);
		
		LevelObjectUnspawner unspawner = gameObject.GetComponent<LevelObjectUnspawner>();
		if (unspawner != null)
		{
			unspawner.SetLevelObject(this);
		}
	}
}
