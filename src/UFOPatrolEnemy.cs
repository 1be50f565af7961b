/*
 * Flying enemy that hovers until the player, to its left, would reach it within meetTime seconds,
 * then flies back and forth between its spawn point and an offset destination. It ignores gravity,
 * enters ALERT the first time the player comes within alertRange, and dies on any player contact
 * or when its hit points run out, spawning an explosion. Its sound pack is loaded in PostInit and
 * unloaded in Unspawn unless it died.
 */
using System.Globalization;
using UnityEngine;

public class UFOPatrolEnemy : Character
{
	enum State
	{
		IDLE,
		PATROL,
		FALL,
		ALERT,
	}

	State state;
	/// <summary>
	/// Seconds of player travel that start the patrol; section properties can add a bias to it.
	/// </summary>
	float meetTime;
	Vector2 startPos;
	Vector2 destPos;
	/// <summary>
	/// Current patrol target, alternating between startPos and destPos.
	/// </summary>
	Vector2 moveToPos;
	/// <summary>
	/// Offset of the destination from the spawn point, taken from the def or from section
	/// properties.
	/// </summary>
	public float DestPosX;
	public float DestPosY;
	protected Transform displayNode = null;
	Animator animator;
	float speed;
	int hp;
	/// <summary>
	/// Unit direction of patrol travel, reversed at each end.
	/// </summary>
	Vector2 moveDirection;
	float alertRange;
	/// <summary>
	/// Latches the first alert, so ALERT is entered at most once per spawn.
	/// </summary>
	bool isAlert = false;
	AudioSource sound = null;
	bool isDie = false;
	/// <summary>
	/// Horizontal distance within which the sound plays at full volume.
	/// </summary>
	readonly float MAX_SOUND_DISTANCE = 5f;

	public UFOPatrolEnemy()
	{
	}

	/// <summary>
	/// Pool callback that clears the Display animator's flags and fires Reset; it expects a Display
	/// child with an Animator.
	/// </summary>
	public static void ResetPool(GameObject obj)
	{
		var displayNode = obj.transform.Find("Display");
		var animator = displayNode.GetComponent<Animator>();
		animator.SetBool("Fly", false);
		animator.SetBool("Away", false);
		animator.SetBool("Alert", false);
		animator.SetTrigger("Reset");
	}

	/// <summary>
	/// Rewinds the explosion particles to their start so a pooled explosion replays from the
	/// beginning.
	/// </summary>
	public static void ResetExplosionPool(GameObject obj)
	{
		var particle = obj.GetComponent<ParticleSystem>();
		particle.time = 0f;
	}

	public override void Reset()
	{
		base.Reset();

		state = State.IDLE;
		// alertRange is fixed here rather than read from the def, so every spawn uses 12.
		alertRange = 12.0f;
		isAlert = false;
		isDie = false;
		sound = null;
		displayNode = null;
		animator = null;
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);

