/*
 * Makes a solid, non-static platform collapse after enough weight and movement from characters on
 * it: CollisionCheck accumulates contactForce during the physics step, and Run integrates it into
 * curImpulse each frame, clears it, and turns on gravity once curImpulse reaches fallImpulse.
 */
using UnityEngine;

public class FallingPlatform : LevelObject
{
	const float MOVING_IMPULSE_SCALE = 2.5f;

	float fallImpulse;
	float curImpulse;
	bool isFalling;
	float contactForce;

	public FallingPlatform()
	{
	}

	public override void Reset()
	{
		base.Reset();
		

		isStatic = false;

		isFalling = false;
		contactForce = 0;
		curImpulse = 0;
	}

	protected override void SetupBody()
	{
		base.SetupBody();

		body.SetCategory(BODY_TYPE.SOLID);
		body.SetStatic(false);
		// Starts with no gravity so the platform holds in place until Run decides it falls.
		body.SetGravityScale(0);
		body.SetMask(BODY_TYPE.ENEMY | BODY_TYPE.PLAYER);

		body.SetCollisionNotifyCallback(CollisionCheck);
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);

		FallingPlatformDef platformDef = (FallingPlatformDef)objectDef;
		fallImpulse = platformDef.fallImpulse;
	}

	public override void Run(float dt)
	{
		base.Run(dt);

		if (!isFalling)
		{
			// contactForce collected since the last Run times dt; e.g. a steady force of 20 with
			// dt 0.05 adds 1 per frame.
			curImpulse += contactForce * dt;

			if (curImpulse >= fallImpulse)
			{
				isFalling = true;

				body.SetMass(10);
				body.SetGravityScale(1);
			}
			contactForce = 0;
		}
	}

	void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		if (isFalling)
			return;

		Character obj = info.other.GetUserData() as Character;
		if (obj != null)
		{
			Vector2 vel = obj.GetUserVelocity();
			if (vel.y <= 0)
			{
				// Only characters not moving upward count; each contributes horizontal speed times
				// 2.5 plus gravity, scaled by its mass, so running across loads the platform
				// faster than standing.
				contactForce += (Mathf.Abs(vel.x) * MOVING_IMPULSE_SCALE + Game.Instance.GetGravity()) * obj.GetUserMass();
			}
		}
	}
}
