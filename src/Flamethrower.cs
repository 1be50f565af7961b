/*
 * Flame emitter that damages enemies through a pool of five sensor circles fired from
 * basePosition. While active, Run enables a free body every 0.1 s, launches it along the current
 * swaying direction and tracks its remaining life in activeCollisionInfos; each live body grows
 * from half to full radius over 0.4 s and is disabled when its life ends. End stops the particles
 * and unspawns the object 0.5 s later, and SyncPosition rotates the display to follow the sway.
 */
using UnityEngine;
using System.Collections.Generic;

public class Flamethrower : LevelObject
{
	/// <summary>
	/// With a spawn every 0.1 s and a 0.4 s lifetime, about four bodies are live at a time, within
	/// this pool of five.
	/// </summary>
	const int MAX_COLLISION = 5;
	const float COLLISION_RADIUS = 2;
	const float COLLISION_SPAWN_DELAY = 0.1f;
	const float COLLISION_LIFETIME = 0.4f;
	const float COLLISION_SPEED = 40;
	const float COLLISION_START_SCALE = 0.5f;
	const float END_TIME = 0.5f;
	const float ROTATE_PERIOD = 0.65f;
	const float ROTATE_RANGE = 10;

	/// <summary>
	/// Pairs a launched body with its remaining lifetime; entries are compacted in Run as they
	/// expire.
	/// </summary>
	struct ActiveCollisionInfo
	{
		public RALNELIO.Body body;
		public float lifeTime;
	};
	int damage;
	RALNELIO.Body[] collisionBodies;
	float collisionSpawnTimer;

	Vector2 basePosition;

	Transform displayNode;
	ParticleSystem ps;

	bool isActive;
	float endTimer;
	float time;

	float direction;
	float oldDirection;

	List<ActiveCollisionInfo> activeCollisionInfos;

	public Flamethrower()
	{
		collisionBodies = new RALNELIO.Body[MAX_COLLISION];
		activeCollisionInfos = new List<ActiveCollisionInfo>();
	}

	public override void Reset()
	{
		base.Reset();
		

		isStatic = false;
		damage = 1;

		collisionSpawnTimer = 0;
		activeCollisionInfos.Clear();

		isActive = true;

		// -90 degrees is the centre of the sway range.
		direction = oldDirection = -90;

		displayNode = null;
		ps = null;

		shouldUnspawnOOB = false;
		time = 0;
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);

