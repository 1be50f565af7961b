/*
 * Base for pooled objects placed in a level, pairing a Unity GameObject with an optional RALNELIO
 * body. A pool creates and Resets instances. Init then loads definition and section properties,
 * builds the body, attaches the GameObject and finally calls PostInit. Each step, Run saves the
 * old position, PostRun reads the body's new position and bounds, and SyncPosition interpolates
 * the transform between them. A notice arrow can track objects beyond the right screen edge;
 * MarkUnspawn flags an object, and Unspawn frees its body, GameObject and links.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelObject
{
    /// <summary>
    /// COUNT equals the number of entries above it, since enum values number from zero in order.
    /// </summary>
    public enum PoolType
    {
        // START - PoolType entry !! DO NOT REMOVE THIS COMMENT !!
        LEVEL_OBJECT,
        FALLING_PLATFORM,
        GUN_BULLET,
        AIR_STRIKE_BOMB,
        LASER_BEAM,
        NET,
        EXPLOSION,
        MEDAL,
        ROCK,
        ELECTRIC_ROD,
        ALIEN,
        BOMBER_ENEMY,
        DIGGER_ENEMY,
        JUMPER_ENEMY,
        HOPPER_ENEMY,
        HANGER_ENEMY,
        BIKER_ENEMY,
        UFO_PATROL_ENEMY,
        NET_THROWER_ENEMY,
        HAMMER_SWINGER_ENEMY,
        BULLET_EATER,
        SPIDER,
        MINE,
        BARREL,
        WHEEL,
        CAGE,
        TELEPORTER,
        ROCKET,
        HIDDEN_BOX,
        MAGNET,
        SHIELD,
        MEDAL_MULTIPLIER,
        DAMAGE_MULTIPLIER,
        ROCKET_BOOSTER,
        AIR_STRIKE_CALLER,
        FRENZY_BOOSTER,
        UNUSED_1,

        COMMANDO,
        JEDI,
        KILL_BILL,
        ROBO_COP,
        AGENT,
        SPARTAN_WARRIOR,

        WHEEL_STATIC,
        BBB_FIRE,
        BBB_LIGHTNING,
        BBB_EARTH,
        
        ADUDU,
        PIRATE,
        FANG,
        YAYA,
        YING,
        
        MEGA_PROBE,
        MULTI_MONSTER,
        FANG_DRAGON,
        PROBE,
        YAYA_PUNCH,
        FLAMETHROWER,
        YING_AFTER_IMAGE,
        YING_PUNCH,

        COUNT // DO NOT REMOVE THIS!!
        // END - PoolType entry !! DO NOT REMOVE THIS COMMENT !!
    }

    protected GameObject gameObject;
    protected Transform transform;

    protected AnimationExtraInfo animationExtraInfo;

    protected RALNELIO.Body body;
    protected bool useCCD;

    protected Dictionary<string, string> properties;

    protected string name;

    protected PrefabPoolObject prefabPoolObject;

    protected bool isEnabled;
    protected bool isStatic;
    protected bool needUnspawn;
    /// <summary>
    /// Invoked once, from the first MarkUnspawn after a Reset.
    /// </summary>
    private Action<LevelObject> markUnspawnCallback;

    protected bool shouldUnspawnOOB;

    /// <summary>
    /// While true, SyncPosition still computes displayPosition but leaves the transform where it
    /// is.
    /// </summary>
    protected bool lockDisplay;

    protected Vector2 position;
    /// <summary>
    /// Position at the start of the current step; SyncPosition interpolates from it to position.
    /// </summary>
    protected Vector2 oldPosition;
    protected float rotation;
    protected Vector2 scale;

    /// <summary>
    /// Object-space bounds, turned into the world-space minBound and maxBound by UpdateBound.
    /// </summary>
    protected Vector2 objectMinBound;
    protected Vector2 objectMaxBound;

    protected Vector2 minBound;
    protected Vector2 maxBound;

    /// <summary>
    /// Edges of the body's box relative to position, captured once when the body is set.
    /// </summary>
    protected float leftOffset;
    protected float rightOffset;
    protected float topOffset;
    protected float bottomOffset;

    protected Vector2 centerOffset;

    protected Vector2 displayPosition;
    
    protected NoticeArrow arrow;

    private LinkManagerItem<LevelObject> linkItem;

    public LevelObject()
    {
        gameObject = null;
        transform = null;
        
        // Created once and cleared by Reset, so a pooled instance keeps reusing it unless
        // SetLinkItem replaces it.
        linkItem = new LinkManagerItem<LevelObject>(null);

        properties = new Dictionary<string, string>();
    }

    /// <summary>
    /// Returns the instance to its pooled defaults; LevelObjectPool calls it on creation and on
    /// return. Subclasses call base first, then reset their own fields.
    /// </summary>
    public virtual void Reset()
    {
        isStatic = true;

        animationExtraInfo = null;

        gameObject = null;
        transform = null;

        prefabPoolObject = null;

        body = null;
        useCCD = false;

        arrow = null;

        needUnspawn = false;
        markUnspawnCallback = null;

        isEnabled = true;

        // Out-of-bounds unspawning is on by default; LaserBeam switches it off.
        shouldUnspawnOOB = true;

        lockDisplay = false;

        linkItem.Reset();
        properties.Clear();
    }

    public void SetLinkItem(LinkManagerItem<LevelObject> linkItem)
    {
        this.linkItem = linkItem;
    }

    public void AddLink(LinkedListNode<LevelObject> link)
    {
        linkItem.AddLink(link);
    }

    public void RemoveLink(LinkedListNode<LevelObject> link)
    {
        linkItem.RemoveLink(link);
    }

    public void SetParent(Transform parent)
    {
        transform.SetParent(parent);
    }

    public bool ShouldUnspawnOOB()
    {
        return shouldUnspawnOOB;
    }

    protected void SpawnNoticeArrow(string prefabName, float maxDisplayDistance = Game.NOTICE_ARROW_MAX_DISTANCE)
    {
        // One arrow per object; later calls are ignored until DestroyArrow clears it.
        if (arrow != null)
        {
            return;
        }
        
        var arrowTransform = Game.Instance.AddCameraRightBoundArrow(prefabName);
        arrow = new NoticeArrow(arrowTransform, position.x);
        // Starts hidden; PostUpdate decides visibility from the object's distance past the screen
        // edge.
        arrow.SetVisible(false);
        arrow.SetMaxDisplayDistance(maxDisplayDistance);
    }

    protected virtual void SetGameObject(GameObject gameObject)
    {
        this.gameObject = gameObject;
        name = gameObject.name;
        transform = gameObject.transform;
    }
    
    public virtual void SwapGameObject(GameObject nextGameObject)
    {
        // The replacement takes the old name, parent, active state and local transform before the
        // old GameObject is destroyed.
        nextGameObject.name = name;
        
        var nextTransform = nextGameObject.transform;
        nextTransform.SetParent(transform.parent);
        
        nextGameObject.SetActive(gameObject.activeSelf);
        nextTransform.localPosition = transform.localPosition;
        nextTransform.localRotation = transform.localRotation;
        nextTransform.localScale = transform.localScale;
        
        GameObject.Destroy(gameObject);
        
        gameObject = nextGameObject;
        transform = nextTransform;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public string GetName()
    {
        return name;
    }

    public void SetEnabled(bool value)
    {
        isEnabled = value;
    }

    public bool IsEnabled()
    {
        return isEnabled;
    }

    public void SetLockDisplay(bool value)
    {
        if (lockDisplay != value)
        {
            lockDisplay = value;
            // Unlocking snaps the transform to the latest interpolated position.
            if (!lockDisplay)
            {
                transform.localPosition = displayPosition;
            }
        }
    }

    protected void SetBody(RALNELIO.Body body)
    {
        this.body = body;
        if (body != null)
        {
            // SetupBody runs before the body is added to the game and before its AABB is read, so
            // subclass settings are already applied.
            SetupBody();

            Game.Instance.AddBody(body);

            var aabb = body.GetAABB();
            // Example: at position (10, 2) with a box from (9, 1) to (11, 5), left is -1, right 1,
            // top 3 and bottom -1, giving a center offset of (0, 1), a width of 2 and a height of
            // 4.
            leftOffset = aabb.min.x - position.x;
            rightOffset = aabb.max.x - position.x;
            topOffset = aabb.max.y - position.y;
            bottomOffset = aabb.min.y - position.y;

            centerOffset = new Vector2((leftOffset + rightOffset) / 2, (topOffset + bottomOffset) / 2);
        }
    }

    protected virtual void SetupBody()
    {
        // rotation is already in radians; Init converted it from degrees.
        body.Init(position, rotation, scale);
        body.SetUserData(this);
        body.SetUseCCD(useCCD);
        // Defaults that subclasses overwrite after calling base.
        body.SetCategory(1);
        body.SetMask(62);
    }
    
    public virtual void SyncPosition(float ratio = 1)
    {
        // A ratio of 0 shows the position from the start of the step and 1 the current one.
        displayPosition = Vector2.Lerp(oldPosition, position, ratio); 
        if (!lockDisplay)
        {
            transform.localPosition = displayPosition;
        }
    }

    public Vector2 GetCenterOffset()
    {
        return centerOffset;
    }

    public float GetTopOffset()
    {
        return topOffset;
    }

    public float GetBottomOffset()
    {
        return bottomOffset;
    }

    public float GetLeftOffset()
    {
        return leftOffset;
    }

    public float GetRightOffset()
    {
        return rightOffset;
    }

    public float GetHeight()
    {
        return topOffset - bottomOffset;
    }

    public float GetWidth()
    {
        return rightOffset - leftOffset;
    }

    public void Move(Vector2 position)
    {
        // Keeps oldPosition, so the display still interpolates toward the new spot.
        this.position = position;
        body.SetPosition(position);
    }

    public void SetPosition(Vector2 position)
    {
        // Re-initialises the body and sets oldPosition too, so the object jumps there with no
        // interpolation.
        body.Init(position);
        this.position = position;
        oldPosition = position;
        
        SyncPosition();
    }

    public Vector2 GetPosition()
    {
        return position;
    }

    public Vector2 GetCenterPosition()
    {
        return position + centerOffset;
    }

    public Vector2 GetDisplayPosition()
    {
        return displayPosition;
    }
    
    public Vector2 GetVelocity()
    {
        return body.GetVelocity();
    }

    public void SetVelocity(Vector2 velocity)
    {
        body.SetVelocity(velocity);
    }

    public float GetMass()
    {
        return body.GetMass();
    }

    private void UpdateBound()
    {
        // With a body, the body's own transform is applied to the object bounds; without one they
        // are only offset by position.
        if (body != null)
        {
            minBound = objectMinBound;
            maxBound = objectMaxBound;
            body.TransformBound(ref minBound, ref maxBound);
        }
        else
        {
            minBound = objectMinBound + position;
            maxBound = objectMaxBound + position;
        }
    }

    public Vector2 GetMinBound()
    {
        return minBound;
    }

    public Vector2 GetMaxBound()
    {
        return maxBound;
    }

    public virtual void Run(float dt)
    {
        // Saved before PostRun reads the moved body, so SyncPosition can interpolate across the
        // step.
        oldPosition = position;
    }

    public virtual void PostRun(float dt)
    {
        // Reads the body unconditionally, so any object that runs this needs a body.
        position = body.GetPosition();
        UpdateBound();
    }

    public virtual void Update(float dt)
    {

    }

    public virtual void PostUpdate()
    {
        if (arrow != null)
        {
            var screenRight = Game.Instance.GetScreenRight();
            // How far the object's left edge lies past the screen's right edge. With screenRight
            // 20, display x 30 and leftOffset -1 it is 9, and the arrow shows only if 9 is under
            // its maximum distance.
            var noticeDistance = leftOffset + displayPosition.x - screenRight;
            if (noticeDistance > 0)
            {
                arrow.UpdateDisplayY(displayPosition.y + (topOffset + bottomOffset) * 0.5f);
                arrow.SetVisible(noticeDistance < arrow.GetMaxDisplayDistance());
            }
            else
            {
                // Once the object reaches the screen the arrow is removed, and only a new
                // SpawnNoticeArrow call creates another.
                DestroyArrow();
            }
        }
    }

    protected void DestroyArrow()
    {
        if (arrow != null)
        {
            arrow.Unspawn();
            arrow = null;
        }
    }

    public virtual void InitSectionProperties(string[] properties)
    {

    }

    protected string GetObjectProperty(string key)
    {
        // A missing key makes the dictionary indexer throw KeyNotFoundException.
        return properties[key];
    }

    protected int GetObjectPropertyAsInt(string key)
    {
        return int.Parse(properties[key]);
    }

    protected float GetObjectPropertyAsFloat(string key)
    {
        return float.Parse(properties[key], System.Globalization.CultureInfo.InvariantCulture);
    }

    protected Color GetObjectPropertyAsColor(string key)
    {
        // Expects "r,g,b" or "r,g,b,a" with channels from 0 to 255; "255,128,0" gives about (1,
        // 0.5, 0) with alpha 1.
        var str = properties[key].Split(',');

        float r = float.Parse(str[0], System.Globalization.CultureInfo.InvariantCulture) / 255f;
        float g = float.Parse(str[1], System.Globalization.CultureInfo.InvariantCulture) / 255f;
        float b = float.Parse(str[2], System.Globalization.CultureInfo.InvariantCulture) / 255f;

        if (str.Length > 3)
        {
            float a = float.Parse(str[3], System.Globalization.CultureInfo.InvariantCulture) / 255f;
            return new Color(r,g,b,a);
        }
        else
        {
            return new Color(r,g,b);
        }
    }
    
    protected string[] GetObjectPropertyAsStringArray(string key)
    {
        return properties[key].Split(',');
    }

    protected virtual void InitObjectDef(ObjectDef objectDef)
    {
        useCCD = objectDef.useCCD;

        EntryDef[] entries = objectDef.properties;

        if (entries != null)
        {
            int count = entries.Length;
            for (int i = 0; i < count; i++)
            {
                // Dictionary.Add throws on a duplicate key; Reset clears the dictionary, so a
                // reused instance starts empty.
                properties.Add(entries[i].key, entries[i].value);
            }
        }
    }

    protected virtual void CreateBody(ObjectDef objectDef)
    {
        var shapeObjects = objectDef.shapes;
        int shapeObjectCount = shapeObjects.Length;
        // With no shapes the object stays without a body, as Reset left it.
        if (shapeObjectCount > 0)
        {
            RALNELIO.Body body = Game.Instance.GetBody();
            body.Setup();
            for (int i = 0; i < shapeObjectCount; i++)
            {
                ShapeDef shapeObj = shapeObjects[i];
                RALNELIO.Shape shape = CreateShape(shapeObj);
                body.AddShape(shape);
            }
            SetBody(body);
        }
    }

    public virtual void InitAnimationExtraInfo(AnimationExtraInfo animationExtraInfo)
    {
        this.animationExtraInfo = animationExtraInfo;
    }

    protected virtual void PostInit()
    {
    }

    public virtual void Init(GameObject gameObject, ObjectDef objectDef, Vector2 origMinBound, Vector2 origMaxBound, Vector2 initPosition, float initRotation, Vector2 initScale, int layer, string[] properties = null)
    {
        objectMinBound = origMinBound;
        objectMaxBound = origMaxBound;

        // Position is set before CreateBody because SetupBody and SetBody use it for the body's
        // placement and offsets.
        oldPosition = position = initPosition;
        displayPosition = position;
        // The body gets radians, while the transform below receives the original degrees.
        rotation = initRotation * Mathf.Deg2Rad;
        scale = initScale;

        if (objectDef != null)
        {
            InitObjectDef(objectDef);
        }

        // Section properties come after the definition so they can adjust its values, and both
        // come before CreateBody so SetupBody sees them.
        if (properties != null)
        {
            InitSectionProperties(properties);
        }

        if (objectDef != null)
        {
            CreateBody(objectDef);
        }

        SetGameObject(gameObject);

        // layer becomes the z coordinate.
        transform.localPosition = new Vector3(initPosition.x, initPosition.y, layer);
        transform.localEulerAngles = new Vector3(0, 0, initRotation);
        transform.localScale = new Vector3(initScale.x, initScale.y, 1);

        animationExtraInfo = null;

        UpdateBound();

        // PostInit runs last, when body, transform and bounds are all ready.
        PostInit();
    }

    public GameObject DetachGameObject()
    {
        // Clearing the references means a later Unspawn neither destroys nor returns the detached
        // GameObject.
        GameObject detachObj = gameObject;
        gameObject = null;
        transform = null;
        return detachObj;
    }

    public virtual void Unspawn()
    {
        DestroyArrow();

        if (body != null)
        {
            Game.Instance.RemoveBody(body);
            body = null;
        }

        if (gameObject != null)
        {
            // Pooled GameObjects go back to their pool; others are destroyed.
            if (prefabPoolObject == null)
            {
                GameObject.Destroy(gameObject);
            }
            else
            {
                prefabPoolObject.Return();
                prefabPoolObject = null;
            }
        }

        linkItem.ClearLinks();
        gameObject = null;
        transform = null;
    }

    public void SetMarkUnspawnCallback(Action<LevelObject> callback)
    {
        markUnspawnCallback = callback;
    }
    
    public virtual void MarkUnspawn()
    {
        // Repeat calls do nothing until Reset clears needUnspawn, so the callback fires once.
        if (!needUnspawn)
        {
            needUnspawn = true;

            if (markUnspawnCallback != null)
            {
                markUnspawnCallback(this);
            }
        }
    }

    public bool NeedUnspawn()
    {
        return needUnspawn;
    }

    public bool CollideRect(Vector2 min, Vector2 max)
    {
        return body.CollideRect(min, max);
    }

    public bool CollideCircle(Vector2 center, float radius)
    {
        return body.CollideCircle(center, radius);
    }

    protected virtual RALNELIO.Shape CreateShape(ShapeDef shapeDef)
    {
        // Shape types not handled below return null.
        RALNELIO.Shape shape = null;

        ShapeDef.ShapeType shapeType = shapeDef.GetShapeType();
        if (shapeType == ShapeDef.ShapeType.POLYGON)
        {
            PolygonDef polyDef = shapeDef as PolygonDef;
            shape = Game.Instance.GetShape();
            shape.SetupPoly(polyDef.points, polyDef.radius);
        }
        else if (shapeType == ShapeDef.ShapeType.CIRCLE)
        {
            CircleDef circleDef = shapeDef as CircleDef;
            shape = Game.Instance.GetShape();
            shape.SetupCircle(circleDef.center, circleDef.radius);
        }
        else if (shapeType == ShapeDef.ShapeType.EDGE)
        {
            EdgeDef edgeDef = shapeDef as EdgeDef;
            shape = Game.Instance.GetShape();
            shape.SetupLine(edgeDef.p0, edgeDef.p1, edgeDef.isOneWay);
        }
        else if (shapeType == ShapeDef.ShapeType.CAPSULE)
        {
            CapsuleDef capsuleDef = shapeDef as CapsuleDef;
            shape = Game.Instance.GetShape();
            shape.SetupCapsule(capsuleDef.p0, capsuleDef.p1, capsuleDef.radius);
        }
        else if (shapeType == ShapeDef.ShapeType.BOX)
        {
            BoxDef boxDef = shapeDef as BoxDef;
            shape = Game.Instance.GetShape();
            shape.SetupBox(boxDef.min, boxDef.max, boxDef.radius);
        }

        return shape;
    }

    public void SetPrefabPoolObject(PrefabPoolObject prefabPoolObject)
    {
        this.prefabPoolObject = prefabPoolObject;
    }

    public PrefabPoolObject GetPrefabPoolObject()
    {
        return prefabPoolObject;
    }

    public bool IsStatic()
    {
        return isStatic;
    }

    public virtual bool CallEvent(string name)
    {
        // By default the base object handles no events and takes no hits.
        return false;
    }

    public virtual bool GetHit(int damage, RALNELIO.CollisionInfo info)
    {
        return false;
    }
}
