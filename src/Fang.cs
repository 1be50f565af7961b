/*
 * Player character that shoots automatically from two hand nodes and spawns a dragon projectile
 * while performing dash type 0. UpdateAttackControl starts the "Shoot" attack when the fire timer
 * has elapsed and a raycast ahead finds a target; the animation's "Shoot" event, carrying a hand
 * index, calls Shoot and SpawnBullet, which restarts the timer. The hand orb animators are shown
 * or hidden as the action type changes, and PostInit and Unspawn raise and lower the pool
 * reference counts for the bullet and dragon prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

public class Fang : Player
{
	/// <summary>
	/// The dragon spawns 20 units behind the player, mirrored by direction.
	/// </summary>
	const float DRAGON_OFFSET_X = -20;

	float fireTimer;

	string bulletPath;

	float detectRange;
	float fireDelay;
	/// <summary>
	/// Start of the detection ray relative to position; x is mirrored by direction.
	/// </summary>
	Vector2 fireLineDetectOffset;

	Transform[] handNodes;
	Animator[] ballHandAnimators;

	FangDragon dragon;

	bool isBallHandActive;

	public Fang()
	{
		handNodes = new Transform[2];
		ballHandAnimators = new Animator[2];

		fireLineDetectOffset = new Vector2(1.3f, 1.5f);
	}

	public override void Reset()
	{
		base.Reset();
		

		handNodes[0] = null;
		handNodes[1] = null;

		ballHandAnimators[0] = null;
		ballHandAnimators[1] = null;

		dragon = null;

		isBallHandActive = false;
	}

	/// <summary>
	/// Hides both hand orbs on a caged model; each hand node's first child must carry an Animator.
	/// </summary>
	public static void CageInit(GameObject gameObject)
	{
		Transform t = gameObject.transform;
		Transform node = GameUtility.RecursiveFindChild(t, "HandPointLeft");
		node.GetChild(0).GetComponent<Animator>().SetTrigger("Hide");

		node = GameUtility.RecursiveFindChild(t, "HandPointRight");
		node.GetChild(0).GetComponent<Animator>().SetTrigger("Hide");
	}

	/// <summary>
	/// Shows both orbs when rescued.
	/// </summary>
	public override void GetRescued()
	{
		isBallHandActive = true;

		for (int i = 0; i < 2; ++i)
		{
			ballHandAnimators[i].SetTrigger("Show");
		}
	}

    protected override void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos, Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping)
    {
        base.PopulateAttackClipInfos(ref clipInfos, clipExtraInfoMapping);

		AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Shoot");
    }

    protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);

		bulletPath = GetObjectProperty("BulletPath");
		fireDelay = GetObjectPropertyAsFloat("FireDelay");

		detectRange = GetObjectPropertyAsFloat("DetectRange");
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);

		handNodes[0] = GameUtility.RecursiveFindChild(transform, "HandPointLeft");
		handNodes[1] = GameUtility.RecursiveFindChild(transform, "HandPointRight");

		for (int i = 0; i < 2; ++i)
		{
			// Index 0 is the left hand and 1 the right, matching the hand index passed by the
			// "Shoot" animation event.
			ballHandAnimators[i] = handNodes[i].GetChild(0).GetComponent<Animator>();
		}
	}

	protected override void SetActionType(ActionType type, bool force = false)
    {
        base.SetActionType(type, force);

		// Show or Hide triggers fire only when the state flips, so repeated action types do not
		// retrigger the orb animations.
		bool oldState = isBallHandActive;

		if (type == ActionType.CAGE_LOCK || type == ActionType.DEATH || type == ActionType.UFO_LOCK || type == ActionType.REVIVE)
		{
			isBallHandActive = false;
		}
		else
		{
			isBallHandActive = true;
		}

		if (isBallHandActive != oldState)
		{
			if (isBallHandActive)
			{
				for (int i = 0; i < 2; ++i)
				{
					ballHandAnimators[i].SetTrigger("Show");
				}
			}
			else
			{
				for (int i = 0; i < 2; ++i)
				{
					ballHandAnimators[i].SetTrigger("Hide");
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

		if (name.Equals("Shoot"))
		{
			// The event parameter must be an integer hand index of 0 or 1; int.Parse throws on
			// other text.
			Shoot(int.Parse(parameter));
			return true;
		}

		return false;
	}

	void Shoot(int id)
	{
		SpawnBullet(id);
		PlaySFX(soundPack.shoot, SoundDefine.GroupName.PlayerShooting);
	}

	protected override bool CanAttackWhileDashing()
	{
		return true;
	}

	protected override void UpdateAttackControl(float dt)
	{
		fireTimer -= dt;
		if (fireTimer < 0)
			fireTimer = 0;

		if (attackActionController.IsInTransition())
			return;

		// While a clip other than id 0 plays, a new shot starts only if that attack can be
		// cancelled.
		if (attackActionController.GetCurrentClipId() > 0)
		{
			if (!canCancelAttack)
			{
				return;
			}
		}

		if (isFastFalling)
			return;

		if (fireTimer <= 0 && HasEnemiesInRange())
		{
			SetAttackName("Shoot", true);
		}
	}

	void SpawnBullet(int id)
	{
		// The hand's offset from the model root is added to the physics position, so the bullet
		// leaves from the hand.
		Vector2 pos = handNodes[id].position - transform.position;

		pos += position;

		LevelObject levelObject = ObjectSpawner.Instance.SpawnLevelObject(bulletPath, pos);
		// The prefab at bulletPath must spawn a GunBullet.
		GunBullet bullet = levelObject as GunBullet;
		bullet.SetImpactSound(soundPack.impactWeaponHitObstacle);
		bullet.SetDamage(GetFinalDamage(attackDamage));
		bullet.SetGoThrough(true);
		bullet.SetDirection(Vector2.right * direction);

		// The delay counts from the bullet's spawn, not from the start of the shoot animation.
		fireTimer = fireDelay;
	}

	bool HasEnemiesInRange()
	{
		RALNELIO.RayCastInfo info = new RALNELIO.RayCastInfo();
		info.fraction = 1;
		int mask = BODY_TYPE.LEVEL_STATIC | BODY_TYPE.SOLID | BODY_TYPE.ENEMY;

		Vector2 src = position + new Vector2(fireLineDetectOffset.x * direction, fireLineDetectOffset.y);
		Vector2 dst = src + new Vector2(detectRange * direction, 0);
		// The ray stops at the first static level body, solid or enemy, and counts only when that
		// body's category overlaps attackMask, so a wall in front blocks firing.
		if (Game.Instance.RayCast(src, dst, mask, ref info) && (info.body.GetCategory() & attackMask) != 0)
		{
			// ignore if the target is dying
			Character obj = info.body.GetUserData() as Character;
			if (obj != null && !obj.IsAlive())
			{
				return false;
			}

			return true;
		}

		return false;
	}

	protected override void PostInit()
	{
		base.PostInit();

		isBallHandActive = true;

		// Keeps the bullet and dragon pools active while Fang exists; Unspawn lowers both counts
		// again.
		ObjectSpawner.Instance.IncreasePrefabPoolActiveRefCount("FangBullet");
		ObjectSpawner.Instance.IncreasePrefabPoolActiveRefCount("FangDragon");
	}

	public override void Unspawn()
	{
		base.Unspawn();

		ObjectSpawner.Instance.DecreasePrefabPoolActiveRefCount("FangBullet");
		ObjectSpawner.Instance.DecreasePrefabPoolActiveRefCount("FangDragon");

		if (dragon != null)
		{
			dragon.End();
			dragon = null;
		}
	}

	void SpawnDragon()
	{
		// Ends any previous dragon first, so at most one dragon is referenced.
		if (dragon != null)
		{
			dragon.End();
		}

		Vector2 offset = Vector2.right * DRAGON_OFFSET_X * direction;
		dragon = ObjectSpawner.Instance.SpawnLevelObject("FangDragon", position + offset) as FangDragon;
		dragon.SetDamage(100);
		dragon.SetImpactSound(soundPack.impactWeaponHitObstacle);
	}

	public override void StartDash(float time, int type)
	{
		base.StartDash(time, type);

		if (dashType == 0)
		{
			SpawnDragon();
		}
	}

	protected override void EndDash()
	{
		base.EndDash();

		// Lets the dragon unspawn once it leaves the bounds, instead of removing it at once.
		if (dashType == 0 && dragon != null)
		{
			dragon.End();
			dragon = null;
		}
	}
}