		displayNode = transform.Find("Display");
		animator = displayNode.GetComponent<Animator>();
	}

	protected override void SetupBody()
	{
		base.SetupBody();

		body.SetCategory(RALNELIO.Category.ENEMY);
		body.SetStatic(false);
		body.SetMass(1.0f);
		body.SetGravityScale(0);
		body.SetMask(
			RALNELIO.CollisionMask.DYNAMIC
			| RALNELIO.CollisionMask.SENSOR 
			| RALNELIO.CollisionMask.PLAYER
			);
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);
		var def = objectDef as UFOPatrolEnemyDef;
		meetTime = def.meetTime;
		hp = def.hp;
		DestPosX = def.DestPosX;
		DestPosY = def.DestPosY;
		destPos = new Vector2(DestPosX, DestPosY);
		speed = def.speed;
	}

	protected override void PostInit()
	{
		base.PostInit(); 
		startPos = position;
		// Rebuilt from DestPosX/Y and made absolute; e.g. spawn (20,3) with offset (-6,2) gives
		// destPos (14,5).
		destPos = new Vector2(DestPosX, DestPosY);
		destPos = startPos + destPos;
		SoundMgr.Instance.LoadSoundPack("Enemy_UFOEnemy");
	}

	void UpdateDirection()
	{
		if (Game.Instance.GetPlayerPosition ().x < position.x) {
			SetDirection (-1);
		}
		else
		{
			SetDirection (1);
		}
	}

	private bool IsPlayerInCircle(float radius)
	{
		Vector2 playerPosition = Game.Instance.GetPlayerPosition(); 
		Vector2 circlePos = position;
		if (Vector2.SqrMagnitude(playerPosition - circlePos) < radius * radius)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Properties are a time bias, destination x and destination y, parsed with invariant culture;
	/// one or two entries make the later indexes throw.
	/// </summary>
	public override void InitSectionProperties(string[] properties)
	{
		if(properties == null || properties.Length < 1) return;

		float randomTimeBias = float.Parse(properties[0], CultureInfo.InvariantCulture);
		meetTime += randomTimeBias;

		DestPosX = float.Parse(properties[1], CultureInfo.InvariantCulture);
		DestPosY = float.Parse(properties[2], CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Only ALERT has an entry action, the Alert animator trigger.
	/// </summary>
	void SetState(State newState)
	{
		if (newState == state) {
			return;
		}
		state = newState;
		if (state == State.ALERT) {
			animator.SetTrigger ("Alert");
		}
	}

	/// <summary>
	/// Estimates when the player reaches the enemy; e.g. 20 units away at speed 10 takes 2 seconds,
	/// which starts a chase if meetTime is above 2. A target speed of zero gives infinity, so no
	/// chase starts.
	/// </summary>
	private bool ShouldChasePlayer()
	{
		if(!Game.Instance.IsPlayerPlaying())
			return false;

		Vector2 playerPosition = Game.Instance.GetPlayerPosition(); 
		if (position.x > playerPosition.x) {
			float distance = position.x - playerPosition.x;
			float playerSpeed = Game.Instance.GetPlayerTargetSpeed();
			float time = distance / playerSpeed;
			if (time < meetTime) {
				return true;
			}
		}
		return false;
	}

	protected override void UpdateState(float dt)
	{
		// Facing follows the player on every frame; the turnaround below overrides it only until
		// the next call.
		UpdateDirection ();
		if (state == State.IDLE) {
			bool alert = ShouldChasePlayer ();
			if (alert) {
				SetDirection (-1);
				moveToPos = destPos;
				// The route is fixed as a unit vector from start to destination, e.g. offset
				// (-6,2) gives about (-0.95, 0.32).
				moveDirection = (moveToPos - startPos).normalized;
				SetState (State.PATROL);
			}
		}
		else if (state == State.PATROL || state == State.ALERT) {
			// Velocity is set every frame, so the UFO moves at a constant speed along
			// moveDirection.
			body.SetVelocityX(moveDirection.x * speed);
			body.SetVelocityY(moveDirection.y * speed);
			if (!isAlert && IsPlayerInCircle (alertRange)) {
				isAlert = true;
				SetState(State.ALERT);
			}

			// Within one unit of the target, the direction reverses and the target swaps; the
			// tolerance covers the overshoot from frame-sized steps.
			if (Vector2.Distance (position, moveToPos) <= 1) {
				moveDirection *= -1;
				SetDirection((int)(moveDirection.x / Mathf.Abs(moveDirection.x)));
				if (moveToPos == startPos) {
					moveToPos = destPos;
				}
				else {
					moveToPos = startPos;
				}
			}
		}

		if(sound != null) {
			var playerXPos = Game.Instance.GetPlayerPosition().x;	  
			// Volume is 1 within 5 units horizontally and 5 divided by the distance beyond that,
			// e.g. 10 units gives 0.5.
			sound.volume = MAX_SOUND_DISTANCE / Mathf.Max(Mathf.Abs(playerXPos - position.x), MAX_SOUND_DISTANCE);
		}
	}

	public override void SetDirection(int direction)
	{
		base.SetDirection(direction);

		Vector3 scale = displayNode.localScale;

		if (Mathf.Sign(direction) != Mathf.Sign(scale.x))
		{
			scale.x = -scale.x;
		}

		displayNode.localScale = scale;
	}

	public override bool Die()
	{
		// The kill report and explosion happen only when base.Die succeeds; the explosion is
		// placed at the body centre.
		if(!base.Die())
			return false;

		Game.Instance.NotifyEnemyKill(position, name);

		var obj = ObjectSpawner.Instance.SpawnGameObject("UFOExplosion", null);
		obj.transform.localPosition = position + GetCenterOffset();

		isDie = true;

		return true;
	}

	private void OnDeadSoundFinish() {
		SoundMgr.Instance.UnloadSoundPack("Enemy_UFOEnemy");
	}

	public override void Unspawn() {
		base.Unspawn();

		if(sound != null) {
			sound.Stop();
			UnityEngine.Object.Destroy(sound.gameObject);
		}

		// if UFOPatrolEnemy killed by user, don't unload sound there. Sound will be unloaded when it finished playing.
		if(!isDie) {
			SoundMgr.Instance.UnloadSoundPack("Enemy_UFOEnemy");
		}
	}

	/// <summary>
	/// Returns true when this hit kills the UFO or its hp is already used up, and false while it
	/// survives or once it is unspawning; e.g. hp 2 and damage 1 returns false, and the next hit
	/// kills it.
	/// </summary>
	public override bool GetHit(int damage, RALNELIO.CollisionInfo info)
	{
		if(needUnspawn)
		{
			return false;
		}

		if(hp > 0)
		{
			hp -= damage;

			if (hp <= 0)
			{
				Die();
			}
			else
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Any player contact destroys the UFO; invincibility only adds the angry reaction.
	/// </summary>
	protected override void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		base.CollisionCheck (info);
		if (info.other.GetCategory () == RALNELIO.Category.PLAYER) {
			Player player = info.other.GetUserData () as Player;
			if (player != null) {
				if (player.IsInvincible ()) {
					player.SetAngry ();
					Die ();
				}
				else {
					Die ();
				}
			}
		}
	}
}
