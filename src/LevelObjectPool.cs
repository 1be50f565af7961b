/// <summary>
/// Pool for one concrete LevelObject type; Reset runs on new and returned objects alike, so each
/// comes out in its default state.
/// </summary>
public class LevelObjectPool<T> : ObjectPool<LevelObject> where T : LevelObject, new()
{
    public LevelObjectPool() : base()
    {
    }
    
    public override LevelObject CreateObject()
    {
        var obj = new T();
        obj.Reset();
        return obj;
    }

    public override void CleanObject(LevelObject obj)
    {
        obj.Reset();
    }

}
