/*
 * A player character that fires automatically whenever a live target lies on a horizontal line
 * ahead of it. UpdateAttackControl runs a cooldown, and once it reaches zero and HasEnemiesInRange
 * finds a target, it starts the "Shoot" clip. That clip's "Shoot" animation event calls Shoot,
 * which spawns a bullet from the hand named by the event parameter and restarts the cooldown. The
 * two hand animators are shown or hidden by SetActionType, GetRescued and the static CageInit. A
 * type 0 dash spawns a flamethrower that Update keeps at the left hand until EndDash or Unspawn
 * ends it.
 */
using UnityEngine;
using System.Collections.Generic;

// auto fire if enemy presents
public class BBBFire : Player
{
	/// <summary>
	/// Cooldown in seconds before the next auto-shot; clamped at 0, and set back to fireDelay when
	/// a bullet is spawned.
	/// </summary>
	float fireTimer;

	string bulletPath;

	float detectRange;
	float fireDelay;

	Vector2 fireLineDetectOffset = new Vector2(1.3f, 1.5f); // x should equal to hand node, y should equal to the bullet ray cast offset

	Transform[] handNodes = new Transform[2];

	Animator[] fireHandAnimators = new Animator[2];
	/// <summary>
	/// Holds the last applied visibility so SetActionType only touches the animators when it
	/// actually changes.
	/// </summary>
	bool isFireHandActive;

	Flamethrower flamethrower;

	public BBBFire()
	{
	}

	public override void Reset()
	{
		base.Reset();

		handNodes[0] = null;
		handNodes[1] = null;

		fireHandAnimators[0] = null;
		fireHandAnimators[1] = null;

		flamethrower = null;

		isFireHandActive = false;
	}

