/*
 * Ground enemy that turns toward the player and throws a Net whenever a ballistic prediction says
 * the net would pass through the player's height band. After each throw it waits throwWaitTime
 * before checking again. PostInit splits the def's throw speed and angle into horizontal and
 * vertical parts, plus the time to the top of the arc, which caps how far ahead a throw is
 * predicted. Touching the player kills the player, unless the player is invincible, in which case
 * this enemy dies.
 */
using UnityEngine;

public class NetThrowerEnemy : Character
{
    Transform displayNode;

    /// <summary>
    /// Local offset of the throw point; its x is mirrored by direction whenever it is used.
    /// </summary>
    Vector2 gunPointOffset;

    float throwSpeed;
    float throwAngle;
    float throwWaitTime;

    float throwSpeedX;
    float throwSpeedY;
    float throwTime;
    float timer;

    public override void Reset()
    {
        base.Reset();

        timer = 0;
        displayNode = null;
    }

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);

        displayNode = transform.Find("Display");
        gunPointOffset = (Vector2)displayNode.Find("GunPoint").localPosition;
    }

    public override void SetDirection(int direction)
    {
        base.SetDirection(direction);
        var scale = displayNode.localScale;
        if (Mathf.Sign(direction) != Mathf.Sign(scale.x))
        {
            scale.x = -scale.x;
        }
        displayNode.localScale = scale;
    }

	protected override void SetupBody()
	{
        base.SetupBody();
        body.SetCategory(RALNELIO.Category.CATEGORY_ENEMY);
        body.SetStatic(false);
        body.SetMass(1.0f);
        body.SetMask(RALNELIO.Category.CATEGORY_MAP | RALNELIO.Category.CATEGORY_PLAYER);
	}

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);

        NetThrowerEnemyDef def = objectDef as NetThrowerEnemyDef;
        throwSpeed = def.throwSpeed;
        throwAngle = def.throwAngle;
        throwWaitTime = def.throwWaitTime;
    }

    protected override void PostInit() 
    {
        throwSpeedX = throwSpeed * Mathf.Cos(throwAngle * Mathf.Deg2Rad);
        throwSpeedY = throwSpeed * Mathf.Sin(throwAngle * Mathf.Deg2Rad);
        // Time for the vertical speed to fall to zero under gravity. For example, speed 20 at 30
        // degrees gives throwSpeedY 10, and with gravity 20 that is 0.5 s.
        throwTime = throwSpeedY / Game.Instance.GetGravity();
    }

    bool CanShoot(Vector2 playerPosition)
    {
        if (!Game.Instance.IsPlayerPlaying())
            return false;

        Vector2 playerVelocity = Game.Instance.GetPlayerVelocity();
        float playerSpeed = Game.Instance.GetPlayerTargetSpeed();

        float dt = 0;
        // Positive when the throw point is to the right of the player.
        float xDistance = position.x + gunPointOffset.x * direction - playerPosition.x;
        if (direction == -1)
        {
            // Facing left, the net and the player close the gap together; e.g. a gap of 12, player
            // speed 8 and throwSpeedX 4 give dt 1.
            dt = xDistance / (playerSpeed + throwSpeedX);
            if (dt < 0)
                dt = 0;
        }
        else
        {
            // Facing right, the net must be faster than the player to catch up at all.
            if (throwSpeedX <= playerSpeed)
                return false;

            dt = -xDistance / (throwSpeedX - playerSpeed);
            if (dt < 0)
                dt = 0;
        }

        // Only hits predicted before the top of the arc count.
        if (dt > throwTime)
            return false;

        // Net height at time dt against the player's predicted height, which is floored at the
        // enemy's own y; a hit means the net lies inside the player's height band.
        float y = position.y + gunPointOffset.y + dt * throwSpeedY - dt * dt * Game.Instance.GetGravity() * 0.5f;
        float yPlayer = Mathf.Max(playerPosition.y + dt * playerVelocity.y - dt * dt * Game.Instance.GetGravity() * 0.5f, position.y);
        if (y > yPlayer && y < yPlayer + Game.Instance.GetPlayerHeight())
        {
            return true;
        }

        return false;
    }

    protected override void UpdateState(float dt)
    {
        // During the cooldown the enemy neither turns nor aims.
        if (timer > 0)
        {
            timer -= dt;
            return;
        }

        Vector2 playerPosition = Game.Instance.GetPlayerPosition();
        if (playerPosition.x < position.x)
            SetDirection(-1);
        else
            SetDirection(1);

        if (groundContact && CanShoot(playerPosition))
        {
            ThrowNet();
        }
    }

    void ThrowNet()
    {
        Vector2 worldPosition = gunPointOffset;
        worldPosition.x *= direction;
        worldPosition += position;

        // The rotation and the x velocity are mirrored by direction, so a left-facing throw arcs
        // to the left.
        LevelObject net = ObjectSpawner.Instance.SpawnLevelObject("Net", worldPosition, (throwAngle + 90) * direction, Vector2.one);
        net.SetVelocity(throwSpeed * new Vector2(Mathf.Cos(throwAngle * Mathf.Deg2Rad) * direction, Mathf.Sin(throwAngle * Mathf.Deg2Rad)));
        timer = throwWaitTime;
    }

    protected override void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        base.CollisionCheck(info);
        if (info.other.GetCategory() == RALNELIO.Category.CATEGORY_PLAYER)
        {
            Player player = info.other.GetUserData() as Player;
            if (player != null)
            {
                if(player.IsInvincible())
                {
                    player.SetAngry();
                    Die();
                }
                else if(player.IsAlive())
                {
                    Game.Instance.KillPlayer();
                }
            }
        }
    }
}
