/*
 * An enemy that waits until the player is close enough to meet it, then shuttles between its start
 * position and a destination offset. UpdateState moves it from IDLE to PATROL, moves the body each
 * frame, switches to ALERT once the player is within alertRange, and turns around within one unit
 * of either end. A looping sound starts once sound loading is done and fades with horizontal
 * distance to the player. It dies when its hit points run out or when it touches the player, and
 * its sound pack is unloaded when the death sound ends or, if it never died, on unspawn.
 */
using RALNELIO;
using UnityEngine;

public class Probe : Character
{
    // Constants
	private readonly float MAX_SOUND_DISTANCE = 5.0f;

    // Member Variables
	private State state;
	private float meetTime;
	private Vector2 startPos;
	private Vector2 destPos;
	private Vector2 moveToPos;
	public float DestPosX;
	public float DestPosY;
    protected Transform displayNode;
	private Animator animator;
	private float speed;
	private int hp;
	private Vector2 moveDirection;
	private float alertRange;
	private bool isAlert;
	private AudioSource sound;
	private bool isDie;
	
    // Member Functions
	public static void ResetPool(GameObject obj)
	{
		Transform displayNode = obj.transform.Find("Display");
		Animator animator = displayNode.GetComponent<Animator>();
		animator.SetBool("Alert", false);
		animator.SetTrigger("Reset");
	}

	public static void ResetExplosionPool(GameObject obj)
	{
		ParticleSystem particleSystem = obj.GetComponent<ParticleSystem>();
		// Rewinds a pooled explosion's particle system to its start.
		particleSystem.time = 0.0f;
	}

