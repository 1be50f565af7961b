/*
 * Player variant with a two-step melee combo and shadow projectiles on dash. UpdateAttackControl
 * checks whether an attack may start, counts down the combo window and picks a clip name.
 * StartMeleeAttack then plays the sound, sets the attack and updates attackComboCounter and
 * comboBreakerTimer, which Reset clears. A dash of type 0 fires three piercing shadows through
 * SpawnShadow.
 */
using System.Collections.Generic;
using UnityEngine;

public class KillBill : Player
{
    private int attackComboCounter;
    /// <summary>
    /// Length of the window, in seconds, in which a further ground attack becomes Attack2; the
    /// constructor sets it to 0.25.
    /// </summary>
    private float comboBreakerTime;
    private float comboBreakerTimer;
    
    protected string shadowPath;

    public KillBill() : base()
    {
        
        shadowPath = "KillBillShadow";
        comboBreakerTime = .25f;
    }

    public override void Reset()
    {
        base.Reset();
        attackComboCounter = 0;
        comboBreakerTimer = 0;
    }
    
    protected override void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos, Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping)
    {
        base.PopulateAttackClipInfos(ref clipInfos, clipExtraInfoMapping);
        AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Attack");
        AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Attack_Up");
        AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Attack_Down");
        AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Attack2");
    }

    private bool StartMeleeAttack(string name)
    {
        if (!CanDoMeleeAttack(name))
        {
            return false;
        }
        
        PlaySFX(soundPack.shoot, SoundDefine.GroupName.PlayerShooting);
        
        SetAttackName(name, true);
        
        // Any attack other than Attack2 starts a new combo, so the counter is 1 after Attack and
        // goes on to 2, 3 and so on through repeated Attack2.
        if (!name.Equals("Attack2"))
        {
            attackComboCounter = 0;
        }
        
        attackComboCounter++;
        // Each successful attack reopens the full window.
        comboBreakerTimer = comboBreakerTime;

        return true;   
    }

    protected void SpawnShadow(Vector2 offset)
    {
        var pos = new Vector2(transform.position.x + offset.x, transform.position.y + offset.y);
        var spawnedObject = ObjectSpawner.Instance.SpawnLevelObject(shadowPath, pos);
        var bullet = spawnedObject as GunBullet;
        // Angle 0 gives (direction, 0), so the shadow travels horizontally in the facing
        // direction.
        var dir = new Vector2(Mathf.Cos(0)*direction, Mathf.Sin(0));
        bullet.SetGoThrough(true);
        bullet.SetImpactSound(soundPack.impactWeaponHitObstacle);
        bullet.SetDirection(dir);
    }

    public override void StartDash(float time, int type)
    {
        base.StartDash(time, type);

        if (dashType == 0)
        {
            // Shadows start 3 units on the side opposite their travel direction, stacked in a
            // column 3.5 units apart.
            SpawnShadow(new Vector2(-3 * direction, -3.5f));
            SpawnShadow(new Vector2(-3 * direction, 0));
            SpawnShadow(new Vector2(-3 * direction, 3.5f));
        }
        
    }
    
    protected override void UpdateAttackControl(float dt)
    {
        // These early returns come before the combo countdown, so the window does not run down
        // during a transition, an uncancellable attack or a fast fall.
        if (attackActionController.IsInTransition())
        {
            return;
        }
        
        if (attackActionController.GetCurrentClipId() > 0 && !canCancelAttack)
        {
            return;
        }

        if (isFastFalling)
        {
            return;
        }
        
        if (attackComboCounter > 0)
        {
            // Example: Attack at time 0 sets the timer to 0.25; a ground attack 0.1 s later
            // becomes Attack2, but after 0.25 s without one the counter drops to 0 and the next
            // attack is plain Attack.
            comboBreakerTimer -= dt;
            if (comboBreakerTimer <= 0)
            {
                attackComboCounter = 0;
                comboBreakerTimer = 0;
            }
        }
        
        // In the air the clip is always Attack, which restarts the counter at 1.
        if (state == State.JUMP)
        {
            if (body.GetVelocity().y > 0)
            {
                // Going up
                if (StartMeleeAttack("Attack"))
                {
                    return;
                }
            }
            else
            {
                // Going down
                if (StartMeleeAttack("Attack"))
                {
                    return;
                }
            }
        }
        else if (state == State.MOVE || state == State.IDLE)
        {
            // On the ground, a first attack uses Attack and any attack inside the window uses
            // Attack2.
            if (attackComboCounter == 0)
            {
                if (StartMeleeAttack("Attack"))
                {
                    return;
                }
            }
            else if (attackComboCounter >= 1)
            {
                if (StartMeleeAttack("Attack2"))
                {
                    return;
                }
            }
        }
    }
}
