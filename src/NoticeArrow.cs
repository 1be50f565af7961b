/*
 * Wraps an arrow's Transform to set its world y, toggle its visibility and hold a max display
 * distance, which stays 0 until SetMaxDisplayDistance is called. Unspawn hands the object to
 * ObjectSpawner and drops both references, so the other methods will fail after it.
 */
using UnityEngine;

public class NoticeArrow
{
    private Transform transform;
    private GameObject gameObject;
    private float maxDisplayDistance;

    public NoticeArrow(Transform transform, float posX)
    {
        this.transform = transform;
        gameObject = transform.gameObject;
    }

    public void UpdateDisplayY(float posY)
    {
        Vector3 pos = transform.position;
        pos.y = posY;
        transform.position = pos;
    }

    public void SetVisible(bool value)
    {
        gameObject.SetActive(value);
    }

    public float GetMaxDisplayDistance()
    {
        return maxDisplayDistance;
    }

    public void SetMaxDisplayDistance(float val)
    {
        maxDisplayDistance = val;
    }

    public void Unspawn()
    {
        ObjectSpawner.Instance.DestroyGameObject(gameObject);
        transform = null;
        gameObject = null;
    }
}
