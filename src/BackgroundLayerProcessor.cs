/*
 * Anchors a background layer to the camera's top or bottom edge and scrolls its material's main
 * texture by the camera x times the layer's scale. It also builds sensor bodies from
 * physicsObjectInfos. Init clears the camera, so SetCamera must follow it, and Run needs a camera
 * for anchored layers.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackgroundLayerProcessor : MonoBehaviour
{
    private const float BOUND_OFFSET = 0.5f;

    public Background.PhysicsObjectInfo[] physicsObjectInfos;
    public LayerInfo layerInfo;
    public int LevelOfDetailRequire;

    protected Material material;
    
    protected Vector2 size;

    protected Vector2 layerSize;
    protected float layerOffsetUs;

    protected GameCamera gameCamera;

    protected virtual void UpdateAnchor()
    {
        VerticalAnchor anchor = layerInfo.verticalAnchor;
        if (anchor == VerticalAnchor.TOP)
        {
            // Keeps the layer's top edge BOUND_OFFSET above the camera's top bound; the bottom
            // case mirrors this. Other anchors leave y alone.
            transform.localPosition = new Vector3(transform.localPosition.x, gameCamera.GetTopBound() - layerSize.y / 2f + BOUND_OFFSET, transform.localPosition.z);
        }
        else if (anchor == VerticalAnchor.BOTTOM)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, gameCamera.GetBottomBound() + layerSize.y / 2f - BOUND_OFFSET, transform.localPosition.z);
        }
    }

    public virtual void SetCamera(GameCamera camera)
    {
        gameCamera = camera;
        UpdateAnchor();
    }

    public void AddPhysicObjects(ref List<Background.PhysicsObject> physicsObjects)
    {
        int numPhysicObjects = physicsObjectInfos.Length;
        if (numPhysicObjects > 0)
        {
            for (int i = 0; i < numPhysicObjects; ++i)
            {
                // Each body is a box from min to max, placed at the layer's local position, free
                // of gravity, a sensor and disabled. Background.Run later moves and enables it.
                RALNELIO.Body obj = Game.Instance.GetBody();
                obj.Setup();

                RALNELIO.Shape shape = Game.Instance.GetShape();
                shape.SetupBox(physicsObjectInfos[i].min, physicsObjectInfos[i].max, 0);

                obj.AddShape(shape);
                obj.Init(transform.localPosition);
                obj.SetGravityScale(0);

                obj.SetCategory(512);
                obj.SetMask(6);
                obj.SetSensor(true);
                obj.SetEnabled(false);
                obj.SetStatic(false);

                Background.PhysicsObject po = new Background.PhysicsObject();
                po.body = obj;
                po.transform = physicsObjectInfos[i].transform;
                po.name = physicsObjectInfos[i].name;
                physicsObjects.Add(po);
            }
        }
    }

    public virtual void Init()
    {
        MeshRenderer renderer = GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            material = renderer.material;
        } else 
        {
            material = null;
        }
        // The layer's scale serves as its size, so one texture repeat spans layerSize.x.
        layerSize = transform.localScale;
        layerOffsetUs = 0;

        gameCamera = null;
    }

    public virtual void Run(float dt, float moveTarget)
    {
        UpdateAnchor();
        // The offset is the fraction of a width scrolled: moveTarget 25, scale 0.4 and width 4
        // give 10 % 4 = 2, so 0.5. C# % keeps the dividend's sign, so negative positions give
        // offsets in (-1, 0].
        layerOffsetUs = moveTarget * layerInfo.scale % layerSize.x / layerSize.x;
        if (material != null)
        {
            material.SetTextureOffset("_MainTex", Vector2.right * layerOffsetUs);
        }
    }

    public virtual void Reset()
    {
        layerOffsetUs = 0;
    }
}
