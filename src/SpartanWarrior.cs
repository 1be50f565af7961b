/*
 * Player variant whose attack depends on its state. While dashing, it fires a "ShieldWave"
 * projectile from its ShieldPoint child every shieldWavePeriod seconds. Otherwise it starts the
 * "Attack" melee clip whenever the attack controller allows it. StartDash with dashType 0 primes
 * the timer so the first wave fires on the next update.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpartanWarrior : Player
{
    private float shieldWaveTimer;
    const float shieldWavePeriod = 0.3f;

    /// <summary>
    /// Found again after each SetGameObject; Reset clears it.
    /// </summary>
    private Transform shieldPointNode;
	
    public SpartanWarrior()
    {
    }

    public override void Reset()
    {
        base.Reset();

        shieldPointNode = null;
    }

    protected override void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos, Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping)
    {
        base.PopulateAttackClipInfos(ref clipInfos, clipExtraInfoMapping);

        AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Attack");
    }

    #region Override

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);

        // Searched recursively because the ShieldPoint node may sit at any depth under the object.
        shieldPointNode = GameUtility.RecursiveFindChild(this.transform, "ShieldPoint");
    }

    #endregion

    #region Action
    
    bool StartMeleeAttack(string name)
    {
        if (!CanDoMeleeAttack(name))
        {
            return false;
        }

        SetAttackName(name, true);

        return true;
    }

    #endregion

    #region Control
    protected override bool CanAttackWhileDashing()
    {
        return true;
    }

    protected override void UpdateAttackControl(float dt)
    {
        if (Player.State.DASH == state)
        {
            shieldWaveTimer += dt;
            if (shieldWaveTimer >= shieldWavePeriod)
            {
                // The modulo keeps the leftover time: 0.32 becomes 0.02 after a wave. Even a large
                // dt fires only one wave per update.
                shieldWaveTimer %= shieldWavePeriod;
                SpawnShieldWave();
            }
        }
        else
        {
            if (!attackActionController.IsInTransition())
            {
                // A new swing starts only when no clip is playing (id 0 or below) or the current
                // one can be cancelled, and never during a fast fall.
                if (attackActionController.GetCurrentClipId() <= 0 || canCancelAttack)
                {
                    if (!isFastFalling)
                    {
                        StartMeleeAttack("Attack");
                    }
                }
            }
        }
    }

    private void SpawnShieldWave()
    {
        // ShieldPoint's world offset from the transform is added to the logical position.
        Vector2 relPos = shieldPointNode.position - transform.position;
        Vector2 pos = position + relPos;

        LevelObject obj = ObjectSpawner.Instance.SpawnLevelObject("ShieldWave", pos);

        GunBullet bullet = obj as GunBullet;
        bullet.SetImpactSound(soundPack.impactWeaponHitObstacle);
        bullet.SetDirection(Vector2.right * direction);
        bullet.SetGoThrough(true);
    }

    public override void StartDash(float time, int type)
    {
        base.StartDash(time, type);

        if (dashType == 0)
        {
            // Priming the timer at the full period makes the first update's dt push it past 0.3,
            // so a wave fires at once.
            shieldWaveTimer = shieldWavePeriod;
        }
    }
    #endregion
}
