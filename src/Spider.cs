/*
 * Enemy run by a state machine in UpdateState. It idles on the ground until the player would reach
 * it within meetTime, then walks left toward the player, and it jumps when a ballistic prediction
 * puts it within the player's height at the moment they cross. It falls whenever it leaves the
 * ground. On touching a Player in category 2, an invincible player kills it. Otherwise a hit on
 * the face zone kills the player and sets needHugFace, so the next UpdateState pins the spider to
 * the player with gravity and body off for hugFaceTime.
 */
using System.Globalization;
using UnityEngine;

public class Spider : Character
{
    enum State : int
    {
        IDLE,
        CHASE,              // watch player
        JUMP,
        FALL,
        HUG_FACE,           // hug player's face
    }

    State state;
    private Transform displayNode;
    private float meetTime;
    private float mass;
    private float speed;
    private float jumpHeight;
    private float faceRange;
    private float hugFaceTime;

    private float jumpSpeed;
    private float jumpTime;

    /// <summary>
    /// Distance from position up to the top of the body's AABB, measured in PostInit.
    /// </summary>
    private float height;

    /// <summary>
    /// Set by CollisionCheck and acted on in the next UpdateState while a player exists.
    /// </summary>
    private bool needHugFace;
    /// <summary>
    /// Spider position minus player position, captured when the hug starts and kept while it lasts.
    /// </summary>
    private Vector2 hugOffset;

    private float timer;

    private const float HUG_FACE_ROTATE_ANGLE = 60.0f;

    public override void Reset()
    {
        base.Reset();

        state = State.IDLE;
        needHugFace = false;

        timer = 0.0f;

        displayNode = null;
    }

