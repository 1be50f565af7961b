/*
 * Ground enemy driven by a per-frame state machine. UpdateState picks idle, alert, chase, attack
 * or fall from the player's distance and side, and SwitchState applies each state's velocity and
 * animation once on entry. Damage through GetHit or any contact with the player leads to Dying,
 * which plays a sound, reports the kill, and then either removes the enemy at once or enters DEAD,
 * where a "Die" event given to CallEvent removes it. Stats come from a StaticEnemyDef, and the
 * Display child is mirrored to match the facing.
 */
using UnityEngine;

public class StaticEnemy : Character
{
	protected enum State {
		IDLE,
		CHASE_FRONT,
		CHASE_BACK,
		ATTACK,
		ALERT,
		FALL,
		DEAD,
	}

	protected Transform displayNode = null;
	protected int hp = 0;
	protected State state = State.IDLE;

	protected SoundDefine.ENEMY dieSFX;
    protected string deadFXName;

    /// <summary>
    /// Front values apply when the player is to the left (direction -1); back values apply when the
    /// player is to the right.
    /// </summary>
    protected float yRangeFront = 1.0f;
	protected float chaseRangeFront = 10.0f;
	/// <summary>
	/// Zero or less marks a stationary enemy, which reacts through its bite circle instead of
	/// chasing.
	/// </summary>
	protected float moveSpeedFront = 2.0f;
    
    protected float yRangeBack = 4.0f;
    protected float attackRange = 4.0f;
	protected float attackDelay = 3.0f;
	/// <summary>
	/// Counts down from attackDelay while attacking; reaching zero returns the enemy to IDLE.
	/// </summary>
	protected float attackDelayCounter = 0.0f;
    protected float maxChaseRangeBack = 10.0f;
    protected float startChaseRangeBack = 1.5f;
    /// <summary>
    /// Back chase speed as a fraction of the player's target speed, e.g. 0.9 of 8 gives 7.2.
    /// </summary>
    protected float moveSpeedBackPercentToPlayer = 0.90f;

    /// <summary>
    /// Centre of the bite circle relative to the enemy, with x mirrored by the facing.
    /// </summary>
    protected Vector2 biteOffset = new Vector2(1.0f, 1.0f);
    protected float biteRadius;
    /// <summary>
    /// Bite circle radius for stationary enemies, replaced by the def's biteArea.
    /// </summary>
    private float staticEnemyReactionRange = 5.0f;

    private float alertRange = 12.0f;

	protected Vector2 hitNormal;

	/// <summary>
	/// False makes Dying remove the enemy at once; true enters DEAD so removal waits for the Die
	/// event.
	/// </summary>
	protected bool hasDeathAnimation = false;

	public StaticEnemy()
	{

	}

	/// <summary>
	/// Returns a pooled enemy to IDLE with no attack timer; displayNode is looked up again in
	/// SetGameObject.
	/// </summary>
	public override void Reset()
	{
		base.Reset();

		attackDelayCounter = 0.0f;
		state = State.IDLE;
	    displayNode = null;
	}

