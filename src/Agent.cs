/*
 * A player variant that fires automatically when a forward raycast finds an enemy in range.
 * UpdateAttackControl counts the fire timer down and requests the Shoot clip. That clip's Shoot
 * animation event passes a gun index to Shoot, which spawns a piercing bullet from that gun point
 * and resets the timer to FireDelay. Gun point transforms are found in SetGameObject and cleared
 * in Reset.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Agent : Player
{
	private Transform[] gunPointNodes;

	private float fireTimer = 0;
	private string bulletPath;

	private float fireRange;
	private float fireDelay;

	/// <summary>
	/// Offset from the player position to where the forward scan starts; the x value is mirrored by
	/// direction.
	/// </summary>
	private Vector2 gunLineDetectOffset = new Vector2(3, 1.2f);

	public Agent() : base()
	{
		gunPointNodes = new Transform[2];
	}

	public override void Reset()
	{
		base.Reset();
		
		gunPointNodes[0] = null;
		gunPointNodes[1] = null;
	}

	protected override void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos, Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping)
	{
		base.PopulateAttackClipInfos(ref clipInfos, clipExtraInfoMapping);
		AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Shoot");
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);
		
		gunPointNodes[0] = GameUtility.RecursiveFindChild(transform, "GunPointLeft");
		gunPointNodes[1] = GameUtility.RecursiveFindChild(transform, "GunPointRight");
	}
	
	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);
		
		bulletPath = GetObjectProperty("BulletPath");
		fireDelay = GetObjectPropertyAsFloat("FireDelay");
		fireRange = GetObjectPropertyAsFloat("FireRange");
	}

	protected override void UpdateAttackControl(float dt)
	{
		fireTimer -= dt;
		if (fireTimer < 0) fireTimer = 0;
		
		// No shot is requested during a clip transition, while a nonzero clip plays that cannot be
		// cancelled, or during a fast fall.
		if (attackActionController.IsInTransition()) return;
		if (attackActionController.GetCurrentClipId() > 0 && !canCancelAttack) return;
		
		if (isFastFalling)
			return;
		
		if (fireTimer <= 0 && HasEnemiesInRange())
		{
			SetAttackName("Shoot", true);
		}
	}

	protected override bool ProcessAnimationEvent(string name, string parameter)
	{
		if (base.ProcessAnimationEvent(name, parameter))
			return true;
		
		if (name.Equals("Shoot"))
		{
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

	void SpawnBullet(int id)
	{
		// Calculate actual bullet position based on player position and gun bone position
		Vector2 bulletPosition = (Vector2)(gunPointNodes[id % 2].position - transform.position);
		// The gun point's offset from the transform is added to the logical position. Ids 0 and 2
		// use the left point, and ids 1 and 3 the right.
		bulletPosition += position;
		
		LevelObject bullet = ObjectSpawner.Instance.SpawnLevelObject(bulletPath, bulletPosition);
		
		GunBullet gunBullet = bullet as GunBullet;

		gunBullet.SetImpactSound(soundPack.impactWeaponHitObstacle);
		gunBullet.SetDamage(GetFinalDamage(attackDamage));
		
		// Ids above 1 fire along the gun point's rotation and last 3 seconds. Ids 0 and 1 fire
		// straight ahead, limited to FireRange.
		if (id > 1)
		{
			Vector2 dir = gunPointNodes[id % 2].rotation * Vector3.right;
			gunBullet.SetDirection(dir * direction);
			gunBullet.SetLifeTime(3.0f);
		}
		else
		{
			gunBullet.SetDirection(Vector2.right * direction);
			gunBullet.SetRange(fireRange);
		}
		
		gunBullet.SetGoThrough(true);

		fireTimer = fireDelay;
	}

	bool HasEnemiesInRange()
	{
		RALNELIO.RayCastInfo info = new RALNELIO.RayCastInfo();
		info.fraction = 1.0f;

		int catMask = 52;
		
		Vector2 startPoint = position + new Vector2(gunLineDetectOffset.x * direction, gunLineDetectOffset.y);
		// The scan is a horizontal segment FireRange long, extending in the facing direction from
		// the offset start.
		Vector2 endPoint = startPoint + new Vector2(fireRange * direction, 0);
		
		// True only when the hit body's category overlaps attackMask.
		if (Game.Instance.RayCast(startPoint, endPoint, catMask, ref info) &&
		    (info.body.GetCategory() & attackMask) != 0)
		{
			return true;
		}

		return false;
	}
}
