/*
 * A rolling wheel hazard that waits off to the right, then rolls left under gravity and kills a
 * non-invincible player on contact. PostInit sizes the body and the display from the radius of the
 * first shape. It then either starts rolling at once or shows a notice arrow. After that,
 * UpdateState drives a WAIT, ROLL, FALL state machine each step. While waiting, the wheel sits
 * ahead of its placed x by the distance it would roll in the time the player needs to reach that
 * x, so the two meet near the placed spot. Run and SyncPosition share oldRotateAngle and
 * rotateAngle to interpolate the drawn spin between steps.
 */
using System;
using UnityEngine;

public class Wheel : Character
{
	private Wheel.State state;

	/// <summary>
	/// Y level a falling Big wheel must cross downward to play the water sound, and only in the
	/// listed environments.
	/// </summary>
	private float WATER_FALL_POS_Y = -3.5f;

	private Transform displayNode;

	private float speed;

	private float density;

	/// <summary>
	/// Angle at the start of the current Run step; SyncPosition lerps from here to rotateAngle.
	/// </summary>
	private float oldRotateAngle;

	private float rotateAngle;

	/// <summary>
	/// X where the wheel was placed in the level; the WAIT catch-up math measures from here.
	/// </summary>
	private float placePosX;

	private int hp;

	/// <summary>
	/// Circle area times density; it also lengthens the camera swipe on a hard landing.
	/// </summary>
	private float mass;

	private float radius;

	private AudioSource rollingSound;

	private float fallTime;

	/// <summary>
	/// Y from the previous FALL step, so the water sound fires only on the step that crosses the
	/// line.
	/// </summary>
	private float lastPositionY;

	public Wheel()
	{
	}

