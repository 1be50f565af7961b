/*
 * Enemy that waits on the ground, turns alert when the player comes within alertRange, and starts
 * hopping once the player would reach it within meetTime. Its tuning comes from a HopperEnemyDef
 * in InitObjectDef, and a section property can shift meetTime. UpdateState switches between IDLE,
 * ALERT, JUMP and FALL based on ground contact and vertical velocity. It fires up to maxJumpNum
 * jumps spaced by jumpDelayTime, which counts down only on the ground. Dying runs when hp runs out
 * or the player touches the enemy; it then enters DEATH, a state UpdateState never leaves.
 */
using UnityEngine;

public class MultiMonster : Character
{
    enum State
    {
        IDLE,
        JUMP,
        FALL,
        ALERT,
        DEATH
    }

    State state;
    Transform displayNode;
    Animator animator;
    float meetTime;
    float jumpHorizontalSpeed;
    float jumpHeight;
    float jumpDelayTime;
    int maxJumpNum;
    int hp;
    float alertRange;
    bool isAlert = false;

    SoundDefine.ENEMY dieSFX;

    float timer;
    int jumpNum;
    bool hasStartedJump;

    /// <summary>
    /// Clears animator parameters on a pooled object, so it starts idle when it is spawned again.
    /// </summary>
    public static void ResetPool(GameObject obj)
    {
        Transform display = obj.transform.Find("Display");
        Animator animator = display.GetComponent<Animator>();
        animator.SetBool("Jump", false);
        animator.SetBool("Alert", false);
        animator.SetTrigger("Reset");
    }

