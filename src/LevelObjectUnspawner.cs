/*
 * MonoBehaviour hook that asks its LevelObject to unspawn through MarkUnspawn, or destroys its own
 * GameObject when no object is set.
 */
using UnityEngine;

public class LevelObjectUnspawner : MonoBehaviour
{
    public LevelObjectUnspawner() : base()
    {
    }
    
    private LevelObject levelObject;
    public void SetLevelObject(LevelObject levelObject)
    {
        this.levelObject = levelObject;
    }

    public void Unspawn()
    {
        if (levelObject != null)
        {
            levelObject.MarkUnspawn();
        }
        else
        {
            GameObject.Destroy(gameObject);
        }
    }
}
