/*
 * A melee player character with the same two-step ground combo as the earth variant and a dash
 * that throws lightning. During a type 0 dash, Update queries a circle around the character every
 * frame, and LightningQueryCallback damages each living enemy in it for which AddBolt can still
 * add a bolt. On a random 0.05 to 0.075 s timer it also adds a bolt toward a random nearby point
 * for effect. All bolts share a cap of five, and Update removes each one whose Run returns false.
 * StartDash and EndDash manage a glow visual, and Unspawn destroys any bolts and glow still held.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BBBLightning : Player
{
	int attackComboCounter;

	float comboBreakerTime;
	float comboBreakerTimer;

	protected string shadowPath;

	/// <summary>
	/// The cap covers both decorative bolts and enemy hits, since an enemy is only damaged when its
	/// bolt is added.
	/// </summary>
	const int MAX_LIGHTNING_BOLT = 5;


	List<LightningBolt> activeBolts;

	float lightningTimer;

	const float LIGHTNING_MIN_TIME = .05f;
	const float LIGHTNING_MAX_TIME = .075f;
	const float LIGHTNING_BOLT_MIN_TIME = .2f;
	const float LIGHTNING_BOLT_MAX_TIME = .3f;

	/// <summary>
	/// Bolt width per unit of length; a 5 unit bolt gets width 0.2.
	/// </summary>
	const float LIGHTNING_WIDTH_SCALE = .04f;

	// lightning will be caused in radius when dash
	const float LIGHTNING_HIT_RADIUS = 6;
	/// <summary>
	/// Decorative bolts end a random 3 to 5 units from the center.
	/// </summary>
	const float LIGHTNING_MIN_NOISE_RADIUS = 3;
	const float LIGHTNING_MAX_NOISE_RADIUS = 5;

	GameObject glowObject;

	public BBBLightning()
	{
		comboBreakerTime = .25f;

		activeBolts = new List<LightningBolt>();
	}

	public override void Reset()
	{
		base.Reset();

		attackComboCounter = 0;
		comboBreakerTimer = 0;

		activeBolts.Clear();

		lightningTimer = 0;

		glowObject = null;
	}

	protected override void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos,
		Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping)
	{
		base.PopulateAttackClipInfos(ref clipInfos, clipExtraInfoMapping);

		AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Attack");
		AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Attack2");
	}

	private bool StartMeleeAttack(string name)
	{
		if(!CanDoMeleeAttack(name))
		{
			return false;
		}

		// play voice
		PlaySFX(soundPack.shoot, SoundDefine.GroupName.PlayerShooting);

		SetAttackName(name, true);

		// Same combo rule: "Attack" sets the counter to 1, each chained "Attack2" adds one, and
		// the 0.25 s timer restarts on every attack.
		if(!name.Equals("Attack2"))
		{
			attackComboCounter = 0;
		}

		attackComboCounter ++;

		comboBreakerTimer = comboBreakerTime;

		return true;
	}

	protected override void UpdateAttackControl(float dt)
	{
		if(attackActionController.IsInTransition())
		{
			return;
		}

		// can cancel attack cancels fast fall
		if(attackActionController.GetCurrentClipId() > 0 && !canCancelAttack)
		{
			return;
		}

		// attack has the higher priority than fast fall
		if(isFastFalling)
		{
			return;
		}

		// combo breaker
		if(attackComboCounter > 0)
		{
			// Only counts down on frames that pass the guards above.
			comboBreakerTimer -= dt;
			if(comboBreakerTimer <= 0)
			{
				attackComboCounter = 0;
				comboBreakerTimer = 0;
			}
		}

		// air attack
		if(state == State.JUMP)
		{
			if(body.GetVelocity().y > 0)
			{
				// launch attaack is the priority
				// upper attack
				if(StartMeleeAttack("Attack"))
				{
					return;
				}
			}

			else
			{
				// normal attack
				if(StartMeleeAttack("Attack"))
				{
					return;
				}
			}
		}

		// ground attack
		else if(state == State.MOVE || state == State.IDLE)
		{
			if(attackComboCounter == 0)
			{
				if(StartMeleeAttack("Attack"))
				{
					return;
				}
			}

			// start next combo
			else if(attackComboCounter >= 1)
			{
				if(StartMeleeAttack("Attack2"))
				{
					return;
				}
			}
		}
	}

	protected override void PostInit()
	{
		base.PostInit ();

		ObjectSpawner.Instance.IncreasePrefabPoolActiveRefCount("LightningBolt");
		ObjectSpawner.Instance.IncreasePrefabPoolActiveRefCount("BBBLightningGlow");
	}

	public override void Unspawn()
	{
		base.Unspawn();

		int count = activeBolts.Count;
		for(int i = 0; i < count; i++)
		{
			ObjectSpawner.Instance.DestroyGameObject(activeBolts[i].gameObject);
			activeBolts[i] = null;
		}
		activeBolts.Clear();

		if(glowObject != null)
		{
			ObjectSpawner.Instance.DestroyGameObject(glowObject);
			glowObject = null;
		}

		ObjectSpawner.Instance.DecreasePrefabPoolActiveRefCount("LightningBolt");
		ObjectSpawner.Instance.DecreasePrefabPoolActiveRefCount("BBBLightningGlow");
	}

	public override void StartDash(float time, int type)
	{
		base.StartDash(time, type);

		if(dashType == 0)
		{
			// if force dash
			if(glowObject != null)
			{
				glowObject.GetComponent<Animator>().SetTrigger("End");
			}

			glowObject = ObjectSpawner.Instance.SpawnGameObject("BBBLightningGlow", transform);
			glowObject.transform.localPosition = centerOffset;
		}
	}

	protected override void EndDash()
	{
		base.EndDash();

		if(dashType == 0)
		{
			if(glowObject != null)
			{
				glowObject.GetComponent<Animator>().SetTrigger("End");
				glowObject = null;
			}
		}
	}

	float GetLightningTime()
	{
		return UnityEngine.Random.Range(LIGHTNING_MIN_TIME, LIGHTNING_MAX_TIME);
	}

	float GetLightningBoltTime()
	{
		return UnityEngine.Random.Range(LIGHTNING_BOLT_MIN_TIME, LIGHTNING_BOLT_MAX_TIME);
	}

	bool AddBolt(Vector2 start, Vector2 end)
	{
		if(activeBolts.Count >= MAX_LIGHTNING_BOLT)
		{
			return false;
		}

		GameObject gameObject = ObjectSpawner.Instance.SpawnGameObject("LightningBolt", transform);
		gameObject.transform.localPosition = Vector3.zero;

		LightningBolt bolt = gameObject.GetComponent<LightningBolt>();
		// The bolt sits at local zero under the transform, so both endpoints are made relative to
		// position before Setup.
		bolt.Setup(start - position, end - position, GetLightningBoltTime(), Vector2.Distance(start, end) * LIGHTNING_WIDTH_SCALE);

		activeBolts.Add(bolt);

		return true;
	}

	void LightningQueryCallback(RALNELIO.Body body)
	{
		int category = body.GetCategory();
		// Exact equality with the enemy category; a body with any other category value is skipped.
		if(category == RALNELIO.Body.BODY_CATEGORY_ENEMY)
		{
			Character enemy = body.GetUserData() as Character;
			if(enemy != null)
			{
				if(enemy.IsAlive())
				{
					// Damage only lands if a bolt slot is free, so with five bolts active an enemy
					// in the circle isn't hit that frame.
					if(AddBolt(GetCenterPosition(), enemy.GetCenterPosition()))
					{
						// damage
						enemy.GetHit(GetFinalDamage(attackDamage), default(RALNELIO.CollisionInfo));
					}
				}
			}
		}
	}

	public override void Update(float dt)
	{
		base.Update(dt);

		if(state == State.DASH && dashType == 0)
		{
			Vector2 position = GetCenterPosition();


			// Runs every frame of the dash, so a living enemy inside the 6 unit radius is struck
			// again on each frame that a bolt slot is free.
			Game.Instance.QueryCircle(position, LIGHTNING_HIT_RADIUS, LightningQueryCallback);


			lightningTimer -= dt;
			
			if(lightningTimer < 0)
			{
				lightningTimer = GetLightningTime();
				
				// The angle covers a full turn; sine goes to x and cosine to y, which still
				// reaches every direction.
				float angle = UnityEngine.Random.Range(0, Mathf.PI * 2);
				float radius = UnityEngine.Random.Range(LIGHTNING_MIN_NOISE_RADIUS, LIGHTNING_MAX_NOISE_RADIUS);
				Vector2 endPosition = position + radius * new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
				
				AddBolt(position, endPosition);
			}
		}

		int count = activeBolts.Count;
		int j = 0;
		// In-place compaction: running bolts move down to index j and finished ones are destroyed.
		// Example: four bolts with the second finished leave j at 3, and RemoveRange drops the one
		// stale slot at the end.
		for(int i = 0; i < count; i++)
		{
			if(activeBolts[i].Run(dt))
			{
				activeBolts[j++] = activeBolts[i];
			}

			else
			{
				ObjectSpawner.Instance.DestroyGameObject(activeBolts[i].gameObject);
				activeBolts[i] = null;
			}
		}

		if(j < count)
		{
			activeBolts.RemoveRange(j, count - j);
		}
	}
}