    public override void Reset()
    {
        base.Reset();
		this.state = State.IDLE;
		// The alert radius is set to 12 units on every reset.
		alertRange = 12;
		isAlert = false;
		isDie = false;
		sound = null;
        // SetGameObject fills these again; SetDirection and SetState rely on them.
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
        body.SetCategory(Category.CATEGORY_ENEMY);
        body.SetStatic(false);
        body.SetMass(1);
        body.SetGravityScale(0);
		body.SetMask(Category.CATEGORY_BULLET | Category.CATEGORY_PLAYER);
    }
    
    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);
        // The object def is expected to be a UFOPatrolEnemyDef for these reads.
        UFOPatrolEnemyDef ufoPatrolEnemyDef = objectDef as UFOPatrolEnemyDef;
		meetTime = ufoPatrolEnemyDef.meetTime;
		this.hp = ufoPatrolEnemyDef.hp;
		DestPosX = ufoPatrolEnemyDef.DestPosX;
		DestPosY = ufoPatrolEnemyDef.DestPosY;
		destPos = new Vector2(DestPosX, DestPosY);
        this.speed = ufoPatrolEnemyDef.speed;
    }

	protected override void PostInit()
	{
		base.PostInit();
        startPos = position;
        // The destination is an offset from the spawn position. For example, start (10,2) with
        // DestPos (5,-1) gives destPos (15,1). Rebuilding from DestPosX and DestPosY here uses any
        // values set on them before this call.
        destPos = new Vector2(DestPosX, DestPosY);
        destPos = startPos + destPos;

		SoundMgr.Instance.LoadSoundPack("Enemy_Probe");
	}

	private void UpdateDirection()
	{
        if (Game.Instance.GetPlayerPosition().x < position.x)
		{
			SetDirection(-1);
		}
		else
		{
			SetDirection(1);
		}
	}

	private bool IsPlayerInCircle(float radius)
	{
		Vector2 playerPos = Game.Instance.GetPlayerPosition();
        Vector2 pos = position;
		// Squared distances are compared to avoid a square root; a player exactly on the edge
		// counts as outside.
		if (Vector2.SqrMagnitude(playerPos - pos) < radius * radius)
		{
			return true;
		}
		return false;
	}

	public override void InitSectionProperties(string[] properties)
	{
		if (properties == null || properties.Length < 1)
		{
			return;
		}
		// Section data adds a delay to meetTime and replaces the destination offset. The invariant
		// culture makes '.' the decimal separator regardless of device locale.
		float eventTime = float.Parse(properties[0], System.Globalization.CultureInfo.InvariantCulture);
		meetTime = meetTime + eventTime;
		DestPosX = float.Parse(properties[1], System.Globalization.CultureInfo.InvariantCulture);
		DestPosY = float.Parse(properties[2], System.Globalization.CultureInfo.InvariantCulture);
	}

	private void SetState(State newState)
	{
		if (newState == state)
		{
			return;
		}
		state = newState;
		if (state == State.ALERT)
		{
			animator.SetTrigger("Alert");
		}
	}

	private bool ShouldChasePlayer()
	{
        if (!Game.Instance.IsPlayerPlaying())
        {
            return false;
        }
        Vector2 playerPos = Game.Instance.GetPlayerPosition();
        // Only a player to the left counts. The time the player needs to cover the horizontal gap
        // at its target speed is compared with meetTime. For example, a gap of 30 at speed 15
        // takes 2 s, which triggers the chase when meetTime is above 2.
        if (position.x > playerPos.x)
		{
			float distToPlayer = (position.x - playerPos.x);
            float playerSpeed = Game.Instance.GetPlayerTargetSpeed();
			float time = distToPlayer / playerSpeed;
			if (time < meetTime)
			{
				return true;
			}
		}
		return false;
	}

	protected override void UpdateState(float dt)
	{
		UpdateDirection();
        if (state == State.IDLE)
        {
			if (ShouldChasePlayer())
			{
				// Facing is forced left here, overriding UpdateDirection for this frame.
				SetDirection(-1);
				moveToPos = destPos;
				moveDirection = (moveToPos - startPos).normalized;
				SetState(State.PATROL);
			}
        }
		else if (state == State.PATROL || state == State.ALERT)
		{
			// Velocity is reapplied every frame along the current leg at the def's speed.
			body.SetVelocityX(moveDirection.x * speed);
			body.SetVelocityY(moveDirection.y * speed);

			// isAlert is cleared only by Reset, so ALERT is entered once per spawn and the state
			// then stays ALERT while patrolling.
			if (!isAlert && IsPlayerInCircle(alertRange))
			{
				isAlert = true;
				SetState(State.ALERT);
			}

			if (Vector2.Distance(position, moveToPos) <= 1)
			{
				moveDirection *= -1f;
                // Dividing x by its absolute value gives -1 or 1 for the new facing.
                SetDirection((int)(moveDirection.x/Mathf.Abs(moveDirection.x)));
                // The next target alternates between the two ends of the path.
                if (moveToPos == startPos)
				{
					moveToPos = destPos;
				}
				else
				{
					moveToPos = startPos;
				}
			}
		}
		if (sound != null)
		{
			float playerPositionX = Game.Instance.GetPlayerPosition().x;
			// Volume is full within 5 units horizontally, then falls off as 5 / distance. For
			// example, 20 units away gives 0.25.
			sound.volume = MAX_SOUND_DISTANCE / Mathf.Max(Mathf.Abs(playerPositionX - position.x), MAX_SOUND_DISTANCE);
		}
		else if (!SoundMgr.Instance.IsLoadingSound())
		{
			sound = SoundMgr.Instance.PlaySFX_Enemy(SoundDefine.ENEMY.PROBE_ENEMY_LOOP, true, true);
		}
	}

	public override void SetDirection(int direction)
	{
		base.SetDirection(direction);
		Vector3 scale = displayNode.localScale;
		// The Display node's x scale is flipped only when its sign disagrees with the facing, so
		// repeated calls keep the same sign.
		if (Mathf.Sign(direction) != Mathf.Sign(scale.x))
		{
			scale.x = -scale.x;
		}
		displayNode.localScale = scale;
	}

	public override bool Die()
	{
		// None of the death effects below run when the base Die returns false.
		if (!base.Die())
		{
			return false;
		}
		
		Game.Instance.NotifyEnemyKill(position, name);
        if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0)
        {
            var go = ObjectSpawner.Instance.SpawnGameObject("BBBEnemyDeath", null);
            go.transform.localPosition = position + GetCenterOffset();
        }
        
		AudioSource deathSound = SoundMgr.Instance.PlaySFX_Enemy(SoundDefine.ENEMY.PROBE_ENEMY_DIE, false, false);
		// The pack is unloaded only after the death sound reports that it has finished.
		var soundfinish = deathSound.gameObject.AddComponent<SoundFinishPlayingNotice>();
		soundfinish.OnSoundFinish += OnDeadSoundFinish;

		isDie = true;
		return true;
	}

	private void OnDeadSoundFinish()
	{
		SoundMgr.Instance.UnloadSoundPack("Enemy_Probe");
	}

	public override void Unspawn()
	{
		base.Unspawn();
		if (sound != null)
		{
			sound.Stop();
			GameObject.Destroy(sound.gameObject);
		}

		// A probe that died unloads its pack from OnDeadSoundFinish instead, so the pack is
		// unloaded exactly once either way.
		if (!isDie)
		{
			SoundMgr.Instance.UnloadSoundPack("Enemy_Probe");
		}
	}

    public override bool GetHit(int damage, CollisionInfo info)
    {
        if (needUnspawn) return false;
        // Returns false only when the probe survives the hit. A killing hit, or a hit on a probe
        // already at zero hp, returns true.
        if (hp > 0)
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

	protected override void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		base.CollisionCheck(info);
		if (info.other.GetCategory() ==  Category.CATEGORY_PLAYER)
		{
			Player player = info.other.GetUserData() as Player;
			if (player != null)
			{
				// Both branches kill the probe on player contact; an invincible player is also
				// made angry.
				if (player.IsInvincible())
				{
					player.SetAngry();
					Die();
				}
				else
				{
					Die();
				}
			}
		}
	}

	private enum State
	{
		IDLE,
		PATROL,
		FALL,
		ALERT
	}
}
