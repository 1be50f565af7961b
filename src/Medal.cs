/*
 * A collectible medal that normally rests as a static sensor touching only the player. SetBurst
 * turns it into a falling body that also collides with the ground, and SetLockToPlayer steers it
 * toward the player on every Run. A ground contact after the burst time, with no vertical speed,
 * sets stopBursting so the next Run turns it back into a resting sensor. Touching the player adds
 * its amount, scaled by the player's multiplier, to both the saved medal total and the dash value,
 * and then unspawns the medal.
 */
using UnityEngine;

public class Medal : LevelObject
{
    /// <summary>
    /// Collision category bits: the medal is 8 and masks the player (2), and it adds ground (1)
    /// only while bursting.
    /// </summary>
    const int CATEGORY_GROUND = 1;
    const int CATEGORY_PLAYER = 2;
    const int CATEGORY_MEDAL = 8;

    int amount;
    SoundDefine.GAMEOBJECT sfxCollected;

    bool lockToPlayer;
    float lockPlayerSpeed;

    bool stopBursting;
    float burstTime;

    public Medal() { }
    public static void ResetPool(GameObject obj)
    {
        ParticleSystem particle = obj.GetComponent<ParticleSystem>();
        // 코인 pool의 재진입 시점을 위한 코드
        particle.time = 0;
    }

    public override void Reset()
    {
        base.Reset();
        isStatic = false;
        lockToPlayer = false;
        lockPlayerSpeed = 0;

        burstTime = 0;
        stopBursting = false;
    }

    protected override void SetupBody()
    {
        base.SetupBody();
        body.SetCategory(CATEGORY_MEDAL);
        body.SetMask(CATEGORY_PLAYER);
        body.AddSensorMask(CATEGORY_PLAYER);
        body.SetSensor(true);
        body.SetStatic(true);
        body.SetMass(0.01f);
        body.SetFriction(1);
        body.SetGravityScale(0);
        body.SetCollisionNotifyCallback(CollisionCheck);
    }

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);
        var medalDef = objectDef as MedalDef;
        this.amount = medalDef.amount;
        this.sfxCollected = medalDef.sfxCollected;
    }

    public int GetAmount() { return amount; }

    public void SetBurst(Vector2 velocity)
    {
        body.SetGravityScale(1);
        body.SetVelocity(velocity);
        body.SetSensor(false);
        body.AddMask(CATEGORY_GROUND);

        // This is the time for a throw to rise and fall back to its starting height; an upward
        // speed of 5 with GetGravity returning 10 gives 1 second, during which ground contacts
        // cannot stop it.
        burstTime = 2*velocity.y / Game.Instance.GetGravity();
        stopBursting = false;

        if (body.IsStatic())
        {
            Game.Instance.SwitchBodyTree(body);//can move
        }
    }

    public void SetLockToPlayer(float speed)
    {
        lockToPlayer = true;
        lockPlayerSpeed = speed;

        if (body.IsStatic())
        {
            Game.Instance.SwitchBodyTree(body);//can move
        }
    }

    public override void Run(float dt)
    {
        base.Run(dt);

        if (lockToPlayer && Game.Instance.IsPlayerAlive())
        {
            Vector2 playerPosition = Game.Instance.GetPlayerPosition();
            // The medal is re-aimed each frame at the player's current position at a fixed speed;
            // if the player is dead, it falls back to the burst handling instead.
            Vector2 vec = playerPosition - this.position;
            body.SetVelocity(vec.normalized * this.lockPlayerSpeed);
        }
        else
        {
            if (burstTime > 0)
                burstTime -= dt;

            if (stopBursting)
            {
                stopBursting = false;

                body.SetGravityScale(0);
                body.SetVelocity(Vector2.zero);
                body.SetSensor(true);
                body.RemoveMask(CATEGORY_GROUND);

                if (!body.IsStatic())
                {
                    Game.Instance.SwitchBodyTree(body);
                }
            }
        }
    }

    void Collected()
    {
        // Once the medal is marked for removal, no further sound, effect or unspawn mark is
        // produced.
        if (needUnspawn)
            return;

        SoundMgr.Instance.PlaySFX_GameObject(sfxCollected, false, false);
        {
            if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0)
            {
                GameObject effectObj = ObjectSpawner.Instance.SpawnGameObject("Medal_Collect", null);                
                effectObj.transform.localPosition = this.position + GetCenterOffset();
            }
        }

        MarkUnspawn();
    }

    protected void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        int otherCategory = info.other.GetCategory();

        if (otherCategory == CATEGORY_PLAYER)
        {
            Player player = info.other.GetUserData() as Player;            
            if (player != null)
            {
                // Both gains truncate to int: an amount of 3 with a multiplier of 1.5 adds 4.
                GameSave.Instance.MedalAmount += (int)(this.amount * player.GetMedalBonusMuliplier());
                player.IncDashValue((int)(this.amount * player.GetMedalBonusMuliplier()));
            }
            Collected();
        }
        else if (otherCategory == CATEGORY_GROUND)
        {
            // A landing counts only after the burst time has passed and the vertical speed is near
            // zero, so contacts while the medal is still moving are ignored.
            if (burstTime <= 0 && UnityEngine.Mathf.Abs(body.GetVelocity().y) < 0.00001f)
            {
                stopBursting = true;
            }
        }
    }
}
