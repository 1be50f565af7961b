/*
 * A ground enemy that waits until the player, standing to its left, would meet it within meetTime
 * seconds, then runs left toward them and explodes when a fuse set from explosionTime runs out.
 * UpdateState drives an IDLE/CHASE/FALL state machine from the groundContact flag that Character
 * refreshes each step. FALL goes back to CHASE or IDLE depending on whether a chase has already
 * begun. Die spawns the explosion, and touching the player can trigger it early or kill the
 * player. InitObjectDef supplies the tuning values, and InitSectionProperties can shift meetTime.
 */
using UnityEngine;

public class BomberEnemy : Character
{
    private enum State
    {
        IDLE,
        CHASE,
        FALL,
    }

    private State           state;
    private Transform       displayNode;
    private float           meetTime;
    private float           explosionTime;
    private float           explosionScale;
    private float           speed;
    

    private string          explosionPath;

    // explosion
    private bool            isWaitingForExplosion;
    /// <summary>
    /// Fuse countdown in seconds. It is set to explosionTime when the chase starts and only counts
    /// down while isWaitingForExplosion is true.
    /// </summary>
    private float           timer;
    /// <summary>
    /// Remembers that a chase has started, so landing after a fall resumes CHASE instead of IDLE.
    /// </summary>
    private bool            shouldChase;

    public BomberEnemy()
    {
    }

    public override void Reset()
    {
        base.Reset();

        state = State.IDLE;

        isWaitingForExplosion = false;
        shouldChase = false;
        timer = 0;

        displayNode = null;
    }

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);

        displayNode = transform.Find("Display");
    }

    public override void SetDirection(int direction)
    {
        base.SetDirection(direction);

        // Only the sign of the display's x scale is flipped to match the facing, so its size is
        // kept. Mathf.Sign treats 0 as positive, so direction 0 faces right. This needs
        // displayNode, which SetGameObject finds.
        Vector3 scale = displayNode.localScale;

        if (Mathf.Sign(direction) != Mathf.Sign(scale.x))
        {
            scale.x = -scale.x;
        }

        displayNode.localScale = scale;
    }

    protected override void SetupBody()
    {
        base.SetupBody();

        body.SetCategory(4);
        body.SetStatic(false);
        body.SetMass(1);
        body.SetMask(179);
    }

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);

        BomberEnemyDef bomberEnemyDef = objectDef as BomberEnemyDef;

        explosionPath = bomberEnemyDef.explosionPath;
        meetTime = bomberEnemyDef.meetTime;
        explosionTime = bomberEnemyDef.explosionTime;
        explosionScale = bomberEnemyDef.explosionScale;
        speed = bomberEnemyDef.speed;
    }

    public override void InitSectionProperties(string[] properties)
    {
        if (properties == null || properties.Length < 1)
        {
            return;
        }

        // The invariant culture parses "0.5" the same way on every device locale, and float.Parse
        // throws on text that is not a number. Example: meetTime 1.5 and property "-0.5" give 1.0,
        // so the chase starts later.
        float offset = float.Parse(properties[0], System.Globalization.CultureInfo.InvariantCulture);

        meetTime += offset;
    }

    public override bool Die()
    {
        // base.Die returns false once the enemy is already marked for unspawn. So the explosion is
        // spawned at most once, even if both the fuse and a player contact call Die.
        if (!base.Die())
        {
            return false;
        }

        // spawn explosion
        ObjectSpawner.Instance.SpawnLevelObject(explosionPath, position, 0, explosionScale * Vector2.one);
        return true;
    }

    private void SetState(State newState)
    {
        if (newState == state)
        {
            return;
        }

        // leave state
        state = newState;
        // enter state

        if (state == State.CHASE)
        {
            SetDirection(-1);
        }
    }

    private bool ShouldChasePlayer()
    {
        if (!Game.Instance.IsPlayerPlaying())
        {
            return false;
        }

        Vector2 playerPosition = Game.Instance.GetPlayerPosition();

        // check the player is in the left side of enemy
        if (position.x > playerPosition.x)
        {
            // The two close in on each other, so their speeds add. A distance of 12, a player
            // target speed of 8 and a speed of 4 give 12 / 12 = 1.0 s, which starts a chase if
            // meetTime is 1.5.
            float distance = position.x - playerPosition.x;

            // the predict speed
            float playerTargetSpeed = Game.Instance.GetPlayerTargetSpeed();

            // calculate the meet time
            float time = distance / (playerTargetSpeed + speed);

            // player will reach the meet position in specified meetTime
            if (time < meetTime)
            {
                return true;
            }
        }

        return false;
    }

    protected override void UpdateState(float dt)
    {
        if (isWaitingForExplosion)
        {
            // Once armed, the fuse runs in every state, including FALL. After Die, the return
            // skips the state machine for this step.
            timer -= dt;

            if (timer < 0)
            {
                Die();
                return;
            }
        }

        if (state == State.IDLE)
        {
            if (groundContact)
            {
                if (ShouldChasePlayer())
                {
                    shouldChase = true;
                    isWaitingForExplosion = true;
                    timer = explosionTime;

                    SetState(State.CHASE);
                }
            }
            else
            {
                SetState(State.FALL);
            }
        }
        else if (state == State.CHASE)
        {
            if (groundContact)
            {
                float moveSpeed = GetMoveGroundSpeed(speed * direction);
                body.SetVelocityX(moveSpeed);
            }
            else
            {
                SetState(State.FALL);
            }
        }
        else if (state == State.FALL)
        {
            if (groundContact)
            {
                if (shouldChase)
                {
                    SetState(State.CHASE);
                }
                else
                {
                    SetState(State.IDLE);
                }
            }
        }
    }

    protected override void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        base.CollisionCheck(info);

        // Only bodies in category 2 whose user data is a Player are handled here;
        // base.CollisionCheck has already run Character's ground check.
        if (info.other.GetCategory() == 2)
        {
            Player player = info.other.GetUserData() as Player;

            if (player != null)
            {
                if (player.IsInvincible())
                {
                    player.SetAngry();
                    Die();
                }
                else
                {
                    if (player.IsAlive())
                    {
                        // never invincible when attack charging
                        Game.Instance.KillPlayer();
                    }
                }
            }
        }
    }
}