    public override void Reset()
    {
        base.Reset();
        state = MultiMonster.State.IDLE;
        hasStartedJump = false;
        jumpNum = 0;
        // alertRange is fixed at 12 on every reset and is not read from the def.
        alertRange = 12.0f;
        isAlert = false;
        // Cleared here; SetGameObject looks these up again on the new object.
        displayNode = null;
        animator = null;
    }

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);
        displayNode = transform.Find("Display");
        animator = displayNode.GetComponent<Animator>();

        LevelObjectEventCaller eventCaller = displayNode.GetComponent<LevelObjectEventCaller>();
        eventCaller.SetLevelObject(this);
    }


    protected override void SetupBody()
    {
        base.SetupBody();
        body.SetCategory(RALNELIO.Category.CATEGORY_ENEMY);
        body.SetStatic(false);
        body.SetMass(1.0f);
        body.SetMask(RALNELIO.Category.CATEGORY_MAP | RALNELIO.Category.CATEGORY_PLAYER);
    }

    protected override void PostInit() {
        base.PostInit();
        // Starts facing left.
        SetDirection(-1);
    }

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);

        HopperEnemyDef def = objectDef as HopperEnemyDef;
        meetTime = def.meetTime;
        jumpHeight = def.jumpHeight;
        jumpDelayTime = def.jumpDelayTime;
        jumpHorizontalSpeed = def.jumpHorizontalSpeed;
        maxJumpNum = def.maxJumpNum;
        hp = def.hp;
        dieSFX = def.dieSFX;
    }

    public override void SetDirection(int direction)
    {
        base.SetDirection(direction);

        var scale = displayNode.localScale;
        // Flips the display only when the sign differs, so repeated calls with the same direction
        // leave the scale alone.
        if (Mathf.Sign(direction) != Mathf.Sign(scale.x))
        {
            scale.x = -scale.x;
        }
        displayNode.localScale = scale;
    }

    public override void InitSectionProperties(string[] properties)
    {
        if (properties == null || properties.Length < 1)
            return;

        // The invariant culture makes "0.5" parse the same on any locale. For example, a def
        // meetTime of 1.0 plus "0.5" gives 1.5. A malformed number throws FormatException.
        float f = float.Parse(properties[0], System.Globalization.CultureInfo.InvariantCulture);
        meetTime += f;
    }

    void Dying()
    {
        hp = 0;
        SoundMgr.Instance.PlaySFX_Enemy(dieSFX);

        Game.Instance.NotifyEnemyKill(position, name);

        // The effect spawns only when the effect level option is above 0.
        if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0)
        {
            var prefabName = "BBBEnemyDeath";
            if (!string.IsNullOrEmpty(prefabName))
            {
                GameObject effect = ObjectSpawner.Instance.SpawnGameObject(prefabName);
                effect.transform.localPosition = GetCenterPosition();
                // Mirrors the effect to match the facing direction.
                effect.transform.localScale = direction == 1 ? Vector3.one : new Vector3(-1, 1, 1);
            }
        }

        SetState(MultiMonster.State.DEATH);
    }

    public override bool CallEvent(string name)
    {
        if (name.Equals("Die"))
        {
            Die();
            return true;
        }

        return false;
    }

    void SetState(MultiMonster.State newState)
    {
        // Entering the same state again is a no-op, so animator triggers are not fired twice.
        if (newState == state)
            return;

        state = newState;
        if(state == MultiMonster.State.ALERT)
            animator.SetTrigger("Alert");
        else if (state == MultiMonster.State.JUMP)
            animator.SetTrigger("Jump");
        else if(state == MultiMonster.State.DEATH)
        {
            animator.SetTrigger("Dead");
            animator.SetBool("Jump", false);
            animator.SetBool("Alert", false);
        }
        else
            animator.SetTrigger("Reset");
    }

    bool ShouldChasePlayer()
    {
        if (!Game.Instance.IsPlayerPlaying())
            return false;

        Vector2 playerPos = Game.Instance.GetPlayerPosition();
        // Only a player to the left of the enemy, still approaching it, can trigger a chase.
        if (position.x > playerPos.x)
        {
            float distance = position.x - playerPos.x;
            float playerSpeed = Game.Instance.GetPlayerTargetSpeed();
            // Time for the gap to close, with the player at target speed and the enemy hopping
            // left at jumpHorizontalSpeed (a negative speed counts as 0). For example, a gap of
            // 30, player speed 10 and jump speed 5 give 2 s, which starts a chase when meetTime is
            // above 2.
            float time = distance / (playerSpeed + (jumpHorizontalSpeed < 0 ? 0 : jumpHorizontalSpeed));
            if (time < meetTime)
            {
                return true;
            }
        }
        return false;
    }

    bool IsPlayerInCircle(float radius)
    {
        Vector2 playerPos = Game.Instance.GetPlayerPosition();
        Vector2 enemyPos = position;
        // Compares squared lengths, so no square root is needed.
        if (Vector2.SqrMagnitude(playerPos - enemyPos) < radius * radius)
        {
            return true;
        }

        return false;
    }

    protected override void UpdateState(float dt)
    {
        // The delay counts down only while grounded after the chase has begun, so time spent in
        // the air does not use it up.
        if(groundContact && hasStartedJump && timer > 0)
        {
            timer -= dt;
        }

        if (state == MultiMonster.State.IDLE || state == MultiMonster.State.ALERT)
        {
            if (groundContact)
            {
                // Once a chase check passes, hasStartedJump stays true. The alert check runs on
                // frames where no chase is being started, and only once, because isAlert is never
                // cleared here.
                if (!hasStartedJump && ShouldChasePlayer())
                {
                    SetDirection(1);
                    hasStartedJump = true;
                }
                else if(!isAlert && IsPlayerInCircle(alertRange))
                {
                    isAlert = true;
                    SetState(MultiMonster.State.ALERT);
                }

                if (hasStartedJump && timer <= 0)
                {
                    // jumpNum keeps counting after the limit, but no further jumps fire; e.g.
                    // maxJumpNum 3 allows jumps on counts 1 to 3.
                    jumpNum++;
                    if (jumpNum <= maxJumpNum)
                    {
                        body.SetVelocityX(-jumpHorizontalSpeed);
                        body.SetVelocityY(Game.Instance.GetJumpSpeed(body, jumpHeight));
                        // Clears any unconsumed Jump trigger, so SetState leaves exactly one
                        // pending.
                        animator.ResetTrigger("Jump");
                        SetState(MultiMonster.State.JUMP);
                        timer = jumpDelayTime;
                    }
                }
            }
            else
            {
                SetState(MultiMonster.State.FALL);
            }
        }
        else if (state == MultiMonster.State.JUMP)
        {
            // The jump ends when upward motion stops: IDLE if the enemy is on the ground, FALL if
            // not.
            if (body.GetVelocity().y <= 0)
            {
                if (groundContact)
                    SetState(MultiMonster.State.IDLE);
                else
                    SetState(MultiMonster.State.FALL);
            }
        }
        else if(state == MultiMonster.State.FALL)
        {
            if(groundContact)
                SetState(MultiMonster.State.IDLE);
        }

    }


    public override bool GetHit(int damage, RALNELIO.CollisionInfo info)
    {
        if (needUnspawn) return false;

        // Returns false while hp stays above zero or while unspawning. A killing hit, or any hit
        // after hp has reached 0, returns true. For example, hp 2 with damage 1 returns false, and
        // a second hit returns true.
        if (hp > 0)
        {
            hp -= damage;
            if (hp <= 0)
            {
                Dying();
            }
            else
                return false;
        }

        return true;
    }

    protected override void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        base.CollisionCheck(info);
        // Any contact with the player kills this enemy; an invincible player is also set angry.
        if (info.other.GetCategory() == RALNELIO.Category.CATEGORY_PLAYER)
        {
            Player player = info.other.GetUserData() as Player;
            if (player != null)
            {
                if(player.IsInvincible())
                {
                    player.SetAngry();
                }

                Dying();
            }
        }
    }
}
