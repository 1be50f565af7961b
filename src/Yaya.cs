/*
 * A player character that attacks by throwing one of two hand-held balls forward and drawing it
 * back along a half-sine path, and that punches during dash type 0. UpdateAttackControl casts a
 * ray ahead and, on a hit, starts the Throw clip. The clip's event calls Throw, which detaches the
 * ball and enables its sensor body. PostRun moves the flying ball each step until ballMoveTime has
 * passed, then reparents it to its hand, and SyncPosition interpolates where it is drawn. Only one
 * ball flies at a time, tracked by flyingBallId (-1 for none).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Yaya : Player
{
	/// <summary>
	/// Offset from position, with x mirrored by direction. It is both the ray start and the point
	/// the ball returns to.
	/// </summary>
	private Vector2 handDetectOffset;

	private float ballRadius;

	private float maxBallDistance;

	private float minBallDistance;

	private float maxThrowTime;

	private int flyingBallId;

	/// <summary>
	/// ShouldThrow fills this and ballMoveTime when a throw is chosen, and PostRun reads both
	/// during the flight.
	/// </summary>
	private float ballDistance;

	private float ballMoveTime;

	private float ballMoveTimer;

	private Vector2 ballStartPos;

	private Vector2 ballCurrentPos;

	private Vector2 ballOldPos;

	private float throwDistanceOffset;

	/// <summary>
	/// Index 0 is the left hand point and 1 the right, matching ballObjects, ballHandAnimators and
	/// ballBodies.
	/// </summary>
	private Transform[] handNodes;

	private GameObject[] ballObjects;

	private Animator[] ballHandAnimators;

	private RALNELIO.Body[] ballBodies;

	private bool isBallHandActive;

	private YayaPunch punch;

	public Yaya()
	{
		this.handNodes = new Transform[2];
		this.ballObjects = new GameObject[2];
		this.ballHandAnimators = new Animator[2];
		this.ballBodies = new RALNELIO.Body[2];
		this.handDetectOffset = new Vector2(-0.6f, 1f);
		this.ballRadius = 0.4f;
		this.maxBallDistance = 6f;
		this.minBallDistance = 2f;
		this.maxThrowTime = 0.8f;
		this.throwDistanceOffset = 2f;
	}

	public override void Reset()
	{
		base.Reset();
		this.handNodes[0] = null;
		this.handNodes[1] = null;
		this.ballObjects[0] = null;
		this.ballObjects[1] = null;
		this.ballHandAnimators[0] = null;
		this.ballHandAnimators[1] = null;
		this.isBallHandActive = false;
		this.flyingBallId = -1;
		this.ballBodies[0] = null;
		this.ballBodies[1] = null;
		this.punch = null;
	}

	protected override bool HasDashShieldEffect()
	{
		return false;
	}

	/// <summary>
	/// Static helper for a caged display object: it fires Hide on the Animator of the first child
	/// under each hand point.
	/// </summary>
	public static void CageInit(GameObject gameObject)
	{
		Transform transform = gameObject.transform;
		Transform node = GameUtility.RecursiveFindChild(transform, "HandPointLeft");
		node.GetChild(0).GetComponent<Animator>().SetTrigger("Hide");
		node = GameUtility.RecursiveFindChild(transform, "HandPointRight");
		node.GetChild(0).GetComponent<Animator>().SetTrigger("Hide");
	}

	public override void GetRescued()
	{
		this.isBallHandActive = true;
		for (int i = 0; i < 2; i++)
		{
			this.ballHandAnimators[i].SetTrigger("Show");
		}
	}

	protected override void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos, Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping)
	{
		base.PopulateAttackClipInfos(ref clipInfos, clipExtraInfoMapping);
		base.AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Throw");
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);
		this.maxBallDistance = base.GetObjectPropertyAsFloat("MaxBallDistance");
		this.minBallDistance = base.GetObjectPropertyAsFloat("MinBallDistance");
		this.maxThrowTime = base.GetObjectPropertyAsFloat("MaxThrowTime");
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);
		this.handNodes[0] = GameUtility.RecursiveFindChild(base.transform, "HandPointLeft");
		this.handNodes[1] = GameUtility.RecursiveFindChild(base.transform, "HandPointRight");
		for (int i = 0; i < 2; i++)
		{
			this.ballObjects[i] = this.handNodes[i].GetChild(0).gameObject;
			this.ballHandAnimators[i] = this.ballObjects[i].GetComponent<Animator>();
		}
	}

	/// <summary>
	/// Balls are hidden for cage lock, UFO lock, death and revive, and shown for every other
	/// action. The triggers fire only when the flag flips, so repeating an action of the same kind
	/// does not retrigger them.
	/// </summary>
	protected override void SetActionType(Player.ActionType type, bool force = false)
	{
		base.SetActionType(type, force);
		bool oldState = this.isBallHandActive;
		if (type == Player.ActionType.CAGE_LOCK || type == Player.ActionType.DEATH || type == Player.ActionType.UFO_LOCK || type == Player.ActionType.REVIVE)
		{
			this.isBallHandActive = false;
		}
		else
		{
			this.isBallHandActive = true;
		}
		if (this.isBallHandActive != oldState)
		{
			if (this.isBallHandActive)
			{
				for (int i = 0; i < 2; i++)
				{
					this.ballHandAnimators[i].SetTrigger("Show");
				}
			}
			else
			{
				for (int j = 0; j < 2; j++)
				{
					this.ballHandAnimators[j].SetTrigger("Hide");
				}
			}
		}
	}

	protected override bool ProcessAnimationEvent(string name, string parameter)
	{
		if (base.ProcessAnimationEvent(name, parameter))
		{
			return true;
		}
		if (name.Equals("Throw"))
		{
			// The parameter is parsed as the hand index, 0 or 1; a non-integer parameter makes
			// int.Parse throw.
			this.Throw(int.Parse(parameter));
			return true;
		}
		return false;
	}

	private void Throw(int index)
	{
		this.PlaySFX(this.soundPack.shoot, SoundDefine.GroupName.PlayerShooting);
		this.ballMoveTimer = 0f;
		// The start point is the hand's offset from the transform added to the physics position.
		this.ballStartPos = (Vector2)(this.handNodes[index].position - base.transform.position);
		this.ballStartPos += this.position;
		this.ballCurrentPos = this.ballStartPos;
		this.ballOldPos = this.ballCurrentPos;
		this.flyingBallId = index;
		this.ballBodies[index].SetEnabled(true);
		// Unparenting lets the ball move in world space; PostRun reparents it when the flight
		// ends.
		this.ballObjects[index].transform.SetParent(null);
	}

	protected override void UpdateAttackControl(float dt)
	{
		// No new throw is started during a transition, in an attack clip that can't be cancelled,
		// while fast falling, or while a ball is still in the air.
		if (this.attackActionController.IsInTransition())
		{
			return;
		}
		if (this.attackActionController.GetCurrentClipId() > 0 && !this.canCancelAttack)
		{
			return;
		}
		if (this.isFastFalling)
		{
			return;
		}
		if (this.flyingBallId >= 0)
		{
			return;
		}
		if (this.ShouldThrow(out this.ballDistance, out this.ballMoveTime))
		{
			this.SetAttackName("Throw", true);
		}
	}

	public override void PostRun(float dt)
	{
		base.PostRun(dt);
		if (this.flyingBallId >= 0)
		{
			this.ballMoveTimer += dt;
			if (this.ballMoveTimer >= this.ballMoveTime)
			{
				// Flight over: the ball goes back under its hand with zero local position and unit
				// scale, and its body is disabled.
				this.ballObjects[this.flyingBallId].transform.SetParent(this.handNodes[this.flyingBallId]);
				this.ballObjects[this.flyingBallId].transform.localPosition = Vector3.zero;
				this.ballObjects[this.flyingBallId].transform.localScale = Vector3.one;
				this.ballBodies[this.flyingBallId].SetEnabled(false);
				this.flyingBallId = -1;
			}
			else
			{
				// x is handX + ballDistance·sin(πr)·direction, so the ball goes out and comes
				// back. y eases from the start height to hand height with smoothstep r²(3−2r). At
				// r 0.5 the ball is ballDistance ahead, with t 0.5.
				float ratio = this.ballMoveTimer / this.ballMoveTime;
				float ox = this.ballDistance * Mathf.Sin(ratio * Mathf.PI);
				Vector2 localHandPos = this.handDetectOffset;
				localHandPos.x *= (float)this.direction;
				localHandPos += this.position;
				this.ballOldPos = this.ballCurrentPos;
				float t = ratio * ratio * (3f - 2f * ratio);
				this.ballCurrentPos = new Vector2(localHandPos.x + ox * (float)this.direction, Mathf.Lerp(this.ballStartPos.y, localHandPos.y, t));
				this.ballBodies[this.flyingBallId].SetPosition(this.ballCurrentPos);
				// X velocity is the derivative of the sine path,
				// cos(πr)·π·ballDistance/ballMoveTime. Y velocity is the difference between this
				// step's positions.
				this.ballBodies[this.flyingBallId].SetVelocityX(Mathf.Cos(ratio * Mathf.PI) * (float)this.direction * this.ballDistance * Mathf.PI / this.ballMoveTime);
				this.ballBodies[this.flyingBallId].SetVelocityY((this.ballCurrentPos.y - this.ballOldPos.y) / dt);
			}
		}
		if (this.punch != null)
		{
			// A punch that flagged itself for unspawn is dropped. Otherwise it is kept at the left
			// hand's offset and moving with the body.
			if (this.punch.NeedUnspawn())
			{
				this.punch = null;
			}
			else
			{
				Vector2 b = (Vector2)(this.handNodes[0].position - base.transform.position);
				this.punch.SyncState(this.body.GetPosition() + b, this.body.GetVelocity());
			}
		}
	}

	/// <summary>
	/// Dashing never throws. The ray runs from the hand detect point forward by maxBallDistance
	/// plus half the distance the current x velocity covers in maxThrowTime, against attackMask.
	/// </summary>
	private bool ShouldThrow(out float distance, out float time)
	{
		if (this.state == Player.State.DASH)
		{
			distance = 0f;
			time = 0f;
			return false;
		}
		RALNELIO.RayCastInfo rayCastInfo = default(RALNELIO.RayCastInfo);
		rayCastInfo.fraction = 1f;
		Vector2 p = this.position + new Vector2(this.handDetectOffset.x * (float)this.direction, this.handDetectOffset.y);
		float offsetDistance = this.body.GetVelocity().x * this.maxThrowTime / 2f;
		float rayCastDistance = offsetDistance + this.maxBallDistance;
		Vector2 p2 = p + new Vector2(rayCastDistance * (float)this.direction, 0f);
		if (Game.Instance.RayCast(p, p2, this.attackMask, ref rayCastInfo))
		{
			// distance is maxBallDistance scaled by the hit fraction, raised to at least
			// minBallDistance, plus throwDistanceOffset. Time scales maxThrowTime by
			// distance/maxBallDistance. With 6, 2, 0.8 and offset 2, fraction 0.5 gives max(3,2)+2
			// = 5 and a time of 0.8·5/6 ≈ 0.67 s.
			distance = Mathf.Max(this.maxBallDistance * rayCastInfo.fraction, this.minBallDistance) + this.throwDistanceOffset;
			time = this.maxThrowTime * distance / this.maxBallDistance;
			return true;
		}
		distance = 0f;
		time = 0f;
		return false;
	}

	private void BallCollisionCheck(RALNELIO.CollisionInfo info)
	{
		// Contacts with existingTime above 0 are ignored, so damage lands only on the first
		// notification of a contact.
		if (info.existingTime > 0f)
		{
			return;
		}
		int category = info.other.GetCategory();
		// Bodies whose category shares a bit with 48 are treated as LevelObjects and also play the
		// obstacle sound. Category 4 bodies whose user data is a Character take the same final
		// damage.
		if ((category & 48) != 0)
		{
			SoundMgr.Instance.PlaySFX(this.soundPack.impactWeaponHitObstacle, SoundDefine.GroupName.WeaponHitObstacle, false, false);
			LevelObject levelObject = info.other.GetUserData() as LevelObject;
			levelObject.GetHit(this.GetFinalDamage(this.attackDamage), info);
		}
		else if (category == 4)
		{
			Character character = info.other.GetUserData() as Character;
			if (character != null)
			{
				character.GetHit(this.GetFinalDamage(this.attackDamage), info);
			}
		}
	}

	public override void SyncPosition(float ratio = 1f)
	{
		base.SyncPosition(ratio);
		if (this.flyingBallId >= 0)
		{
			this.ballObjects[this.flyingBallId].transform.localPosition = Vector2.Lerp(this.ballOldPos, this.ballCurrentPos, ratio);
		}
	}

	/// <summary>
	/// Builds one disabled, gravity-free sensor circle of ballRadius per hand, each reporting to
	/// BallCollisionCheck. It also raises the YayaPunch pool count that Unspawn lowers.
	/// </summary>
	protected override void PostInit()
	{
		base.PostInit();
		this.isBallHandActive = true;
		for (int i = 0; i < 2; i++)
		{
			RALNELIO.Shape shape = Game.Instance.GetShape();
			shape.SetupCircle(Vector2.zero, this.ballRadius);
			RALNELIO.Body body = Game.Instance.GetBody();
			body.Setup();
			body.AddShape(shape);
			body.Init(this.position);
			body.SetCategory(128);
			body.SetMask(52);
			body.SetStatic(false);
			body.SetGravityScale(0f);
			body.SetSensor(true);
			body.SetEnabled(false);
			body.SetCollisionNotifyCallback(new RALNELIO.CollisionNotifyDelegate(this.BallCollisionCheck));
			this.ballBodies[i] = body;
			Game.Instance.AddBody(body);
		}
		ObjectSpawner.Instance.IncreasePrefabPoolActiveRefCount("YayaPunch");
	}

	public override void Unspawn()
	{
		// A flying ball goes back to its hand before the base unspawn. Both ball bodies are then
		// removed, and any live punch is marked for unspawn.
		if (this.flyingBallId >= 0)
		{
			this.ballObjects[this.flyingBallId].transform.SetParent(this.handNodes[this.flyingBallId]);
			this.ballObjects[this.flyingBallId].transform.localPosition = Vector3.zero;
			this.ballObjects[this.flyingBallId].transform.localScale = Vector3.one;
			this.flyingBallId = -1;
		}
		base.Unspawn();
		for (int i = 0; i < 2; i++)
		{
			if (this.ballBodies[i] != null)
			{
				Game.Instance.RemoveBody(this.ballBodies[i]);
				this.ballBodies[i] = null;
			}
		}
		if (this.punch != null)
		{
			this.punch.MarkUnspawn();
			this.punch = null;
		}
		ObjectSpawner.Instance.DecreasePrefabPoolActiveRefCount("YayaPunch");
	}

	private void SpawnPunch()
	{
		// Any earlier punch is marked for unspawn before a new one replaces it at the left hand,
		// with damage 1000.
		if (this.punch != null)
		{
			this.punch.MarkUnspawn();
		}
		Vector2 b = (Vector2)(this.handNodes[0].position - base.transform.position);
		this.punch = (ObjectSpawner.Instance.SpawnLevelObject("YayaPunch", this.position + b) as YayaPunch);
		this.punch.SetDamage(1000);
	}

	public override void StartDash(float time, int type)
	{
		base.StartDash(time, type);
		if (this.dashType == 0)
		{
			this.SpawnPunch();
		}
	}

	protected override void EndDash()
	{
		base.EndDash();
		// End only fires the punch's End trigger. The reference is dropped, so PostRun no longer
		// syncs it.
		if (this.dashType == 0 && this.punch != null)
		{
			this.punch.End();
			this.punch = null;
		}
	}
}
