/*
 * A player character whose attack fires bullets from a GunPoint node. UpdateAttackControl requests
 * the "Shoot" attack when the fire cooldown has expired and either an enemy lies on a ray ahead or
 * triple-bullet mode is on. The bullet itself is spawned when the animation raises a "Shoot"
 * event, which also restarts the cooldown and flashes the nozzle. A type 0 dash turns on
 * triple-bullet mode until it ends. The aim wobbles up and down along a sine of gunShakePhase.
 */
using System.Collections.Generic;
using UnityEngine;

public class Commando : Player
{
    private const float TRIPLE_BULLET_ANGLE = 25.0f;

    // bullet
    private bool            hasTripleBullet;
    /// <summary>
    /// Counts down to zero. SpawnBullet sets it to fireDelay, so the cooldown starts when the
    /// bullet appears, not when the attack is requested.
    /// </summary>
    private float           fireTimer;

    private string          bulletPath;
    private float           fireRange;
    private float           fireDelay;
    private float           gunShakeAngle;
    private float           gunShakePhase;

    private Vector2         gunLineDetectOffset;

    private Transform       gunPointNode;
    private GameObject      nozzleObject;

    public Commando()
    {
        // Start of the enemy detection ray relative to position: 1.8 ahead in the facing direction
        // and 1.0 up.
        gunLineDetectOffset = new Vector2(1.8f, 1.0f);
    }

    public override void Reset()
    {
        base.Reset();

        // ability
        hasTripleBullet = false;

        // animation related
        gunShakePhase = 0.0f;

        gunPointNode = null;
        nozzleObject = null;
    }