		displayNode = transform.Find("Display");
		ps = displayNode.GetComponent<ParticleSystem>();
	}

	protected override void PostInit()
	{
		base.PostInit();

		// collision
		for (int i = 0; i < MAX_COLLISION; ++i)
		{
			RALNELIO.Body body = Game.Instance.GetBody();
			body.Setup();

			RALNELIO.Shape shape = Game.Instance.GetShape();
			shape.SetupCircle(Vector2.zero, COLLISION_RADIUS);
			body.AddShape(shape);

			body.SetCategory(BODY_TYPE.LEVEL_STATIC);
			body.SetMask(BODY_TYPE.ENEMY);
			body.SetStatic(false);
			body.SetGravityScale(0);
			body.SetSensor(true);
			body.SetEnabled(false);

			body.SetCollisionNotifyCallback(CollisionCheck);

			Game.Instance.AddBody(body);

			collisionBodies[i] = body;
		}
		RALNELIO.Shape firstShape = collisionBodies[0].GetShape(0);
		for (int i = 1; i < MAX_COLLISION; ++i)
		{
			collisionBodies[i].GetShape(0).SetParent(firstShape);
		}

		ps.Play();
	}

	public void End()
	{
		if (isActive)
		{
			SetParent(null);
			isActive = false;
			endTimer = END_TIME;
			ps.Stop();
		}
	}

	public void SetDamage(int damage)
	{
		this.damage = damage;
	}

	void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		// Each circle damages a character only on the first frame of contact.
		if (info.existingTime == 0)
		{
			Character obj = info.other.GetUserData() as Character;
			if (obj != null)
			{
				obj.GetHit(damage, info);
			}
		}
	}

	RALNELIO.Body GetFreeBody()
	{
		for (int i = 0; i < MAX_COLLISION; ++i)
		{
			if (collisionBodies[i] != null && !collisionBodies[i].IsEnabled())
				return collisionBodies[i];
		}

		return null;
	}

	public void SetBasePosition(Vector2 position)
	{
		basePosition = position;
	}

	void ScaleBody(RALNELIO.Body body, float scale)
	{
		body.SetScale(scale);
		body.GetShape(0).SetRadius(scale * COLLISION_RADIUS);
	}

	public override void Run(float dt)
	{
		base.Run(dt);

		time += dt;

		oldDirection = direction;
		// Sways 10 degrees either side of -90 every 0.65 s; at a quarter period (time 0.1625) the
		// direction is -80.
		direction = -90 + ROTATE_RANGE * Mathf.Sin(time / ROTATE_PERIOD * Mathf.PI * 2);

		int numCollisions = activeCollisionInfos.Count;
		int newNumCollisions = 0;
		for (int i = 0; i < numCollisions; ++i)
		{
			// A struct copy, so changes must be written back into the list.
			ActiveCollisionInfo info = activeCollisionInfos[i];

			info.lifeTime -= dt;
			if (info.lifeTime > 0)
			{
				// Scale grows linearly with age; with 0.2 s of life left it is 0.5 + 0.5 * 0.5 =
				// 0.75.
				ScaleBody(info.body, 
					COLLISION_START_SCALE + (1 - COLLISION_START_SCALE) * (1 - info.lifeTime / COLLISION_LIFETIME));
				// Survivors are shifted to the front in place; the tail of expired entries is
				// removed afterwards.
				activeCollisionInfos[newNumCollisions] = info;
				++newNumCollisions;
			}
			else
			{
				// A disabled body becomes available to GetFreeBody again.
				info.body.SetEnabled(false);
				info.body = null;

				activeCollisionInfos[i] = info;
			}
		}

		if (newNumCollisions < numCollisions)
		{
			activeCollisionInfos.RemoveRange(newNumCollisions, numCollisions - newNumCollisions);
		}

		if (!isActive)
		{
			endTimer -= dt;
			// Unspawns once END_TIME has run out after End.
			if (endTimer < 0)
			{
				MarkUnspawn();
				return;
			}
		}
		else
		{
			collisionSpawnTimer -= dt;
			if (collisionSpawnTimer < 0)
			{
				RALNELIO.Body body = GetFreeBody();
				// spawn
				if (body != null)
				{
					body.SetEnabled(true);
					body.Init(basePosition);
					ScaleBody(body, COLLISION_START_SCALE);
					// At -90 degrees this gives (-sin(-90), cos(-90)) * 40 = (40, 0), straight to
					// the right.
					Vector2 vel = new Vector2(-Mathf.Sin(direction * Mathf.Deg2Rad), Mathf.Cos(direction * Mathf.Deg2Rad)) * COLLISION_SPEED;
					body.SetVelocity(vel);
				}

				activeCollisionInfos.Add(new ActiveCollisionInfo()
				{
					body = body,
					lifeTime = COLLISION_LIFETIME
				});

				collisionSpawnTimer = COLLISION_SPAWN_DELAY;
			}
		}
	}

	/// <summary>
	/// Left empty, so the base PostRun is not called.
	/// </summary>
	public override void PostRun(float dt)
	{

	}

	public override void SyncPosition(float ratio = 1)
	{
		// Interpolates between the previous and current sway angle by the frame ratio.
		displayNode.rotation = Quaternion.Euler(0, 0, Mathf.Lerp(oldDirection, direction, ratio));
	}

	public override void Unspawn()
	{
		base.Unspawn();

		// Removes every pooled body from the physics world and clears the slot.
		for (int i = 0; i < MAX_COLLISION; ++i)
		{
			if (collisionBodies[i] != null)
			{
				Game.Instance.RemoveBody(collisionBodies[i]);
				collisionBodies[i] = null;
			}
		}

		activeCollisionInfos.Clear();
	}
}
