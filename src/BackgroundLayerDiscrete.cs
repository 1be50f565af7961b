/*
 * Scrolls one background element left with the camera at the layer's parallax scale and jumps it
 * ahead once it leaves the screen. An optional BackgroundLayerDiscreteMulti group picks a spot
 * clear of its siblings.
 */
using UnityEngine;

[System.Serializable]
public class LayerInfo
{
    public float scale;
    public VerticalAnchor verticalAnchor;
}

public class BackgroundLayerDiscrete : BackgroundLayerProcessor
{
    public Vector2 OffsetMin;
    public Vector2 OffsetMax;
    public float width = -1;
    protected float lastMovePos;
    private float z;

    private BackgroundLayerDiscreteMulti multiOption;

    public override void Init()
    {
        base.Init();
        lastMovePos = 0;
        multiOption = null;
        z = transform.localPosition.z;
        if (width < 0)
        {
            // A negative width means the element's x scale is used.
            width = transform.localScale.x;
        }
    }

    public override void Reset()
    {
        base.Reset();
        lastMovePos = 0;
        Vector3 curPos = transform.localPosition;
        curPos.x = 0;
        transform.localPosition = curPos;
    }

    protected override void UpdateAnchor()
    {
        base.UpdateAnchor();
        // Run calls this first, so the y range always collapses to the current height, and a
        // respawn keeps the element's y.
        OffsetMin.y = OffsetMax.y = transform.localPosition.y;
    }

    public virtual Rect GetBound()
    {
        return new Rect(transform.localPosition - transform.localScale / 2f, transform.localScale);
    }

    public void Init (BackgroundLayerDiscreteMulti option)
    {
        // Init clears multiOption, so the group is set after it.
        Init();
        multiOption = option;
    }

    public override void Run(float dt, float moveTarget)
    {
        UpdateAnchor();
        float delta = (moveTarget - lastMovePos) * layerInfo.scale;
        lastMovePos = moveTarget;
        transform.localPosition += delta * Vector3.left;
        // Respawns once the right edge passes the left side of the widest half-screen. The new x
        // is the current x plus a random offset between OffsetMin.x and OffsetMax.x.
        if (transform.localPosition.x + width / 2 < -gameCamera.GetMaxHalfScreenW())
        {
            Vector2 newPosition = new Vector2(transform.localPosition.x + UnityEngine.Random.Range(OffsetMin.x, OffsetMax.x), UnityEngine.Random.Range(OffsetMin.y, OffsetMax.y));
            if (multiOption != null)
            {
                newPosition = multiOption.GetValidPosition(this, newPosition, transform.localScale);
            }
            transform.localPosition = new Vector3(newPosition.x, newPosition.y , z);
        }
    }
}
