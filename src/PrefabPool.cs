/*
 * Pools instances of one prefab and reuses inactive ones before creating new ones. Whether objects
 * are created in advance or kept on return depends on activeRefCount. When the count rises to 1,
 * the pool fills up to initialSize. When it falls to 0, every waiting object is destroyed, and
 * while it stays at 0, returned objects are destroyed instead of kept. maxSize caps how many
 * objects wait in the queue, with -1 meaning no cap. numAvailableObjects tracks the queue length
 * and changes with each enqueue and dequeue.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabPool
{
	// Member Variables
	private string name;
	private Queue<PrefabPoolObject> availableObjects;
	private GameObject prefab;
    private int numCreated;
	private int initialSize;
    private int maxSize;
	private Transform root;
    private int numAvailableObjects;
	private System.Action<GameObject> resetAction;
	private LinkManager<PrefabPoolObject> linkManager;
	private int activeRefCount;
		
	// Member Functions
	public PrefabPool(
        string name,
        GameObject prefab,
		int initialSize,
        int maxSize,
		Transform root = null,
		LinkManager<PrefabPoolObject> linkManager = null,
		int activeRefCount = 0
	)
	{
		this.name = name;
		this.prefab = prefab;
		this.initialSize = initialSize;
		this.maxSize = maxSize;
		this.root = root;
		this.resetAction = null;
		this.linkManager = linkManager;
		this.numCreated = 0;
		this.availableObjects = new Queue<PrefabPoolObject>();
		this.activeRefCount = activeRefCount;
		// With a positive starting count the initial objects are created here, matching what the
		// first IncreaseActiveRefCount call would do.
		if (activeRefCount > 0)
		{
			for (int i = 0; i < initialSize; i++)
			{
				PrefabPoolObject poolObject = CreateObject();
				poolObject.SetActive(false);
				availableObjects.Enqueue(poolObject);
			}
			this.numAvailableObjects = initialSize;
		}
		else
		{
			this.numAvailableObjects = 0;
		}
	}

	public void IncreaseActiveRefCount()
	{
		++activeRefCount;
		if (activeRefCount == 1)
		{
			// numCreated counts every object ever created, including ones handed out. For example,
			// initialSize 5 with 2 already created adds 3.
			while (numCreated < initialSize)
			{
				PrefabPoolObject poolObject = CreateObject();
				poolObject.SetActive(false);
				availableObjects.Enqueue(poolObject);
				++numAvailableObjects;
			}
		}
	}

	public void DecreaseActiveRefCount()
	{
		--activeRefCount;
		if (activeRefCount == 0)
		{
			while (numAvailableObjects > 0)
			{
				--numAvailableObjects;
				PrefabPoolObject poolObject = availableObjects.Dequeue();
				poolObject.Destroy();
			}
		}
	}

	public void SetResetAction(System.Action<GameObject> resetAction)
	{
		this.resetAction = resetAction;
	}

    public void ReplacePrefab(GameObject prefab)
    {
        this.prefab = prefab;
        // Only waiting objects are rebuilt; objects currently handed out keep their instance of
        // the old prefab.
        foreach (PrefabPoolObject poolObject in availableObjects)
        {
            ReplacePrefab(prefab, poolObject);
        }
    }
    
    public void ReplacePrefab(GameObject prefab, PrefabPoolObject poolObject)
    {
        GameObject go = MonoBehaviour.Instantiate(
            prefab,
            Vector3.zero,
            Quaternion.identity);
        go.name = name;
        if (root != null)
        {
            go.transform.SetParent(root);
        }
		// ReplaceGameObject destroys the old instance before taking the new one, and numCreated is
		// left unchanged.
		poolObject.ReplaceGameObject(go);
		poolObject.SetActive(false);
    }

	public GameObject GetPrefab()
	{
		return prefab;
	}

	public string GetName()
	{
		return name;
	}

	public int GetNumCreated()
	{
		return numCreated;
	}

    private PrefabPoolObject CreateObject()
    {
        GameObject go = MonoBehaviour.Instantiate(
            prefab,
            Vector3.zero,
            Quaternion.identity);
        go.name = name;
        ++numCreated;
        if (root != null)
        {
            go.transform.SetParent(root);
        }
        PrefabPoolObject prefabPoolObject = new PrefabPoolObject(this, go);
		// Each object gets its own link item bound to the pool's link manager, which may be null.
		prefabPoolObject.SetLinkItem(new LinkManagerItem<PrefabPoolObject>(linkManager));
        return prefabPoolObject;
    }

    public PrefabPoolObject GetObject()
    {
        // Waiting objects are reused first. An empty queue creates a new instance, and nothing
        // limits how many objects are handed out.
        if (numAvailableObjects > 0)
        {
            --numAvailableObjects;
            PrefabPoolObject poolObject = availableObjects.Dequeue();
			poolObject.SetActive(true);
            return poolObject;
        }
        return CreateObject();
    }

    public void ReturnObject(PrefabPoolObject poolObject)
    {
		// An object is kept only while the pool is active and the queue is below maxSize. For
		// example, maxSize 3 with 3 waiting destroys the next returned object.
		if (activeRefCount > 0 && (maxSize == -1 || numAvailableObjects < maxSize))
		{
	        GameObject obj = poolObject.GetGameObject();
			// The object is reparented under root before resetAction runs, so the action sees it
			// back under the pool.
			obj.transform.SetParent(root);
	        if (resetAction != null)
	        {
	            resetAction(obj);
	        }
	        ++numAvailableObjects;
			poolObject.SetActive(false);
	        availableObjects.Enqueue(poolObject);
		}
        else
        {
			poolObject.Destroy();
		}
    }

	public Queue<PrefabPoolObject> GetAvailableObjects()
	{
		return availableObjects;
	}
}
