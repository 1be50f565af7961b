using System.Collections.Generic;

/// <summary>
/// Stack order hands out the most recently returned object first. The pool grows without limit.
/// </summary>
public class ObjectPool<T> where T : new()
{
    private Stack<T> pool;

    public ObjectPool()
    {
        pool = new Stack<T>();
    }

    public T GetObject()
    {
        // grab an unused object from the stack
        if (pool.Count > 0)
        {
            return pool.Pop();
        }

        // there are no unused objects, create a new one
        return CreateObject();
    }

    /// <summary>
    /// Returning the same object twice lets two callers receive it.
    /// </summary>
    public void ReturnObject(T obj)
    {
        // clean the object and return it to the stack
        CleanObject(obj);
        pool.Push(obj);
    }

    public virtual T CreateObject()
    {
        return new T() ;
    }

    public virtual void CleanObject(T obj)
    {
        // do nothing, override this method and clean
        // the object properly if it needs it
    }
}