	/// <summary>
	/// Puts the wheel back in WAIT with 100 hp and zero spin. Out-of-bounds unspawning stays off
	/// until StartRoll turns it on.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		this.state = Wheel.State.WAIT;
		this.rotateAngle = 0f;
		this.oldRotateAngle = this.rotateAngle;
		this.shouldUnspawnOOB = false;
		this.hp = 100;
		this.displayNode = null;
		this.rollingSound = null;
	}

	/// <summary>
	/// Looks the Display child up lazily, because Reset clears the cached node.
	/// </summary>
	private Transform GetDisplayNode()
	{
		if (this.displayNode == null)
		{
			this.displayNode = base.transform.Find("Display");
		}
		return this.displayNode;
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);
		this.displayNode = base.transform.Find("Display");
		// The display stays hidden until StartRoll shows it.
		this.displayNode.gameObject.SetActive(false);
	}

	/// <summary>
	/// The body starts disabled and with no gravity, so the waiting wheel neither falls nor
	/// collides; StartRoll switches both on.
	/// </summary>
	protected override void SetupBody()
	{
		base.SetupBody();
		this.body.SetCategory(16);
		this.body.SetStatic(false);
		this.body.SetMask(147);
		this.body.SetGravityScale(0f);
		this.body.SetEnabled(false);
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);
		this.speed = base.GetObjectPropertyAsFloat("Speed");
		this.density = base.GetObjectPropertyAsFloat("Density");
	}

	protected override void PostInit()
	{
		// Example: radius 1 and density 2 give a mass of about 6.28 (π·1·1·2). The display is then
		// scaled by the radius and lifted by it.
		this.radius = this.body.GetShape(0).GetRadius();
		this.mass = Mathf.PI * this.radius * this.radius * this.density;
		this.body.SetMass(this.mass);
		Transform displayNode = this.GetDisplayNode();
		if (displayNode != null)
		{
			displayNode.localScale = new Vector3(this.radius, this.radius, 1f);
			displayNode.localPosition = new Vector3(displayNode.localPosition.x, this.radius, displayNode.localPosition.z);
		}
		// The rolling loop starts muted; UpdateState unmutes it only while the wheel touches
		// ground.
		this.rollingSound = SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.BOULDER_SMALL_SCROLL, true, true);
		if (this.rollingSound != null)
		{
			this.rollingSound.mute = true;
		}
		this.placePosX = this.position.x;
		float screenRight = Game.Instance.GetScreenRight();
		// If the left edge (placePosX + leftOffset) is already on screen the wheel rolls at once;
		// otherwise an arrow warns of it and it stays in WAIT.
		if (this.placePosX + this.leftOffset <= screenRight)
		{
			this.StartRoll();
		}
		else
		{
			base.SpawnNoticeArrow("WheelRightArrow", 20f);
		}
		this.lastPositionY = this.position.y;
	}

	/// <summary>
	/// Damage is subtracted from hp, which starts at 100. At 0 or below the wheel is marked for
	/// unspawn and true is returned; a 1000-damage punch removes it in one hit.
	/// </summary>
	public override bool GetHit(int damage, RALNELIO.CollisionInfo info)
	{
		this.hp -= damage;
		if (this.hp <= 0)
		{
			base.MarkUnspawn();
			return true;
		}
		return false;
	}

	/// <summary>
	/// The looping sound goes to PlayLastBreath with 0.5, and the reference is cleared so the sound
	/// is not touched again.
	/// </summary>
	public override void Unspawn()
	{
		base.Unspawn();
		if (this.rollingSound != null)
		{
			SoundMgr.Instance.PlayLastBreath(this.rollingSound, 0.5f);
			this.rollingSound = null;
		}
	}

	private void SetState(Wheel.State newState)
	{
		if (newState == this.state)
		{
			return;
		}
		this.state = newState;
	}

	/// <summary>
	/// Shows the display, turns on the body and gravity, and sets the leftward speed. It also
	/// enables out-of-bounds unspawning.
	/// </summary>
	private void StartRoll()
	{
		this.GetDisplayNode().gameObject.SetActive(true);
		this.body.SetEnabled(true);
		this.body.SetGravityScale(1f);
		this.body.SetVelocityX(-this.speed);
		this.SetState(Wheel.State.ROLL);
		this.shouldUnspawnOOB = true;
	}

	protected override void UpdateState(float dt)
	{
		if (this.state == Wheel.State.WAIT)
		{
			if (Game.Instance.HasPlayer())
			{
				float screenRight = Game.Instance.GetScreenRight();
				Vector2 playerPosition = Game.Instance.GetPlayerPosition();
				// Clamped at 0, so once the player passes placePosX the wheel waits at its placed
				// x. Example: placePosX 30, player x 10, player speed 10, wheel speed 5 gives time
				// 2, so the wheel waits at x 40.
				float moveDistance = Mathf.Max(this.placePosX - playerPosition.x, 0f);
				float playerTargetSpeed = Game.Instance.GetPlayerTargetSpeed();
				float time = moveDistance / playerTargetSpeed;
				float shouldPosX = this.placePosX + time * this.speed;
				this.SetPosition(new Vector2(shouldPosX, this.position.y));
				if (shouldPosX + this.leftOffset <= screenRight)
				{
					this.StartRoll();
				}
			}
		}
		else if (this.state == Wheel.State.ROLL)
		{
			// While the wheel has ground contact it keeps re-applying the leftward speed through
			// GetMoveGroundSpeed. Losing contact switches to FALL and restarts the fall timer.
			if (this.groundContact)
			{
				float moveGroundSpeed = this.GetMoveGroundSpeed(-this.speed);
				this.body.SetVelocityX(moveGroundSpeed);
			}
			else
			{
				this.fallTime = 0f;
				this.SetState(Wheel.State.FALL);
			}
		}
		else if (this.state == Wheel.State.FALL)
		{
			this.fallTime += dt;
			if (this.groundContact)
			{
				this.SetState(Wheel.State.ROLL);
				float moveGroundSpeed2 = this.GetMoveGroundSpeed(-this.speed);
				this.body.SetVelocityX(moveGroundSpeed2);
				// Only landings after more than 0.35 s in the air play a fall sound; a name
				// containing Big picks the big variant. They also swipe the camera for 0.375 s
				// plus 0.0025 s per unit of mass, so mass 100 gives 0.625 s.
				if (this.fallTime > 0.35f)
				{
					if (base.name.Contains("Big"))
					{
						SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.BOULDER_BIG_FALL, false, false);
					}
					else
					{
						SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.BOULDER_SMALL_FALL, false, false);
					}
					Game.Instance.SetGameCameraState(CameraState.SwipeDown, 0.375f + this.mass * 0.0025f);
				}
			}
			// Fires once per crossing. The previous Y must be above the line and the current Y at
			// or below it, and only for Big wheels in the three named environments.
			if (this.position.y <= this.WATER_FALL_POS_Y && this.lastPositionY > this.WATER_FALL_POS_Y && base.name.Contains("Big") && (string.Compare(Game.Instance.GetEnvironmentName(), "JungleBBB") == 0 || string.Compare(Game.Instance.GetEnvironmentName(), "JungleBBBNight") == 0 || string.Compare(Game.Instance.GetEnvironmentName(), "MothershipBBB") == 0))
			{
				SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.BOULDER_BIG_SCROLL_WATER, false, false);
			}
			this.lastPositionY = this.position.y;
		}
		// Runs in every state. Ground contact unmutes or restarts the rolling loop and advances
		// the spin by -vx / radius · dt radians; for example, vx -4, radius 2 and dt 0.5 add 1
		// rad.
		if (this.groundContact)
		{
			if (this.rollingSound != null)
			{
				this.rollingSound.mute = false;
			}
			else
			{
				this.rollingSound = SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.BOULDER_SMALL_SCROLL, true, true);
			}
			this.rotateAngle -= this.body.GetVelocity().x / this.radius * dt;
		}
		else if (this.rollingSound != null)
		{
			this.rollingSound.mute = true;
		}
	}

	/// <summary>
	/// Only category 2 contacts whose user data is a Player count. An invincible player destroys
	/// the wheel and turns angry, with particles only when the effect level option is above 0. Any
	/// other living player is killed.
	/// </summary>
	protected override void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		base.CollisionCheck(info);
		if (info.other.GetCategory() == 2)
		{
			Player player = info.other.GetUserData() as Player;
			if (player != null)
			{
				if (player.IsInvincible())
				{
					this.Die();
					player.SetAngry();
					if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0)
					{
						GameObject particles = ObjectSpawner.Instance.SpawnGameObject("DestroyedParticles", null);
						particles.transform.localPosition = this.position;
					}
					SoundMgr.Instance.PlaySFX_CharacterShared(SoundDefine.CHARACTER_SHARED.SHIELD_HIT_OBSTACLE);
				}
				else if (player.IsAlive())
				{
					Game.Instance.KillPlayer();
				}
			}
		}
	}

	public override void Run(float dt)
	{
		// Saves the angle before the base step advances it, which gives SyncPosition its starting
		// point.
		this.oldRotateAngle = this.rotateAngle;
		base.Run(dt);
	}

	public override void SyncPosition(float ratio = 1f)
	{
		base.SyncPosition(ratio);
		// Lerps the angle by ratio and converts radians to degrees (57.29578) for the Z Euler
		// angle.
		this.GetDisplayNode().localEulerAngles = Vector3.forward * Mathf.Lerp(this.oldRotateAngle, this.rotateAngle, ratio) * 57.29578f;
	}

	private enum State
	{
		WAIT,
		ROLL,
		FALL
	}
}
