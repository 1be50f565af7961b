/*
 * A melee player character with a two-step ground combo and a dash that turns it into a ball.
 * UpdateAttackControl picks "Attack" or "Attack2" each frame, and StartMeleeAttack keeps the combo
 * counter and its break timer. StartDash and EndDash swap the body's collision shape and sensor
 * flag, and show or retire the ball visual. PostInit must run before any dash, since it creates
 * the dash shape; its pool ref count increase is paired with the decrease in Unspawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BBBEarth : Player
{
	/// <summary>
	/// Number of attacks chained so far; 0 means the next ground attack opens a new combo.
	/// </summary>
	int attackComboCounter;

	/// <summary>
	/// Seconds allowed after starting an attack before the combo resets; set to 0.25 in the
	/// constructor.
	/// </summary>
	float comboBreakerTime;
	float comboBreakerTimer;

	protected string shadowPath;

	GameObject dashBall;

	RALNELIO.Shape originalBodyShape;
	RALNELIO.Shape dashBodyShape;

	public BBBEarth()
	{
		comboBreakerTime = .25f;
	}

	public override void Reset()
	{
		base.Reset();

		attackComboCounter = 0;
		comboBreakerTimer = 0;

		dashBall = null;
	}

	protected override bool HasDashShieldEffect()
	{
		return false;
	}

	protected override void PostInit()
	{
		base.PostInit ();
        
		ObjectSpawner.Instance.IncreasePrefabPoolActiveRefCount("BBBEarthDashBall");

		// Shape 0 is kept so EndDash can re-enable it after the dash.
		originalBodyShape = body.GetShape(0);

		dashBodyShape = Game.Instance.GetShape();
		// A circle of radius 3 around the character center, added disabled and only switched on
		// during a type 0 dash.
		dashBodyShape.SetupCircle(centerOffset, 3f);
		dashBodyShape.SetEnabled(false);

		body.AddShape(dashBodyShape);
	}

	protected override void PopulateAttackClipInfos(ref System.Collections.Generic.List<AnimatorLayerController.ClipInfo> clipInfos,
		System.Collections.Generic.Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping)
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

		// Any attack other than "Attack2" restarts the count, so "Attack" always leaves it at 1
		// and each "Attack2" raises it from there.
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
			// The timer only counts down on frames that pass the guards above, so time in a
			// transition, an uncancellable clip or a fast fall doesn't break the combo.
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
				// launch attack is the priority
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
			// On the ground a counter of 0 starts "Attack"; a press within 0.25 s of the last
			// attack starts "Attack2", and later presses keep chaining "Attack2".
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

	public override void StartDash(float time, int type)
	{
		base.StartDash(time, type);

		if(dashType == 0)
		{
			dashBall = ObjectSpawner.Instance.SpawnGameObject("BBBEarthDashBall", transform);

			Vector3 position = centerOffset;
			position.z = -0.5f;
			dashBall.transform.localPosition = position;

			originalBodyShape.SetEnabled(false);
			dashBodyShape.SetEnabled(true);

			// The body stays a sensor only for the dash; EndDash clears the flag and restores
			// shape 0.
			body.SetSensor(true);
		}
	}

	protected override void EndDash()
	{
		base.EndDash();

		if(dashType == 0)
		{
			if(dashBall != null)
			{
				// The ball isn't destroyed here: its "End" trigger plays out and the reference is
				// dropped, so Unspawn only destroys a ball still held mid-dash.
				dashBall.GetComponent<Animator>().SetTrigger("End");
				dashBall = null;
			}

			originalBodyShape.SetEnabled(true);
			dashBodyShape.SetEnabled(false);

			body.SetSensor(false);
		}
	}

	public override void Unspawn()
	{
		base.Unspawn();

		if(dashBall != null)
		{
			ObjectSpawner.Instance.DestroyGameObject(dashBall);
			dashBall = null;
		}

		// prefab pool ref count
		ObjectSpawner.Instance.DecreasePrefabPoolActiveRefCount("BBBEarthDashBall");
	}
}
