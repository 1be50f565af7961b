/*
 * A player character that punches enemies in a line ahead, alternating hands in combos of three,
 * and leaves damaging after-images during dash type 0. UpdateAttackControl picks the punch clip,
 * and the clip's Punch event spawns a YingPunch at the matching hand. Update spawns YingAfterImage
 * objects on two timers. PostInit raises the counts of the three prefab pools it spawns from, and
 * Unspawn lowers them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Ying : Player
{
	private const float AFTER_IMAGE_MIN_TIME = 0.1f;

	private const float AFTER_IMAGE_MAX_TIME = 0.1f;

	private const float AFTER_IMAGE_MIN_RANGE_Y = 1.5f;

	private const float AFTER_IMAGE_MAX_RANGE_Y = 3.5f;

	private const float AFTER_IMAGE_MIN_OFFSET_X = 1f;

	private const float AFTER_IMAGE_MAX_OFFSET_X = 3.25f;

	private const float BLUR_IMAGE_TIME = 0.2f;

	private const float BLUR_IMAGE_OFFSET_X = 0f;

	private const float PUNCH_OFFSET_RANGE_Y = 0.5f;

	private const int MAX_COMBO_COUNT = 3;

	private float afterImageTimer;

	private float blurImageTimer;

	/// <summary>
	/// Either +1 or -1, flipped after each scattered image so the images alternate above and below.
	/// </summary>
	private int afterImageDir;

	private float detectRange;

	private Vector2 punchLineDetectOffset;

	private Transform[] handNodes;

	private int nextPunchId;

	private int comboCount;

	public Ying()
	{
		this.punchLineDetectOffset = new Vector2(1.3f, 1.5f);
		this.handNodes = new Transform[2];
	}

	public override void Reset()
	{
		base.Reset();
		this.handNodes[0] = null;
		this.handNodes[1] = null;
		this.nextPunchId = 0;
		this.comboCount = 0;
		this.afterImageTimer = 0f;
		this.blurImageTimer = 0f;
		this.afterImageDir = 1;
	}

	protected override void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos, Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping)
	{
		base.PopulateAttackClipInfos(ref clipInfos, clipExtraInfoMapping);
		base.AddClipInfo(ref clipInfos, clipExtraInfoMapping, "PunchLeft");
		base.AddClipInfo(ref clipInfos, clipExtraInfoMapping, "PunchRight");
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);
		this.detectRange = base.GetObjectPropertyAsFloat("DetectRange");
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);
		this.handNodes[0] = GameUtility.RecursiveFindChild(base.transform, "Left_Hand");
		this.handNodes[1] = GameUtility.RecursiveFindChild(base.transform, "Right_Hand");
	}

	protected override bool ProcessAnimationEvent(string name, string parameter)
	{
		if (base.ProcessAnimationEvent(name, parameter))
		{
			return true;
		}
		if (name.Equals("Punch"))
		{
			this.Punch(int.Parse(parameter));
			return true;
		}
		return false;
	}

	private void Punch(int id)
	{
		this.SpawnPunch(id);
		this.PlaySFX(this.soundPack.shoot, SoundDefine.GroupName.PlayerShooting);
	}

	protected override void UpdateAttackControl(float dt)
	{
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
		// A detected enemy starts a combo: this punch plus two follow-ups from comboCount, so
		// three in all. After that, detection is needed again.
		bool shouldPunch = false;
		if (this.comboCount > 0)
		{
			shouldPunch = true;
			this.comboCount--;
		}
		else if (this.HasEnemiesInRange())
		{
			shouldPunch = true;
			this.comboCount = 2;
		}
		if (shouldPunch)
		{
			// nextPunchId alternates the hands: 0 picks PunchRight, then 1 picks PunchLeft.
			this.SetAttackName((this.nextPunchId != 0) ? "PunchLeft" : "PunchRight", true);
			this.nextPunchId = 1 - this.nextPunchId;
		}
	}

	private void SpawnPunch(int id)
	{
		Vector2 vector = (Vector2)(this.handNodes[id].position - base.transform.position);
		vector += this.position;
		// The hand offset plus position, with random vertical jitter of up to ±0.5. An id of 1
		// spawns YingPunchLeft and 0 spawns YingPunchRight.
		vector.y += UnityEngine.Random.Range(-PUNCH_OFFSET_RANGE_Y, PUNCH_OFFSET_RANGE_Y);
		YingPunch yingPunch = ObjectSpawner.Instance.SpawnLevelObject((id != 0) ? "YingPunchLeft" : "YingPunchRight", vector) as YingPunch;
		yingPunch.SetDamage(this.GetFinalDamage(this.attackDamage));
		yingPunch.SetDirection(Vector2.right * (float)this.direction);
	}

	/// <summary>
	/// Casts detectRange forward from the punch detect point against mask 52. The first body hit
	/// must share a category bit with attackMask and, if it is a Character, must be alive.
	/// </summary>
	private bool HasEnemiesInRange()
	{
		RALNELIO.RayCastInfo rayCastInfo = default(RALNELIO.RayCastInfo);
		rayCastInfo.fraction = 1f;
		int mask = 52;
		Vector2 p = this.position + new Vector2(this.punchLineDetectOffset.x * (float)this.direction, this.punchLineDetectOffset.y);
		Vector2 p2 = p + new Vector2(this.detectRange * (float)this.direction, 0f);
		return Game.Instance.RayCast(p, p2, mask, ref rayCastInfo) && (rayCastInfo.body.GetCategory() & this.attackMask) != 0 && (!(rayCastInfo.body.GetUserData() is Character) || (rayCastInfo.body.GetUserData() as Character).IsAlive());
	}

	private void SpawnAfterImage(Vector2 position)
	{
		YingAfterImage yingAfterImage = ObjectSpawner.Instance.SpawnLevelObject("YingAfterImage", position) as YingAfterImage;
		yingAfterImage.SetDamage(this.GetFinalDamage(this.attackDamage));
	}

	public override void Update(float dt)
	{
		base.Update(dt);
		// During dash type 0, a blur image spawns at the display position every 0.2 s.
		if (this.state == Player.State.DASH && this.dashType == 0)
		{
			this.blurImageTimer -= dt;
			if (this.blurImageTimer <= 0f)
			{
				this.SpawnAfterImage(this.displayPosition + BLUR_IMAGE_OFFSET_X * Vector2.right);
				this.blurImageTimer = BLUR_IMAGE_TIME;
			}
			this.afterImageTimer -= dt;
			if (this.afterImageTimer <= 0f)
			{
				// A scattered image spawns 1.5 to 3.5 units above or below, alternating, and 1 to
				// 3.25 units toward +x whatever the facing. The next interval is drawn between the
				// MIN and MAX times.
				Vector2 vector = this.displayPosition;
				vector.y += UnityEngine.Random.Range(AFTER_IMAGE_MIN_RANGE_Y, AFTER_IMAGE_MAX_RANGE_Y) * (float)this.afterImageDir;
				vector.x += UnityEngine.Random.Range(AFTER_IMAGE_MIN_OFFSET_X, AFTER_IMAGE_MAX_OFFSET_X);
				this.SpawnAfterImage(vector);
				this.afterImageTimer = UnityEngine.Random.Range(AFTER_IMAGE_MIN_TIME, AFTER_IMAGE_MAX_TIME);
				this.afterImageDir = -this.afterImageDir;
			}
		}
	}

	protected override void PostInit()
	{
		base.PostInit();
		ObjectSpawner.Instance.IncreasePrefabPoolActiveRefCount("YingAfterImage");
		ObjectSpawner.Instance.IncreasePrefabPoolActiveRefCount("YingPunchLeft");
		ObjectSpawner.Instance.IncreasePrefabPoolActiveRefCount("YingPunchRight");
	}

	public override void Unspawn()
	{
		base.Unspawn();
		ObjectSpawner.Instance.DecreasePrefabPoolActiveRefCount("YingAfterImage");
		ObjectSpawner.Instance.DecreasePrefabPoolActiveRefCount("YingPunchLeft");
		ObjectSpawner.Instance.DecreasePrefabPoolActiveRefCount("YingPunchRight");
	}
}
