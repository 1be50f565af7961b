/*
 * A player character that shoots bullets from two gun nodes, and fires a laser beam while dashing.
 * Attack control starts the Shoot animation when the cooldown has run out and a ray finds a
 * target. Each Shoot event from that animation then spawns a bullet from the gun whose index the
 * event carries. During a dash, a timer spawns a new laser each period, and PostRun keeps the
 * current beam following the body. Gun nodes, nozzle flashes and the laser node are found or
 * spawned when the GameObject is set, and released on unspawn or reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using RALNELIO;

public class RoboCop : Player
{
    /// <summary>
    /// Seconds between lasers during a dash. StartDash sets the timer LASER_OFFSET_TIME short of
    /// this value, so the first laser comes 0.05 s into the dash.
    /// </summary>
    private const float LASER_PERIOD = 1.5f;
    private const float LASER_OFFSET_TIME = 0.05f;

    private float laserTimer = 0;

    /// <summary>
    /// Index 0 is the right gun and index 1 the left. Animation event parameters select between
    /// them.
    /// </summary>
    private Transform[] gunPointNodes = new Transform[2];
    private GameObject[] nozzleObjects = new GameObject[2];

    private float fireTimer = 0;

    private string bulletPath;
    private float fireRange;
    private float fireDelay;
    private Vector2 gunLineDetectOffset = new Vector2(0.8f, 0.6f);

    private LaserBeam laserBeam;
    private Transform laserPointNode;

    public override void Reset()
    {
        base.Reset();
        // The references are cleared so that SetGameObject looks them up again.
        gunPointNodes[0] = null;
        gunPointNodes[1] = null;
        nozzleObjects[0] = null;
        nozzleObjects[1] = null;
        laserBeam = null;
        laserPointNode = null;
    }

    protected override void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos, Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping)
    {
        base.PopulateAttackClipInfos(ref clipInfos, clipExtraInfoMapping);
        AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Shoot");
    }

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);

        gunPointNodes[0] = GameUtility.RecursiveFindChild(transform, "GunPointRight");
        gunPointNodes[1] = GameUtility.RecursiveFindChild(transform, "GunPointLeft");
        // Each gun gets its own nozzle flash, parented to the gun node and given a zeroed local
        // transform so it sits on the muzzle.
        nozzleObjects[0] = ObjectSpawner.Instance.SpawnGameObject("Nozzle_Flash_Robocop", gunPointNodes[0]);
        nozzleObjects[0].transform.localPosition = Vector3.zero;
        nozzleObjects[0].transform.localRotation = Quaternion.identity;
        nozzleObjects[0].transform.localScale = Vector3.one;
        
        nozzleObjects[1] = ObjectSpawner.Instance.SpawnGameObject("Nozzle_Flash_Robocop", gunPointNodes[1]);
        nozzleObjects[1].transform.localPosition = Vector3.zero;
        nozzleObjects[1].transform.localRotation = Quaternion.identity;
        nozzleObjects[1].transform.localScale = Vector3.one;
        
        laserPointNode = GameUtility.RecursiveFindChild(transform, "LaserPoint");
    }

    public override void Unspawn()
    {
        base.Unspawn();
        if (nozzleObjects[0] != null)
        {
            ObjectSpawner.Instance.DestroyGameObject(nozzleObjects[0]);
            ObjectSpawner.Instance.DestroyGameObject(nozzleObjects[1]);
            nozzleObjects[0] = null;
            nozzleObjects[1] = null;
        }
        if (laserBeam != null)
        {
            laserBeam.MarkUnspawn();
            laserBeam = null;
        }
    }

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);

        bulletPath = GetObjectProperty("BulletPath");
        fireDelay = GetObjectPropertyAsFloat("FireDelay");
        fireRange = GetObjectPropertyAsFloat("FireRange");
    }

    protected override void UpdateAttackControl(float dt)
    {
        // While dashing, only the laser fires. The modulo keeps the leftover time: for example,
        // 1.4 s plus a 0.2 s frame gives 1.6, which fires and leaves 0.1.
        if (state == State.DASH)
        {
            laserTimer += dt;
            if (laserTimer >= LASER_PERIOD)
            {
                laserTimer %= LASER_PERIOD;
                ShootLaser();
            }
            return;
        }

        // The cooldown counts down and stops at zero. SpawnBullet sets it back to fireDelay.
        fireTimer -= dt;
        if (fireTimer < 0)
        {
            fireTimer = 0;
        }

        if (attackActionController.IsInTransition())
        {
            return;
        }

        // A new shot waits for a running attack clip unless that clip can be cancelled. No shot is
        // started during a fast fall.
        if (attackActionController.GetCurrentClipId() > 0 && !canCancelAttack)
        {
            return;
        }

        if (isFastFalling)
        {
            return;
        }

        if (fireTimer <= 0 && HasEnemiesInRange())
        {
            SetAttackName("Shoot", true);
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
            // The event parameter is the gun index as text. int.Parse throws if it is not an
            // integer.
            Shoot(int.Parse(parameter));
            return true;
        }

        return false;
    }

    protected override bool CanAttackWhileDashing()
    {
        return true;
    }

    private void ShootLaser()
    {
        SpawnLaserBeam();
    }

    private void Shoot(int id)
    {
        SpawnBullet(id);
        PlaySFX(soundPack.shoot, SoundDefine.GroupName.PlayerShooting);
    }

    private void SpawnBullet(int id)
    {
        // The gun node's offset from the transform is added to the object's position, so the
        // bullet starts at that muzzle.
        Vector2 offset = (Vector2)(gunPointNodes[id].position - transform.position);

        Vector2 pos = offset + position;
        LevelObject levelObj = ObjectSpawner.Instance.SpawnLevelObject(bulletPath, pos);
        GunBullet obj = levelObj as GunBullet;
        obj.SetImpactSound(soundPack.impactWeaponHitObstacle);
        obj.SetDamage(GetFinalDamage(attackDamage));
        obj.SetDirection(Vector2.right * direction);
        obj.SetRange(fireRange);
        if (nozzleObjects[id] != null)
        {
            nozzleObjects[id].GetComponent<Animator>().SetTrigger("Shoot");
        }
        fireTimer = fireDelay;
    }

    private bool HasEnemiesInRange()
    {
        // The ray runs horizontally for fireRange units in the facing direction. It starts 0.8
        // ahead and 0.6 above the position, so facing left with a range of 10 it runs from x-0.8
        // to x-10.8. It succeeds only if the body it reports shares a category bit with
        // attackMask.
        RayCastInfo resultInfo = new RayCastInfo();
        resultInfo.fraction = 1.0f;
        int detectMask = 52;
        Vector2 startPos = position + new Vector2(gunLineDetectOffset.x * direction, gunLineDetectOffset.y);
        Vector2 endPos = startPos + new Vector2(fireRange * direction, 0);
        if (Game.Instance.RayCast(startPos, endPos, detectMask, ref resultInfo))
        {
            if ((resultInfo.body.GetCategory() & attackMask) != 0)
            {
                return true;
            }
        }
        return false;
    }

    public override void PostRun(float dt)
    {
        base.PostRun(dt);

        // While the beam lives, it is moved each frame using the laser node offset and the body's
        // velocity. Once the beam flags itself for unspawn, the reference is dropped.
        if (laserBeam != null)
        {
            if (laserBeam.NeedUnspawn())
            {
                laserBeam = null;
            }
            else
            {
                Vector2 offset = (Vector2)(laserPointNode.position - transform.position);

                laserBeam.SyncState(body.GetPosition() + offset, body.GetVelocity());
            }
        }
    }

    private void SpawnLaserBeam()
    {
        // Only one beam exists at a time, because the previous beam is marked for removal first.
        if (laserBeam != null)
        {
            laserBeam.MarkUnspawn();
        }
        Vector2 offset = (Vector2)(laserPointNode.position - transform.position);
        laserBeam = ObjectSpawner.Instance.SpawnLevelObject("LaserBeam", position + offset) as LaserBeam;
        laserBeam.SetDamage(GetFinalDamage(attackDamage));
        laserBeam.SetImpactSound(soundPack.impactWeaponHitObstacle);
    }

    public override void StartDash(float time, int type)
    {
        base.StartDash(time, type);
        // Only dash type 0 primes the laser timer. Other dash types keep whatever value the timer
        // held.
        if (dashType == 0)
        {

            laserTimer = LASER_PERIOD - LASER_OFFSET_TIME;
        }
    }
}