	protected override void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos,
		Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping)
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

		for(int i = 0; i < 2; i++)
		{
			// Each hand node's first child is expected to carry the Animator that shows or hides
			// that hand.
			fireHandAnimators[i] = handNodes[i].GetChild(0).GetComponent<Animator>();
		}
	}

	// call before init so gameObject is not ready
	public static void CageInit(GameObject gameObject)
	{
		// Static because it works on a bare GameObject before SetGameObject has filled handNodes;
		// it hides both hands for a caged character.
		Transform transform = gameObject.transform;

		Transform handNode = GameUtility.RecursiveFindChild(transform, "HandPointLeft");
		handNode.GetChild(0).GetComponent<Animator>().SetBool("Show", false);

		handNode = GameUtility.RecursiveFindChild(transform, "HandPointRight");
		handNode.GetChild(0).GetComponent<Animator>().SetBool("Show", false);
	}

	public override void GetRescued()
	{
		isFireHandActive = true;
		for(int i = 0; i < 2; i++)
		{
			fireHandAnimators[i].SetBool("Show", true);
		}
	}

	protected override void SetActionType(ActionType type, bool force = false)
	{
		base.SetActionType(type, force);

		bool oldIsFireHandActive = isFireHandActive;

		// Hands hide in these four locked, dead or reviving action types and show in every other
		// type.
		if(type == ActionType.CAGE_LOCK
			|| type == ActionType.DEATH
			|| type == ActionType.UFO_LOCK
			|| type == ActionType.REVIVE)
		{
			isFireHandActive = false;
		}

		else
		{
			isFireHandActive = true;
		}

		// state changes
		if(isFireHandActive != oldIsFireHandActive)
		{
			if(isFireHandActive)
			{
				for(int i = 0; i < 2; i++)
				{
					fireHandAnimators[i].SetBool("Show", true);
				}
			}
			else
			{
				for(int i = 0; i < 2; i++)
				{
					fireHandAnimators[i].SetBool("Show", false);
				}
			}
		}
	}

	protected override bool ProcessAnimationEvent(string name, string parameter)
	{
		if(base.ProcessAnimationEvent(name, parameter))
		{
			return true;
		}

		else if(name.Equals("Shoot"))
		{
			// The event parameter is the hand index, so it has to parse to 0 or 1 to index
			// handNodes.
			Shoot(int.Parse(parameter));

			return true;
		}

		return false;
	}

	private void Shoot(int id)
	{
		SpawnBullet(id);
		PlaySFX(soundPack.shoot, SoundDefine.GroupName.PlayerShooting);
	}

	protected override void UpdateAttackControl(float dt)
	{
		// fire time
		fireTimer -= dt;
		if(fireTimer < 0)
		{
			fireTimer = 0;
		}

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

		// The cooldown only restarts when SpawnBullet runs from the animation event, so the delay
		// is measured from the bullet rather than from the start of the clip.
		if(fireTimer <= 0)
		{
			if(HasEnemiesInRange())
			{
				SetAttackName("Shoot", true);
			}
		}
	}

	private void SpawnBullet(int id)
	{
		// The hand's offset from the transform is added to the game position, so the bullet starts
		// at the hand in the same space as position.
		Vector2 localPosition = handNodes[id].position - transform.position;

		Vector2 bulletPosition = position + localPosition;

		LevelObject levelObject = ObjectSpawner.Instance.SpawnLevelObject(bulletPath, bulletPosition);

		GunBullet bullet = levelObject as GunBullet;
		bullet.SetImpactSound(soundPack.impactWeaponHitObstacle);
		bullet.SetDamage(GetFinalDamage(attackDamage));
		bullet.SetDirection(Vector2.right * direction);


		fireTimer = fireDelay;
	}

	private bool HasEnemiesInRange()
	{
		RALNELIO.RayCastInfo info = new RALNELIO.RayCastInfo();
		info.fraction = 1;
		int categoryFlag = 52;
		// Example: facing left (direction -1) with detectRange 10, the ray runs from position +
		// (-1.3, 1.5) to position + (-11.3, 1.5).
		Vector2 rayStart = position + new Vector2(fireLineDetectOffset.x * direction, fireLineDetectOffset.y);
		Vector2 rayEnd = rayStart + new Vector2(detectRange * direction, 0);

		if(Game.Instance.RayCast(rayStart, rayEnd, categoryFlag, ref info))
		{
			// can attack
			if((info.body.GetCategory() & attackMask) != 0)
			{
				Character enemy = info.body.GetUserData() as Character;
				if(enemy != null && !enemy.IsAlive())
				{
					return false;
				}

				return true;
			}
		}

		return false;
	}

	private void SpawnFlamethrower()
	{
		// Ends a flamethrower left from an earlier dash start, so only one stays attached.
		if(flamethrower != null)
		{
			flamethrower.End();
		}

		flamethrower = ObjectSpawner.Instance.SpawnLevelObject("Flamethrower", handNodes[0].position) as Flamethrower;
		flamethrower.SetParent(handNodes[0]);
		flamethrower.SetDamage(GetFinalDamage(attackDamage));

		Vector2 localPosition = handNodes[0].position - transform.position;
		flamethrower.SetBasePosition(position + localPosition);
	}

	public override void Update(float dt)
	{
		base.Update (dt);

		// position mode
		if(state == State.DASH && dashType == 0 && flamethrower != null)
		{
			Vector2 localPosition = handNodes[0].position - transform.position;
			flamethrower.SetBasePosition(position + localPosition);
		}
	}

	public override void StartDash(float time, int type)
	{
		base.StartDash(time, type);

		if(dashType == 0)
		{
			SpawnFlamethrower();
		}
	}

	protected override void EndDash()
	{
		base.EndDash();

		if(dashType == 0 && flamethrower != null)
		{
			flamethrower.End();
			flamethrower = null;
		}
	}

	protected override void PostInit()
	{
		base.PostInit ();

		isFireHandActive = true;

		// prefab pool ref count
		ObjectSpawner.Instance.IncreasePrefabPoolActiveRefCount("BBBFireBullet");
		// Both pools stay referenced while the character lives; Unspawn makes the matching
		// decreases.
		ObjectSpawner.Instance.IncreasePrefabPoolActiveRefCount("Flamethrower");
	}

	public override void Unspawn()
	{
		base.Unspawn();

		if(flamethrower != null)
		{
			flamethrower.End();
			flamethrower = null;
		}

		// prefab pool ref count
		ObjectSpawner.Instance.DecreasePrefabPoolActiveRefCount("BBBFireBullet");
		ObjectSpawner.Instance.DecreasePrefabPoolActiveRefCount("Flamethrower");
	}
}