    #region Override

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);

        displayNode = transform.Find("Display");
    }

    public override void SetDirection(int direction)
    {
        base.SetDirection(direction);

        // Flips the display's x scale so its sign matches direction; Mathf.Sign(0) is 1.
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
        body.SetMass(mass);
        body.SetMask(179);
    }

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);

        SpiderDef def = objectDef as SpiderDef;
        meetTime = def.meetTime;
        mass = def.mass;
        speed = def.speed;
        jumpHeight = def.jumpHeight;
        faceRange = def.faceRange;
        hugFaceTime = def.hugFaceTime;
    }

    public override void InitSectionProperties(string[] properties)
    {
        const int MEET_TIME_INDEX = 0;

        if ((null == properties) || (properties.Length < 1))
        {
            return;
        }

        // Adds to the meetTime from the definition; for example, 1.5 plus "0.5" gives 2.0.
        // Invariant culture keeps "." as the decimal point.
        float meetTimeDelta = float.Parse(properties[MEET_TIME_INDEX], CultureInfo.InvariantCulture);
        this.meetTime += meetTimeDelta;
    }

    protected override void PostInit()
    {
        jumpSpeed = Game.Instance.GetJumpSpeed(body, jumpHeight);
        // Time to reach the top of the jump.
        jumpTime = jumpSpeed / Game.Instance.GetGravity();

        height = body.GetAABB().max.y - position.y;
    }
    #endregion

    #region State

    /// <summary>
    /// Leaving HUG_FACE restores gravity, the body and the upright display. Entering it stops the
    /// body, tilts the display by 60 degrees times direction and starts the hug timer.
    /// </summary>
    void SetState(State newState)
    {
        if (newState == state)
        {
            return;
        }

        if (State.HUG_FACE == state)
        {
            body.SetGravityScale(1.0f);
            body.SetEnabled(true);
            displayNode.localEulerAngles = Vector3.zero;
        }

        state = newState;

        if (State.HUG_FACE == state)
        {
            body.SetVelocity(Vector2.zero);
            body.SetGravityScale(0.0f);
            body.SetEnabled(false);
            displayNode.localEulerAngles = Vector3.forward * HUG_FACE_ROTATE_ANGLE * direction;
            timer = hugFaceTime;
        }
    }

    private bool ShouldChasePlayer(Vector2 playerPosition)
    {
        if (!Game.Instance.IsPlayerPlaying())
        {
            return false;
        }

        if (position.x > playerPosition.x)
        {
            float dis = position.x - playerPosition.x;
            float playerSpeed = Game.Instance.GetPlayerTargetSpeed();
            // Time until contact at the combined speed; for example, a gap of 20 with speeds 8 and
            // 2 gives 2 s, which starts a chase when meetTime is 3.
            float time = dis / (playerSpeed + speed);

            if (time < meetTime)
            {
                return true;
            }
        }

        return false;
    }

    private bool CanJump(Vector2 playerPosition)
    {
        if (!Game.Instance.IsPlayerPlaying())
        {
            return false;
        }

        // Predicts when the x positions meet and rejects times beyond the jump's rise. It then
        // compares the spider's height at that time with the player's predicted feet, which are
        // kept no lower than the spider's current y. It succeeds when the spider lies between
        // those feet and feet plus player height.
        float dis = position.x - playerPosition.x;
        Vector2 playerVelocity = Game.Instance.GetPlayerVelocity();
        if (dis > 0.0f)
        {
            float time = dis / (playerVelocity.x + speed);
            if (time > jumpTime)
            {
                return false;
            }

            float y = position.y + time * jumpSpeed - time * time * Game.Instance.GetGravity() * 0.5f;
            float target_y = Mathf.Max(playerPosition.y + time * playerVelocity.y - time * time * Game.Instance.GetGravity() * 0.5f, position.y);

            if ((y > target_y) && (y < target_y + Game.Instance.GetPlayerHeight()))
            {
                return true;
            }
        }

        return false;
    }

    bool IsHitPlayerFace()
    {
        Vector2 playerPosition = Game.Instance.GetPlayerPosition();

        if (playerPosition.x > position.x)
        {
            return false;
        }

        // The face zone is the top faceRange of the player; with the player at y 0, height 2 and
        // faceRange 0.5, it spans 1.5 to 2. A hit needs the spider's span from y to y + height to
        // overlap that zone.
        float playerTop = playerPosition.y + Game.Instance.GetPlayerHeight();
        float playerBottom = playerTop - faceRange;

        if (position.y > playerTop)
        {
            return false;
        }

        if (position.y + height < playerBottom)
        {
            return false;
        }

        return true;
    }

    protected override void UpdateState(float dt)
    {
        Vector2 playerPosition = Game.Instance.GetPlayerPosition();

        if (needHugFace && Game.Instance.HasPlayer())
        {
            needHugFace = false;

            // The offset is captured here, once the player's position in this update is known.
            hugOffset = position - playerPosition;

            SetState(State.HUG_FACE);
        }

        if (State.IDLE == state)
        {
            if (groundContact)
            {
                if (ShouldChasePlayer(playerPosition))
                {
                    SetState(State.CHASE);
                }
            }
            else
            {
                SetState(State.FALL);
            }
        }
        else if (State.CHASE == state)
        {
            if (groundContact)
            {
                if (CanJump(playerPosition))
                {
                    body.SetVelocityX(speed * direction);
                    body.SetVelocityY(jumpSpeed);
                    SetState(State.JUMP);
                }
                else if (ShouldChasePlayer(playerPosition))
                {
                    // The spider always faces left while chasing.
                    SetDirection(-1);
                    float speedX = GetMoveGroundSpeed(speed * direction);
                    body.SetVelocityX(speedX);
                }
                else
                {
                    SetState(State.IDLE);
                }
            }
            else
            {
                SetState(State.FALL);
            }
        }
        else if (State.JUMP == state)
        {
            // Waits until the spider stops rising before choosing between IDLE and FALL.
            if (body.GetVelocity().y <= 0.0f)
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
        else if (State.FALL == state)
        {
            if (groundContact)
            {
                SetState(State.IDLE);
            }
        }
        else if (State.HUG_FACE == state)
        {
            timer -= dt;

            // The hug ends when its timer runs out or the player is gone; leaving HUG_FACE
            // restores the body.
            if ((timer < 0.0f) || !Game.Instance.HasPlayer())
            {
                SetState(State.FALL);
            }
            else
            {
                Move(playerPosition + hugOffset);
            }
        }
    }

    #endregion

    #region RALNELIO

    protected override void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        base.CollisionCheck(info);

        // Check collision
        if (info.other.GetCategory() == 2)
        {
            // Only bodies in category 2 are checked, and their user data is cast to Player.
            Player player = info.other.GetUserData() as Player;

            if (null != player)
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
                        if (IsHitPlayerFace())
                        {
                            Game.Instance.KillPlayer();
                            needHugFace = true;
                        }
                    }
                }
            }
        }
    }

    #endregion
}
