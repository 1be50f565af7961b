/*
 * Sensor projectile that moves horizontally at a configured speed and damages solids and enemies
 * it first touches. It stays alive off-screen until End sets shouldUnspawnOOB, letting its owner
 * decide when it can be removed.
 */
using UnityEngine;

public class FangDragon : LevelObject
{
	float speed;
	int damage;
	SoundDefine.SoundInfo impactSound;

	public FangDragon()
	{
	}

	public override void Reset()
	{
		base.Reset();
		

		isStatic = false;
		shouldUnspawnOOB = false;
		damage = 1;
		impactSound = new SoundDefine.SoundInfo();
	}

	public void SetDamage(int damage)
	{
		this.damage = damage;
	}

	public void SetImpactSound(SoundDefine.SoundInfo soundInfo)
	{
		this.impactSound = soundInfo;
	}

	protected override void SetupBody()
	{
		base.SetupBody();

		body.SetCategory(BODY_TYPE.PLAYER_WEAPON);
		body.SetStatic(false);
		body.SetSensor(true);
		body.SetGravityScale(0);
		body.SetMask(BODY_TYPE.LEVEL_STATIC | BODY_TYPE.SOLID | BODY_TYPE.SOLID_DESTRUCTIBLE | BODY_TYPE.ENEMY);

		body.SetCollisionNotifyCallback(CollisionCheck);
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);

		speed = GetObjectPropertyAsFloat("Speed");
	}

	protected override void PostInit()
	{
		// Velocity is set once, from the Speed property, and gravity is off, so the dragon keeps a
		// straight line.
		body.SetVelocity(Vector2.right * speed);
	}

	public void End()
	{
		shouldUnspawnOOB = true;
	}

	protected void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		// Only the first frame of a contact is handled, so each body is hit once per contact.
		if (info.existingTime > 0)
			return;

		int otherCategory = info.other.GetCategory();

		// Solids get the impact sound and a hit; an enemy is hit only when its category is exactly
		// ENEMY.
		if ((otherCategory & (BODY_TYPE.SOLID | BODY_TYPE.SOLID_DESTRUCTIBLE)) != 0)
		{
			SoundMgr.Instance.PlaySFX(impactSound, SoundDefine.GroupName.WeaponHitObstacle);
			LevelObject obj = info.other.GetUserData() as LevelObject;
			obj.GetHit(damage, info);
		}
		else if (otherCategory == BODY_TYPE.ENEMY)
		{
			Character obj = info.other.GetUserData() as Character;
			if (obj != null)
				obj.GetHit(damage, info);
		}
	}
}