    protected override void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos, Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping)
    {
        base.PopulateAttackClipInfos(ref clipInfos, clipExtraInfoMapping);

        AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Shoot");
    }

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);

        bulletPath = GetObjectProperty("BulletPath");

        gunShakeAngle = GetObjectPropertyAsFloat("GunShakeAngle");
        fireDelay = GetObjectPropertyAsFloat("FireDelay");
        fireRange = GetObjectPropertyAsFloat("FireRange");
    }

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);

        // Unspawn destroys the flash object spawned here under GunPoint.
        gunPointNode = GameUtility.RecursiveFindChild(transform, "GunPoint");

        // nozzle
        nozzleObject = ObjectSpawner.Instance.SpawnGameObject("Nozzle_Flash", gunPointNode);
        nozzleObject.transform.localPosition = Vector3.zero;
        nozzleObject.transform.localRotation = Quaternion.identity;
        nozzleObject.transform.localScale = Vector3.one;
    }

    override public void Unspawn()
    {
        base.Unspawn();

        if (nozzleObject != null)
        {
            ObjectSpawner.Instance.DestroyGameObject(nozzleObject);
            nozzleObject = null;
        }
    }

    protected override void StartReincarnateDrop()
    {
        base.StartReincarnateDrop();

        if (nozzleObject != null)
        {
            Animator animator = nozzleObject.GetComponent<Animator>();
            // A reincarnate drop also plays the muzzle flash animation, without spawning a bullet.
            animator.SetTrigger("Shoot");
        }
    }

    protected override bool ProcessAnimationEvent(string name, string parameter)
    {
        if (base.ProcessAnimationEvent(name, parameter))
        {
            return true;
        }

        if (name.Equals("Shoot"))
        {
            Shoot();
            return true;
        }

        return false;
    }

    private void Shoot()
    {
        SpawnBullet();

        PlaySFX(soundPack.shoot, SoundDefine.GroupName.PlayerShooting);

        if (nozzleObject != null)
        {
            Animator animator = nozzleObject.GetComponent<Animator>();
            animator.SetTrigger("Shoot");
        }
    }


	protected override bool CanAttackWhileDashing()
	{
		return true;
	}

    protected override void UpdateAttackControl(float dt)
    {
        fireTimer -= dt;

        if (fireTimer < 0)
        {
            fireTimer = 0;
        }

        // The phase advances 2π per second, one full wobble each second, and wraps to stay within
        // 0 to 2π.
        gunShakePhase += dt * (2.0f * Mathf.PI);
        gunShakePhase %= 2.0f * Mathf.PI;

        // NOTE: Avoiding fire new bullet before last cycle finished
        if (attackActionController.IsInTransition())
        {
            return;
        }

        // Firing waits while a non-zero clip plays unless canCancelAttack allows cutting it short,
        // and it never happens during a fast fall.
        if (attackActionController.GetCurrentClipId() > 0 && !canCancelAttack)
        {
            return;
        }

        if (isFastFalling)
        {
            return;
        }

        if (fireTimer <= 0)
        {
            if (hasTripleBullet || HasEnemiesInRange())
            {
                SetAttackName("Shoot", true);
            }
        }
    }

    private void SpawnBullet()
    {
        // World-space offset from the character's transform to the gun point; adding it to
        // position places the bullet at the muzzle.
        Vector2 fireOffset = (Vector2)(gunPointNode.position - transform.position);

        Vector2 center = position + fireOffset;

        LevelObject levelObject = ObjectSpawner.Instance.SpawnLevelObject(bulletPath, center);
        GunBullet gunBullet = levelObject as GunBullet;

        gunBullet.SetImpactSound(soundPack.impactWeaponHitObstacle);
        gunBullet.SetDamage(GetFinalDamage(attackDamage));
        gunBullet.SetRange(fireRange);

        // shake
        float angle = Mathf.Sin(gunShakePhase) * gunShakeAngle;
        // Example: gunShakeAngle 5 and phase π/2 give 5°. Facing left, this becomes (-0.996,
        // 0.087), aimed slightly upward.
        Vector2 dir = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad) * direction, Mathf.Sin(angle * Mathf.Deg2Rad));

        gunBullet.SetDirection(dir);

        if (hasTripleBullet)
        {
            // In triple mode every bullet, this one included, lives 3 seconds. The two side
            // bullets reuse dir passed through matrices set with +25° and -25°, and only their
            // impact sound, direction and lifetime are set here.
            gunBullet.SetLifeTime(3.0f);

            // angle
            Matrix3x3 transform = Matrix3x3.identity;

            transform.SetR(TRIPLE_BULLET_ANGLE * Mathf.Deg2Rad);

            levelObject = ObjectSpawner.Instance.SpawnLevelObject(bulletPath, center);
            gunBullet = levelObject as GunBullet;
            gunBullet.SetImpactSound(soundPack.impactWeaponHitObstacle);

            gunBullet.SetDirection(transform.MultiplyPoint(dir));
            gunBullet.SetLifeTime(3.0f);

            transform.SetR(-TRIPLE_BULLET_ANGLE * Mathf.Deg2Rad);

            levelObject = ObjectSpawner.Instance.SpawnLevelObject(bulletPath, center);
            gunBullet = levelObject as GunBullet;
            gunBullet.SetImpactSound(soundPack.impactWeaponHitObstacle);

            gunBullet.SetDirection(transform.MultiplyPoint(dir));
            gunBullet.SetLifeTime(3.0f);
        }

        fireTimer = fireDelay;
    }

    private bool HasEnemiesInRange()
    {
        RALNELIO.RayCastInfo rayCastInfo = new RALNELIO.RayCastInfo();

        rayCastInfo.fraction = 1.0f;

        // Layer mask passed to RayCast. A hit only counts if the struck body's category also
        // shares a bit with attackMask.
        int mask = 52;

        Vector2 rayStart = position + new Vector2(gunLineDetectOffset.x * direction, gunLineDetectOffset.y);
        // A horizontal ray fireRange long: at position (10,0), facing left with range 8, it runs
        // from (8.2,1) to (0.2,1).
        Vector2 rayEnd = rayStart + new Vector2(fireRange * direction, 0);

        if ((Game.Instance.RayCast(rayStart, rayEnd, mask, ref rayCastInfo) &&
                 (rayCastInfo.body.GetCategory() & attackMask) != 0))
        {
            return true;
        }

        return false;
    }

    public override void StartDash(float time, int type)
    {
        base.StartDash(time, type);

        if (dashType == 0)
        {
            // While this is set, UpdateAttackControl fires without needing a target in range.
            hasTripleBullet = true;
        }
    }

    protected override void EndDash()
    {
        base.EndDash();

        if (dashType == 0)
        {
            hasTripleBullet = false;
        }
    }
}
