/*
 * Groups discrete layers and passes Init, Reset, camera and Run on to each one. It also places
 * respawned members so their bounds don't overlap.
 */
using UnityEngine;

public class BackgroundLayerDiscreteMulti : BackgroundLayerProcessor
{
    public BackgroundLayerDiscrete[] Layers;

    public override void Init()
    {
        foreach (BackgroundLayerDiscrete layer in Layers)
        {
            layer.Init(this);
        }
    }

    public override void Reset()
    {
        base.Reset();
        foreach (BackgroundLayerDiscrete layer in Layers)
        {
            layer.Reset();
        }
    }

    public override void SetCamera(GameCamera camera)
    {
        foreach (BackgroundLayerDiscrete layer in Layers)
        {
            layer.SetCamera(camera);
        }
    }

    public override void Run(float dt, float moveTarget)
    {
        foreach (BackgroundLayerDiscrete layer in Layers)
        {
            layer.Run(dt, moveTarget);
        }
    }

    /// <summary>
    /// Returns pos unchanged when no sibling overlaps the candidate bounds.
    /// </summary>
    public virtual Vector2 GetValidPosition(BackgroundLayerDiscrete layer, Vector2 pos, Vector2 size)
    {
        Rect newBound = new Rect(pos - size / 2f, size);

        bool isClear = false;
        while (!isClear)
        {
            isClear = true;
            foreach (BackgroundLayerDiscrete other in Layers)
            {
                if (layer == other)
                {
                    continue;
                }
                Rect bound = other.GetBound();
                if (newBound.Overlaps(bound))
                {
                    // On overlap the candidate moves just right of that sibling with a one-unit
                    // gap, y stays pos.y, and the scan restarts. A sibling centred at 10 and 4
                    // wide pushes a 2-wide candidate to centre 14.
                    newBound = new Rect(new Vector2(bound.center.x + newBound.width/2f + bound.width/2f + 1, pos.y) - size / 2f, size);
                    isClear = false;
                    break;
                }
            }
        }
        return newBound.center;
    }
}
