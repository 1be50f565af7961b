/*
 * A collectible level object with a player-only sensor body that can be launched upward or steered
 * toward the player. SetBurst gives it gravity and a vertical launch, with no collision mask
 * during the flight. Run counts burstTime down, then stops the object and restores the player
 * mask. SetLockToPlayer makes Run steer it toward the living player each frame and cuts any burst
 * short. Touching a player calls Collected, which reports the pickup and marks the object for
 * unspawn; subclasses can override Collected.
 */
using UnityEngine;

public class PowerUp : LevelObject
{
    // Member Variables
	protected float burstTime;
	private bool lockToPlayer;
	private float lockPlayerSpeed;
    
	// Member Functions
	public override void Reset()
    {
        base.Reset();
        isStatic = false;
		lockToPlayer = false;
		lockPlayerSpeed = 0.0f;
		burstTime = 0.0f;
    }

    protected override void SetupBody()
    {
        base.SetupBody();
		body.SetCategory(RALNELIO.Category.CATEGORY_POWERUP);
		body.SetMask(RALNELIO.Category.CATEGORY_PLAYER);
		body.SetSensor(true);
	    body.SetStatic(true);
		body.SetMass(0.01f);
		body.SetFriction(1);
		body.SetCollisionNotifyCallback(CollisionCheck);
    }

	public void SetBurst(Vector2 velocity)
	{
		body.SetGravityScale(1);
		body.SetVelocity(velocity);
		// The body cannot fall below its launch height while the limit is set; Run removes the
		// limit when the burst ends.
		body.SetLimitY(position.y, 100.0f);
		body.SetMask(RALNELIO.Category.CATEGORY_NONE);
        // Flight time is 2 × velocity.y divided by the game's gravity, the time a ballistic launch
        // takes to rise and fall back.
        burstTime = 2 * velocity.y / Game.Instance.GetGravity();
		// The switch here happens only when the body is static, and the one in Run only when it is
		// not, so the two calls pair up.
		if (body.IsStatic())
		{
		    Game.Instance.SwitchBodyTree(body);
		}
	}

	public void SetLockToPlayer(float speed)
	{
		lockToPlayer = true;
		lockPlayerSpeed = speed;
		if (body.IsStatic())
		{
		    Game.Instance.SwitchBodyTree(body);
		}
	}

	public override void Run(float dt)
	{
		base.Run(dt);

		if (lockToPlayer && Game.Instance.IsPlayerAlive())
		{
			// A burst still in progress is ended at once so homing runs without gravity and the
			// player mask is active again.
			if (burstTime > 0)
			{
				burstTime = 0;
				body.SetGravityScale(0);
				body.UnsetLimitY();
				body.SetMask(RALNELIO.Category.CATEGORY_PLAYER);
			}
			Vector2 playerPos = Game.Instance.GetPlayerPosition();
			Vector2 toPlayer = playerPos - position;
			// The direction is recomputed every frame, so the object keeps following a moving
			// player at a constant speed.
			body.SetVelocity(toPlayer.normalized * lockPlayerSpeed);
		}
		else if (burstTime > 0)
		{
	        burstTime -= dt;
	        if (burstTime <= 0)
	        {
		        burstTime = 0;
		        body.SetGravityScale(0);
			    body.SetVelocity(Vector2.zero);
			    body.UnsetLimitY();
				body.SetMask(RALNELIO.Category.CATEGORY_PLAYER);
				if (!body.IsStatic())
				{
				    Game.Instance.SwitchBodyTree(body);
				}
	        }
		}
	}

	protected void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		// Objects already marked for unspawn ignore later contacts, so a pickup is counted once.
		if (needUnspawn) return;
		if (info.other.GetCategory() == RALNELIO.Category.CATEGORY_PLAYER)
		{
			Player player = info.other.GetUserData() as Player;
			if (player != null)
			{
				Collected(player);
			}
		}
	}

	protected virtual void Collected(Player player)
	{
		Game.Instance.NotifyCollectPowerUp();
        MarkUnspawn();
	}
}
