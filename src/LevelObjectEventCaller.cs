/*
 * MonoBehaviour that forwards a named event to the LevelObject set on it, doing nothing when none
 * is set.
 */
using UnityEngine;

public class LevelObjectEventCaller : MonoBehaviour
{
    public LevelObjectEventCaller() : base()
    {
    }
    
    private LevelObject levelObject;
    public void SetLevelObject(LevelObject levelObject)
    {
        this.levelObject = levelObject;
    }

    public void CallEvent(string name)
    {
        if (levelObject != null)
        {
            levelObject.CallEvent(name);
        }
    }
}
