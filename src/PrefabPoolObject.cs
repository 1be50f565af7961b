/*
 * Wraps one pooled GameObject together with its owning pool, an optional level object, and a link
 * item that tracks list nodes pointing at it. Return clears the level object and hands the wrapper
 * back to the pool, which either queues it again or destroys it. Destroy removes the GameObject
 * and clears all links through the link item.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabPoolObject
{
	// Member Variables
	private PrefabPool pool;
	private GameObject gameObject;
	private LevelObject levelObject;
	private LinkManagerItem<PrefabPoolObject> linkItem;

	// Member Functions
	public PrefabPoolObject(PrefabPool pool, GameObject gameObject)
	{
		this.pool = pool;
		this.gameObject = gameObject;
		this.levelObject = null;
	}

	public void SetLinkItem(LinkManagerItem<PrefabPoolObject> linkItem)
	{
		this.linkItem = linkItem;
	}

	public LinkManagerItem<PrefabPoolObject> GetLinkItem()
	{
		return linkItem;
	}

	public PrefabPool GetPool()
	{
		return pool;
	}

	public void SetActive(bool value)
	{
		gameObject.SetActive(value);
	}

	public void Return()
	{
		// The level object reference is cleared before returning, so a reused wrapper starts with
		// no level object.
		levelObject = null;
		pool.ReturnObject(this);
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

    public void ReplaceGameObject(GameObject gameObject)
    {
        if (this.gameObject != null)
        {
            MonoBehaviour.Destroy(this.gameObject);
        }
        this.gameObject = gameObject;
    }

	public void SetLevelObject(LevelObject levelObject)
	{
		this.levelObject = levelObject;
	}

	public LevelObject GetLevelObject()
	{
		return levelObject;
	}

	public void Destroy()
	{
		MonoBehaviour.Destroy(gameObject);
		// Once the reference is null, a later ReplaceGameObject call skips destroying an instance
		// that is already gone.
		gameObject = null;
		linkItem.ClearLinks();
	}

	public void AddLink(LinkedListNode<PrefabPoolObject> link)
	{
		linkItem.AddLink(link);
	}
	
	public void RemoveLink(LinkedListNode<PrefabPoolObject> link)
	{
		linkItem.RemoveLink(link);
	}
}
