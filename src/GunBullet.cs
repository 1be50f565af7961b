/*
 * Moves a bullet in a straight line: it grows from quarter size to full size, explodes when its
 * lifetime runs out, and damages what it touches. The object definition supplies speed, lifetime,
 * growth time and the explosion prefab; SetDirection then sets the velocity. Each Run step
 * advances the timer and rescales the physics shape, and SyncPosition blends the display scale
 * between the last two steps. Collision callbacks damage rockets, bullet walls or monsters and
 * explode the bullet unless it is set to go through.
 */
using UnityEngine;

public class GunBullet : LevelObject
{
    string explosionPath;
    Transform displayNode;

    int damage;
    float speed;
    float lifetime;
    float timer;
    bool goThrough;

    const float START_SIZE_SCALE = 0.25f;
    float currentScale;
    float lastScale;
    float baseRadius;
    /// <summary>
    /// Seconds taken to grow from START_SIZE_SCALE to full size. For example, with 0.1, a timer of
    /// 0.05 gives Lerp(0.25, 1, 0.5) = 0.625. With 0 or less, the bullet is full size from its
    /// first step.
    /// </summary>
    float fullSizeTime = 0.1f;

    SoundDefine.SoundInfo impactSound;

    public GunBullet() : base()
    {

    }

    public override void Reset()
    {
        base.Reset();
        isStatic = false;
        displayNode = null;
        isStatic = false;
        goThrough = false;
        damage = 1;
        currentScale = lastScale = 1;
        impactSound = default(SoundDefine.SoundInfo);
    }

    protected override void SetupBody()
    {
        base.SetupBody();
        body.SetCategory((uint)CollisionCategories.BULLET);
        body.SetMask((uint)CollisionCategories.USABLE_ROCKET | (uint)CollisionCategories.BULLET_WALL | (uint)CollisionCategories.MONSTER);
        body.SetStatic(false);
        body.SetGravityScale(0);
        body.SetMass(0.01f);
        body.SetCollisionNotifyCallback(CollisionCheck);
    }

    protected override void PostInit()
    {
        base.PostInit();
        // The shape's unscaled radius is recorded so that ScaleShape can always scale from it
        // rather than from an already-scaled value.
        baseRadius = body.GetShape(0).GetRadius();
        ScaleShape(currentScale);
        timer = 0;
    }

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);
        displayNode = transform.Find("Display");
        currentScale = START_SIZE_SCALE;
        lastScale = currentScale;
        displayNode.transform.localScale = currentScale * Vector3.one;
    }

    void ScaleShape(float scale)
    {
        body.SetScale(scale);
        body.GetShape(0).SetRadius(baseRadius * scale);
    }

    public void SetImpactSound(SoundDefine.SoundInfo soundInfo)
    {
        impactSound = soundInfo;
    }

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);

        explosionPath = GetObjectProperty("ExplosionPath");
        speed = GetObjectPropertyAsFloat("Speed");
        lifetime = GetObjectPropertyAsFloat("Lifetime");
        fullSizeTime = GetObjectPropertyAsFloat("FullSizeTime");
    }

    public void SetDamage(int damage)
    {
        this.damage = damage;
    }

    public int GetDamage()
    {
        return damage;
    }

    /// <summary>
    /// Going through turns the body into a sensor, and Hit then skips Explode, so the bullet
    /// damages each target it crosses and flies on.
    /// </summary>
    public void SetGoThrough(bool value)
    {
        if (value != goThrough)
        {
            goThrough = value;
            if (value)
                body.SetSensor(true);
            else
            {
                body.SetSensor(false);
            }
        }
    }

    public void SetRange(float range)
    {
        // Converts a distance into seconds of flight. Example: range 12 at speed 20 gives 0.6.
        // This reads speed, so it must run after InitObjectDef.
        this.lifetime = range / speed;
    }

    public void SetLifetime(float lifetime)
    {
        this.lifetime = lifetime;
    }

    public void SetDirection(Vector2 direction)
    {
        // The velocity is direction times speed, so a non-unit direction changes the speed. The
        // sprite is rotated to the travel angle, for example 90 degrees for (0, 1).
        body.SetVelocity(direction * speed);
        transform.localEulerAngles = Vector3.forward * Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
    }

    public void SetLifeTime(float t)
    {
        lifetime = t;
    }

    void Explode()
    {
        // The needUnspawn check stops a second explosion when lifetime expiry and a hit, or
        // several hits, land in the same step.
        if (needUnspawn)
            return;

        MarkUnspawn();

        if (!string.IsNullOrEmpty(explosionPath))
        {
            GameObject explosion = ObjectSpawner.Instance.SpawnGameObject(explosionPath, null);
            explosion.transform.localPosition = position;
        }
    }

    public override void Run(float dt)
    {

        base.Run(dt);
        timer += dt;
        if (timer >= lifetime)
        {
            Explode();
        }

        // The previous scale is kept so that SyncPosition can interpolate between steps, and so
        // the shape is only resized while the scale still changes.
        lastScale = currentScale;

        if (timer < fullSizeTime)
        {
            currentScale = Mathf.Lerp(START_SIZE_SCALE, 1, timer / fullSizeTime);
        }
        else
        {
            currentScale = 1;
        }

        if (currentScale != lastScale)
        {
            ScaleShape(currentScale);
        }
    }

    public override void SyncPosition(float ratio = 1)
    {
        base.SyncPosition(ratio);
        displayNode.transform.localScale = Mathf.Lerp(lastScale, currentScale, ratio) * Vector3.one;
    }

    void Hit()
    {
        if (!goThrough)
            Explode();
    }

    void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        // Contacts whose existingTime is above zero are ignored, so each contact acts only when
        // that value is zero.
        if (info.existingTime > 0)
            return;

        int c = info.other.GetCategory();
        if (((c) & ((uint)CollisionCategories.USABLE_ROCKET | (uint)CollisionCategories.BULLET_WALL)) != 0)
        {
            LevelObject obj = info.other.GetUserData() as LevelObject;
            if (obj != null)
            {
                obj.GetHit(damage, info);
            }
            // The impact sound plays only for rocket and bullet-wall hits, and only when a sound
            // has been set through SetImpactSound.
            if (!string.IsNullOrEmpty(impactSound.name))
                SoundMgr.Instance.PlaySFX(impactSound, SoundDefine.GroupName.WeaponHitObstacle, false, false);
            Hit();
        }
        else if (c == CollisionCategories.MONSTER)
        {
            Character obj = info.other.GetUserData() as Character;
            if (obj != null)
            {
                obj.GetHit(damage, info);
            }
            Hit();
        }
    }
}
