/*
 * A list that reuses its objects: Clear and SetSize shrink only the active count, so created
 * objects stay cached and AddBack hands them back before allocating new ones.
 */
using System.Collections.Generic;

public class CacheList<T> where T : class, new()
{
    private List<T> list;
    private int numObjects;
    private int numCachedObject;

    public CacheList()
    {
        list = new List<T>();
        numObjects = 0;
        numCachedObject = 0;
    }
    
    public int GetNumObjects()
    {
        return numObjects;
    }

    /// <summary>
    /// The objects stay in the list with their old state, and later AddBack calls return them
    /// without resetting them.
    /// </summary>
    public void Clear()
    {
        numObjects = 0;
    }

    public T GetObjectAt(int index)
    {
        if (index < 0 || index >= numObjects) { return null; }

        return list[index];
    }

    public T AddBack()
    {
        // For example, after three AddBacks and a Clear, numObjects is 0 and numCachedObject is 3,
        // so the next AddBack returns list[0].
        if (numObjects < numCachedObject)
        {
            return list[numObjects++];
        }

        T e = new T();
        list.Add(e);
        numObjects++;
        numCachedObject++;

        return e;
    }

    public void SetSize(int size)
    {
        if (size <= numCachedObject)
        {
            numObjects = size;
            return;
        }

        for (int i = numCachedObject; i < size; i++)
        {
            list.Add(new T());
        }

        numCachedObject = size;
        numObjects = size;
    }

}
