/*
 * Returns its object to the pool, or destroys it when no pool object is set, either when Kill is
 * called or autoKillTime after the pool object is assigned.
 */
using UnityEngine;

public class PrefabPoolObjectController : MonoBehaviour
{
	public float autoKillTime;
	private PrefabPoolObject poolObject;

	public void SetPoolObject(PrefabPoolObject poolObject)
	{
		this.poolObject = poolObject;
		if (autoKillTime > 0)
		{
			Invoke("Kill", autoKillTime);
		}
	}

	public void Kill()
	{
		if (poolObject != null)
		{
			poolObject.Return();
			poolObject = null;
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
