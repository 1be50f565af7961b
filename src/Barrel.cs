/*
 * A breakable physics object that explodes when its hit points run out or when an invincible
 * player touches it. Explode spawns a scaled explosion carrying the barrel's damage, shakes the
 * camera, vibrates the device, records the kill and marks the barrel for unspawn.
 */
using UnityEngine;

public class Barrel : LevelObject
{
	float explosionScale;
	string explosionPath;
	int hp;
	int damage;

	float mass;

	public override void Reset()
	{
		base.Reset();

		isStatic = false;
	}

	protected override void SetupBody()
	{
		base.SetupBody();

		body.SetStatic(false);
		body.SetMass(mass);

		body.SetCategory(32);
		body.SetMask(179);

		body.SetCollisionNotifyCallback(new RALNELIO.CollisionNotifyDelegate(CollisionCheck));
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);

		// Mass is read as an integer and stored as a float.
		mass = GetObjectPropertyAsInt("Mass");
		explosionPath = GetObjectProperty("ExplosionPath");
		explosionScale = GetObjectPropertyAsFloat("ExplosionScale");
		damage = GetObjectPropertyAsInt("Damage");
		hp = GetObjectPropertyAsInt("Hp");
	}

	public override bool GetHit(int damage, RALNELIO.CollisionInfo info)
	{
		// Returns true only on a hit that brings hp to zero or below.
		hp -= damage;
		if(hp <= 0)
		{
			Explode();
			return true;
		}
		return false;
	}

	protected virtual void Explode()
	{
		// Stops a second explosion when several hits or contacts arrive before the barrel is
		// removed.
		if(needUnspawn)
		{
			return;
		}

		Explosion explosion = ObjectSpawner.Instance.SpawnLevelObject(explosionPath, position, 0, Vector2.one * explosionScale) as Explosion;
		explosion.SetMode(Explosion.EMODE.PLAYER);
		explosion.SetDamage(damage);

		explosion.RegisterKillCallback(Game.Instance.NotifyBarrelKill);

		Game.Instance.ShakeCamera(3f, 1);
		Game.Instance.VibrateDevice();

		Singleton<RunRecord>.Instance.Increase(RecordElement.DESTROY_BARREL);

		MarkUnspawn();
	}

	protected void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		int category = info.other.GetCategory();
		// A bitwise test, so a body with the player bit set among other bits also counts.
		if((category & RALNELIO.Body.BODY_CATEGORY_PLAYER) != 0)
		{
			// check collision with player in invincible state
			Player player = info.other.GetUserData() as Player;
			if(player != null)
			{
				if(player.IsInvincible())
				{
					Explode();
				}
			}
		}
	}
}
