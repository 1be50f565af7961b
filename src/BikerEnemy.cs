/*
 * An enemy that rides a bike toward the player and takes two hits: the first ejects the rider, the
 * second kills. UpdateState counts down invincibility and applies a pending eject. It then steps
 * an IDLE/RUN/JUMP/FALL state machine that starts chasing once ShouldChasePlayer predicts a
 * meeting within meetTime. The wheel angle is integrated from horizontal speed, and Run saves the
 * previous angle before base.Run so SyncPosition can interpolate the wheels between steps.
 * Touching an invincible player kills the biker, and touching any other living player kills the
 * player.
 */
using UnityEngine;
using System.Collections.Generic;

public class BikerEnemy : Character
{
	enum State
	{
		IDLE,
		RUN,

		FALL,
		JUMP,
	}

	State state;

	float timer;
	/// <summary>
	/// Cleared for good by the eject; the wheel updates and the chase speed depend on it.
	/// </summary>
	bool isOnBike;

	float meetTime; // when player is near
	float rideSpeed;
	float runSpeed;

	float ejectHeight; // when collide biker will jump up
	float ejectInvincibleTime;

	float wheelRadius;

	Transform bikeNode;
	List<Transform> bikeWheelNodes;
	
	/// <summary>
	/// Set by GetHit and handled on the next UpdateState, so the eject happens inside the state
	/// update rather than in the hit call.
	/// </summary>
	bool needEject;
	bool isInvincible;

	float oldWheelRotateAngle;
	float wheelRotateAngle;

	bool isChasing;

	public BikerEnemy()
	{
		bikeWheelNodes = new List<Transform>();
	}

	public override void Reset()
	{
		base.Reset();

		state = State.IDLE;

		isOnBike = true;

		timer = 0;

		needEject = false;
		isInvincible = false;

		isChasing = false;

		bikeNode = null;
		bikeWheelNodes.Clear();

		oldWheelRotateAngle = wheelRotateAngle = 0;
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);

		bikeNode = transform.Find("Bike");