    bool IsMovingEnemy()
    {
        return moveSpeedFront > 0f;
    }

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);

        // Requires a child named Display that carries a LevelObjectEventCaller; if either is
        // missing, this throws.
        displayNode = transform.Find("Display");

		LevelObjectEventCaller lobjectEventCaller = displayNode.GetComponent<LevelObjectEventCaller>();
		lobjectEventCaller.SetLevelObject(this);
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);
		
		StaticEnemyDef def = objectDef as StaticEnemyDef;
		hp = def.hp;
	    moveSpeedFront = def.moveSpeed;
	    staticEnemyReactionRange = def.biteArea;
		dieSFX = def.dieSFX;
		deadFXName = def.deadFXName;
	}

	public override void SetDirection(int direction)
	{
		base.SetDirection(direction);

		Vector3 scale = displayNode.localScale;

		// Mirrors x scale only when its sign differs from the direction; e.g. direction -1 with
		// scale.x 2 gives -2, and calling again leaves it unchanged.
		if (Mathf.Sign(direction) != Mathf.Sign(scale.x))
		{
			scale.x = -scale.x;
		}

		displayNode.localScale = scale;
	}

	public override bool IsAlive()
	{
		if (state == State.DEAD || needUnspawn)
		{
			return false;
		}

		return hp > 0;
	}

	/// <summary>
	/// Returns true when this hit kills the enemy or its hp is already used up, and false while it
	/// survives or once it is dead or unspawning; e.g. hp 3 and damage 2 leaves 1 and returns
	/// false, then a second hit of 2 reaches -1 and calls Dying.
	/// </summary>
	public override bool GetHit(int damage, RALNELIO.CollisionInfo info)
	{
		if (state == State.DEAD || needUnspawn)
		{
			return false;
		}

		if (hp > 0)
		{
			hp -= damage;

            if (hp <= 0)
            {
				hitNormal = info.normal;

				Dying();
            }
			else
			{
				return false;
			}
		}

		return true;
	}

	protected override void SetupBody()
	{
		base.SetupBody();

		body.SetCategory(RALNELIO.Category.ENEMY);
		body.SetStatic(false);
		body.SetMass(1.0f);
		body.SetMask(
			RALNELIO.CollisionMask.DYNAMIC 
			| RALNELIO.CollisionMask.ENEMY 
			| RALNELIO.CollisionMask.SENSOR 
			| RALNELIO.CollisionMask.PLAYER
			);
	}

	/// <summary>
	/// Box test: true only while the player is playing and is strictly within x horizontally and y
	/// vertically of the enemy.
	/// </summary>
	private bool IsPlayerInRange(float x, float y)
	{
		if (!Game.Instance.IsPlayerPlaying())
		{
			return false;
		}
		Vector2 playerPosition = Game.Instance.GetPlayerPosition();
		if (Mathf.Abs (position.x - playerPosition.x) < x && Mathf.Abs (position.y - playerPosition.y) < y) {
			return true;
		}
		return false;
	}

    private bool IsPlayerInCircle(float radius)
    {
        if (!Game.Instance.IsPlayerPlaying())
        {
            return false;
        }
        Vector2 playerPosition = Game.Instance.GetPlayerPosition();
        // The circle centre sits biteOffset ahead in the facing direction, e.g. position (5,0)
        // facing -1 gives (4,1); comparing squared lengths avoids a square root.
        Vector2 circlePos = position + new Vector2(biteOffset.x * direction, biteOffset.y);
        if (Vector2.SqrMagnitude(playerPosition - circlePos) < radius * radius)
        {
            return true;
        }
        return false;
    }

	protected virtual void PlayAnim(string name)
	{
	}

	/// <summary>
	/// Handles only the "Die" event, which completes the delayed death; other names return false.
	/// </summary>
	public override bool CallEvent(string name)
	{
		if (name.Equals("Die"))
		{
			Die();
			return true;
		}

		return false;
	}

	protected void SwitchState(State newState)
	{
		// Entry actions run only on a real change, so repeating the current state restarts no
		// animation or attack timer.
		if (state == newState)
		{
			return;
		}

		state = newState;

		switch(state)
		{
			case State.IDLE:
				body.SetVelocityX(0.0f);
				PlayAnim("Idle");
				break;

			case State.CHASE_FRONT:
				PlayAnim("Chase");
				break;

            case State.CHASE_BACK:
                PlayAnim("Chase");
                break;

            case State.ATTACK:
				body.SetVelocityX(0.0f);
				// ATTACK lasts attackDelay seconds, counted down in UpdateState.
				attackDelayCounter = attackDelay;
				PlayAnim("Attack");
				break;

            case State.ALERT:
                body.SetVelocityX(0.0f);
                PlayAnim("Alert");
                break;

			case State.FALL:
				PlayAnim("Fall");
				break;

			case State.DEAD:
				// A dying enemy stays when out of bounds and collides only with sensors while its
				// death animation plays.
				shouldUnspawnOOB = false; 
				body.SetVelocityX(0.0f);
				body.SetMask(RALNELIO.CollisionMask.SENSOR);
				PlayAnim("Death");
				break;
		}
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

	protected override void UpdateState(float dt)
	{
		if (state == State.DEAD)
		{
			return;
		}

        // While the player is not playing, the enemy only settles to IDLE or FALL by ground
        // contact.
        if (!Game.Instance.IsPlayerPlaying())
        {
            if (groundContact)
            {
                SwitchState(State.IDLE);
            }
            else
            {
                SwitchState(State.FALL);
            }
            return;
        }

		switch(state)
		{
		    case State.IDLE:
            case State.ALERT:
                // Facing the player first means direction -1 below stands for the player being to
                // the left.
                UpdateDirection();

                if (groundContact)
                {
                    if (direction == -1)
                    {
                        // Stationary enemies attack inside the bite circle and alert inside
                        // alertRange. Moving ones test the attack box, then the chase box, then
                        // the alert circle, and the first match wins. With defaults, a player 3
                        // units left and 0.5 up is inside the 4 by 1 attack box, so the enemy
                        // attacks.
                        if (!IsMovingEnemy())
                        {
                            if (IsPlayerInCircle(staticEnemyReactionRange))
                            {
                                SwitchState(State.ATTACK);
                            } 
                            else if (IsPlayerInCircle(alertRange))
                            {
                                SwitchState(State.ALERT);
                            }
                        } 
                        else if (IsPlayerInRange(attackRange, yRangeFront))
                        {
                            SwitchState(State.ATTACK);
                        }
                        else if (IsPlayerInRange(chaseRangeFront, yRangeFront))
                        {
                            SwitchState(State.CHASE_FRONT);
                        }
                        else if (IsPlayerInCircle(alertRange))
                        {
                            SwitchState(State.ALERT);
                        }
                    }
                    else if (direction == 1)
                    {
                        // Facing right, stationary enemies attack inside the back box. Moving ones
                        // chase only when the player is at least startChaseRangeBack away
                        // horizontally but inside the max box, e.g. 5 units away with defaults.
                        if (moveSpeedFront <= 0)
                        {
                            if (IsPlayerInRange(attackRange, yRangeBack))
                            {
                                SwitchState(State.ATTACK);
                            }
                        } 
                        else if (IsPlayerInRange(maxChaseRangeBack, yRangeBack) && !IsPlayerInRange(startChaseRangeBack, yRangeBack))
                        {
                            SwitchState(State.CHASE_BACK);
                        }
                    }
                }
                else
                {
                    SwitchState(State.FALL);
                }	
                break;

		    case State.CHASE_FRONT:
                UpdateDirection();

                if (groundContact)
                {
                    if (IsPlayerInRange(chaseRangeFront, yRangeFront))
                    {
                        body.SetVelocityX(GetMoveGroundSpeed(direction * moveSpeedFront));
                    }
                    else
                    {
                        SwitchState(State.IDLE);
                    }
                }
                else
                {
                    // Assigning state directly bypasses SwitchState, so no entry animation runs
                    // here.
                    this.state = State.FALL;
                }
			    break;

            case State.CHASE_BACK:
                // This state does not refresh facing, so the enemy keeps the direction it had when
                // the chase began.
                if (IsPlayerInRange(maxChaseRangeBack, yRangeBack))
                {
                    float speed = Game.Instance.GetPlayerTargetSpeed() * moveSpeedBackPercentToPlayer;

                    body.SetVelocityX(GetMoveGroundSpeed(direction * speed));

                }
                else
                {
                    SwitchState(State.IDLE);
                }

                break;
                
            case State.ATTACK:
				// The counter only runs while positive; e.g. 3 seconds at dt 0.5 reaches zero on
				// the sixth frame and returns to IDLE.
				if (attackDelayCounter > 0.0f)
				{
					attackDelayCounter -= dt;
					if (attackDelayCounter <= 0.0f)
					{
						SwitchState(State.IDLE);
					}
				}
                break;

            case State.FALL:
                // On landing, a moving enemy with the player in the front box resumes CHASE_FRONT,
                // and any other enemy goes to IDLE; both are direct assignments with no entry
                // actions.
                if (groundContact)
                {
                    if (IsPlayerInRange(chaseRangeFront, yRangeFront) && moveSpeedFront > 0.0f)
                    {
                        this.state = State.CHASE_FRONT;    
                    }
                    else
                    {
                        this.state = State.IDLE;
                    }
                }
                break;
		}
    }

	protected void Dying()
	{
        // Zeroing hp makes IsAlive false even before DEAD is entered, and stops GetHit from
        // subtracting further damage.
        hp = 0;

		SoundMgr.Instance.PlaySFX_Enemy(dieSFX, false, false);

		Game.Instance.NotifyEnemyKill(position, name);

		if (!hasDeathAnimation) 
        {
			Die();
		} 
        else 
        {
			SwitchState(State.DEAD);
		}
	}

	protected override void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		base.CollisionCheck(info);
        // Any player contact kills a living enemy whether or not the player is invincible;
        // invincibility only adds the angry reaction and the shield sound.
        if (state != State.DEAD && info.other.GetCategory() == RALNELIO.Category.PLAYER)
        {
			Player player = info.other.GetUserData() as Player;

            if (player != null)
            {
				if (player.IsInvincible())
				{
					player.SetAngry();
					SoundMgr.Instance.PlaySFX_CharacterShared(SoundDefine.CHARACTER_SHARED.SHIELD_HIT_ENEMY);
				}

				hitNormal = info.normal;

				Dying();
            }
        }
    }
}
