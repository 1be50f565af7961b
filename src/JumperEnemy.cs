/*
 * Enemy that waits on the ground until the player is close enough in time, then either jumps
 * straight up or drops through a one-way platform. Init fills jumpHeight and meetTime from the
 * definition, section properties then adjust them, and PostInit starts it in IDLE. Each
 * UpdateState moves it through IDLE, JUMP and FALL. The fall-through flag set on a downward drop
 * is read by the collision filter and cleared whenever FALL is left. It jumps at most once per
 * spawn, since only Reset clears hasJumped.
 */
using UnityEngine;

public class JumperEnemy : Character
{
    private enum State
    {
        IDLE,
        JUMP,
        FALL
    }

    /// <summary>
    /// How far below its starting height the enemy must drop before category 1 bodies collide
    /// again; starting at y 5, they are ignored until y is 4.9 or less.
    /// </summary>
    public const float FALL_DOWN_PLATFORM_OFFSET = 0.1f;

    private int jumpDirection;
    private State state;
    private float jumpHeight;
    private float meetTime;
    private float timer;
    private bool hasJumped;
    private bool isFallingThrough;
    private float fallDownMaxCollisionY;

    public JumperEnemy() : base()
    {
    }

    /// <summary>
    /// State is left at JUMP rather than IDLE so that PostInit's SetState(IDLE) is not skipped by
    /// the same-state check.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        state = State.JUMP;
        jumpDirection = 0;
        hasJumped = false;
        isFallingThrough = false;
    }

    protected override void SetupBody()
    {
        base.SetupBody();
        body.SetCategory(4);
        body.SetStatic(false);
        body.SetMass(1f);
        body.SetMask(179);
        // Filter consulted per contact, letting the enemy pass through platforms during a downward
        // drop.
        body.SetShouldCollideCheck(ShouldCollideEnvironment);
    }

    private void SetState(State newState)
    {
        if (newState == state)
        {
            return;
        }

        // Leaving FALL ends any fall-through, so platforms collide normally again.
        if (state == State.FALL)
        {
            isFallingThrough = false;
        }

        state = newState;
    }

    public override void InitSectionProperties(string[] properties)
    {
        if (properties == null || properties.Length < 1)
        {
            return;
        }

        // 1 means jump up, -1 means drop down, and 0 or no value lets UpdateState choose; any
        // other value spends the jump without moving. int.Parse throws on non-numeric text.
        jumpDirection = int.Parse(properties[0]);

        if (properties.Length > 1)
        {
            var extraMeetTime = float.Parse(properties[1], System.Globalization.CultureInfo.InvariantCulture);
            // Added, not assigned: Init runs InitObjectDef first, so this extends the definition's
            // meetTime.
            meetTime += extraMeetTime;
        }
    }

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);
        var jumperDef = objectDef as JumperEnemyDef;
        jumpHeight = jumperDef.jumpHeight;
        meetTime = jumperDef.meetTime;
    }

    protected override void PostInit()
    {
        SetState(State.IDLE);
    }

    private bool ShouldJump()
    {
        if (hasJumped)
        {
            return false;
        }

        if (!Game.Instance.IsPlayerPlaying())
        {
            return false;
        }

        var playerPosition = Game.Instance.GetPlayerPosition();
        // Only the horizontal gap ahead of the enemy counts; once the player has passed it,
        // distance and timeToMeet are both 0.
        var distance = Mathf.Max(position.x - playerPosition.x, 0);
        var playerSpeed = Game.Instance.GetPlayerTargetSpeed();
        // Example: enemy at x 20 and player at x 8 running at 6 gives 2 seconds, so a meetTime of
        // 2.5 triggers the jump. A target speed of 0 gives infinity or NaN, and the check fails.
        var timeToMeet = distance / playerSpeed;
        if (timeToMeet < meetTime)
        {
            return true;
        }

        return false;
    }

    protected bool ShouldCollideEnvironment(RALNELIO.Body other)
    {
        if (other.GetCategory() == 1 && isFallingThrough && position.y > fallDownMaxCollisionY - FALL_DOWN_PLATFORM_OFFSET)
        {
            return false;
        }

        return true;
    }

    protected override void UpdateState(float dt)
    {
        if (state == State.IDLE)
        {
            if (!groundContact)
            {
                SetState(State.FALL);
            }
            else if (ShouldJump())
            {
                // Ground that is not one-way cannot be dropped through, so the jump is forced
                // upward there.
                if (!isGroundOneWay)
                {
                    jumpDirection = 1;
                }
                else if (jumpDirection == 0)
                {
                    // The int overload of Random.Range excludes the upper bound, so this is an
                    // even choice between -1 and 1.
                    jumpDirection = Random.Range(0, 2) == 0 ? -1 : 1;
                }

                // Set before acting, so every outcome, including an unrecognised direction, uses
                // up the single jump.
                hasJumped = true;

                if (jumpDirection == 1)
                {
                    body.SetVelocityX(0);
                    body.SetVelocityY(Game.Instance.GetJumpSpeed(body, jumpHeight));
                    SetState(State.JUMP);
                }
                else if (jumpDirection == -1)
                {
                    body.SetVelocityX(0);
                    isFallingThrough = true;
                    // Starting height that ShouldCollideEnvironment compares against.
                    fallDownMaxCollisionY = position.y;
                    SetState(State.FALL);
                }
            }
        }
        else if (state == State.JUMP)
        {
            // Velocity is no longer upward: the apex has been reached, or the enemy has landed.
            if (body.GetVelocity().y <= 0)
            {
                if (groundContact)
                {
                    SetState(State.IDLE);
                }
                else
                {
                    SetState(State.FALL);
                }
            }
        }
        else if (state == State.FALL && groundContact)
        {
            SetState(State.IDLE);
        }
    }

    protected override void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        base.CollisionCheck(info);

        // Category 2 contacts are checked for Player user data; an invincible player destroys the
        // enemy and is made angry, otherwise a living player is killed.
        if (info.other.GetCategory() == 2)
        {
            var player = info.other.GetUserData() as Player;
            if (player != null)
            {
                if (player.IsInvincible())
                {
                    player.SetAngry();
                    Die();
                }
                else if (player.IsAlive())
                {
                    Game.Instance.KillPlayer();
                }
            }
        }
    }
}