		// Only direct children of the Bike node named exactly "Wheel" are rotated.
		for(int i = 0, count = bikeNode.childCount; i < count; i++)
		{
			Transform child = bikeNode.GetChild(i);
			if(child.name.Equals("Wheel"))
			{
				bikeWheelNodes.Add(child);
			}
		}
	}

	protected override void SetupBody()
	{
		base.SetupBody();

		body.SetCategory(RALNELIO.Body.BODY_CATEGORY_ENEMY);
		body.SetStatic(false);
		body.SetMass(1);

		body.SetMask(179);
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);

		meetTime = GetObjectPropertyAsFloat("MeetTime");
		rideSpeed = GetObjectPropertyAsFloat("RideSpeed");
		runSpeed = GetObjectPropertyAsFloat("RunSpeed");
		ejectHeight = GetObjectPropertyAsFloat("EjectHeight");
		ejectInvincibleTime = GetObjectPropertyAsFloat("EjectInvincibleTime");
		wheelRadius = GetObjectPropertyAsFloat("WheelRadius");
	}

	public override void InitSectionProperties(string[] properties)
	{
		if(properties == null || properties.Length < 1)
		{
			return;
		}

		// put an offset to meet time at init, see it as extended gap
		float offset = float.Parse(properties[0], System.Globalization.CultureInfo.InvariantCulture);
		meetTime += offset;
	}

	void SetState(State newState)
	{
		if(newState == state)
		{
			return;
		}

		state = newState;
	}

	bool ShouldChasePlayer()
	{
		if(!Game.Instance.IsPlayerPlaying())
		{
			return false;
		}

		Vector2 playerPosition = Game.Instance.GetPlayerPosition();
		
		if(position.x > playerPosition.x)
		{
			float relativeDistance = position.x - playerPosition.x;
			float playerTargetSpeed = Game.Instance.GetPlayerTargetSpeed();

			// Closing speed is the player's speed plus the biker's own speed, since the biker
			// heads left toward the player. Example: 20 units ahead, player speed 8 and ride speed
			// 2 give 2 s, so the chase starts if meetTime is above 2.
			float timeToPlayer = relativeDistance / (playerTargetSpeed + ((isOnBike) ? rideSpeed : runSpeed));
			
			if(timeToPlayer < meetTime)
			{
				return true;
			}
		}

		return false;
	}

	protected override void UpdateState(float dt)
	{
		// Invincibility lasts ejectInvincibleTime seconds from the eject.
		if(isInvincible)
		{
			timer -= dt;
			if(timer < 0)
			{
				isInvincible = false;
			}
		}

		if(needEject)
		{
			needEject = false;

			isOnBike = false;
			isInvincible = true;

			timer = ejectInvincibleTime;

			// launch up
			body.SetVelocityY(Game.Instance.GetJumpSpeed(body, ejectHeight));

			// remove bike shape
			RALNELIO.Shape shape = body.RemoveShapeAt(1);

			if(shape != null)
			{
				Game.Instance.ReturnShape(shape);
			}

			// hide bike
			bikeNode.gameObject.SetActive(false);

			// only the bodyshape now
			SetState(State.JUMP);
			return;
		}

		// control the bike and wheel
		if(state == State.IDLE)
		{
			// falling
			if(groundContact)
			{
				if(ShouldChasePlayer())
				{
					isChasing = true;

					// The player is at a smaller x, so the biker turns to -1 to head toward it.
					SetDirection(-1);

					SetState(State.RUN);
				}
			}
			else
			{
				SetState(State.FALL);
			}
		}
		else if(state == State.RUN)
		{
			// falling
			if(groundContact)
			{
				// control X velocity
				float speed = isOnBike ? rideSpeed : runSpeed;
				
				float groundSpeed = GetMoveGroundSpeed(speed * direction);
				body.SetVelocityX(groundSpeed);
			}
			else
			{
				SetState(State.FALL);
			}
		}
		else if(state == State.JUMP)
		{
			// falling
			if(body.GetVelocity().y <= 0)
			{
				if(groundContact)
				{
					if(isChasing)
					{
						SetState(State.RUN);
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
		}
		else if(state == State.FALL)
		{
			if(groundContact)
			{
				if(isChasing)
				{
					SetState(State.RUN);
				}
				else
				{
					SetState(State.IDLE);
				}
			}
		}

		// control the wheel rotation
		if(groundContact && isOnBike)
		{
			// Rolling angle change is speed over radius: 4 units/s with radius 0.5 and dt 0.02
			// turns the wheel by -0.16 rad.
			wheelRotateAngle -= (body.GetVelocity().x / wheelRadius) * dt;
		}
	}

	public override void Run(float dt)
	{
		// record old value, need to be retrieved in sync play
		if(isOnBike)
		{
			oldWheelRotateAngle = wheelRotateAngle;
		}

		base.Run(dt);
	}

	public override bool GetHit(int damage, RALNELIO.CollisionInfo info)
	{
		if(isInvincible)
		{
			return false;
		}

		// A hit on the bike only schedules the eject and doesn't count as a kill.
		if(isOnBike)
		{
			needEject = true;
			return false;
		}

		// die
		Die();

		return true;
	}

	public override void SyncPosition(float ratio = 1)
	{
		// sync bike wheel
		base.SyncPosition(ratio);

		if(isOnBike)
		{
			// Angles are kept in radians and converted to degrees for the transform.
			Vector3 angle = Vector3.forward * Mathf.Lerp(oldWheelRotateAngle, wheelRotateAngle, ratio) * Mathf.Rad2Deg;

			for(int i = 0, count = bikeWheelNodes.Count; i < count; i++)
			{
				bikeWheelNodes[i].localEulerAngles = angle;
			}
		}
	}

	protected override void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		base.CollisionCheck(info);
		
		// collision with player
		int flags = info.other.GetCategory();
		
		// Exact match on the player category, unlike the bitwise test in Barrel.
		if(flags == RALNELIO.Body.BODY_CATEGORY_PLAYER)
		{
			// check collision with player in invincible state
			Player player = info.other.GetUserData() as Player;
			if(player != null)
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
