/*
 * A dynamic bomb without gravity that moves at a set speed and explodes on its first collision. It
 * spawns a scaled player-mode explosion, shakes the camera and damages the body it hit. Its
 * falling sound starts when the definition is loaded.
 */
using UnityEngine;

public class AirStrikeBomb : LevelObject
{
	private const float BOMB_EXPLOSION_SCALE = 3.0f;

	private float speed;

	private AudioSource fallingSound = null;

	public override void Reset()
	{
		base.Reset();
		
		isStatic = false;
		// Out-of-bounds unspawning stays off until Run sees y below the screen top value.
		shouldUnspawnOOB = false;
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);
	}

	public override void Run(float dt)
	{
		base.Run(dt);
		
		if (position.y < Game.Instance.GetScreenTop())
			shouldUnspawnOOB = true;
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);
		
		speed = GetObjectPropertyAsFloat("Speed");

		fallingSound = SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.AIRSTRIKE_FALLING);
	}

	public bool IsFallingSoundPlaying()
	{
		if (fallingSound != null)
			return fallingSound.isPlaying;
		return false;
	}

	public void SetDirection(Vector2 dir)
	{
		body.SetVelocity(dir * speed);
	}

	protected override void SetupBody()
	{
		base.SetupBody();
		
		body.SetCategory(2);
		body.SetMask(53);
		body.SetStatic(false);
		body.SetGravityScale(0);
		body.SetMass(2);
		body.SetSpeedLimitY(40);
		body.SetCollisionNotifyCallback(CollisionCheck);
	}

	void Explode()
	{
		Explosion explosion = ObjectSpawner.Instance.SpawnLevelObject("ExplosionBBB", position, 0, Vector2.one * BOMB_EXPLOSION_SCALE) as Explosion;
		explosion.SetMode(Explosion.EMODE.PLAYER);
		explosion.SetDamage(1000);

		Game.Instance.ShakeCamera(1f, 1f);
		Game.Instance.VibrateDevice();

		MarkUnspawn();
	}
	
	void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		// A bomb already marked for unspawn ignores further contacts, so it explodes only once.
		if (needUnspawn)
			return;

		Explode();

		// The other body is hit only when its user data is a LevelObject.
		LevelObject other = info.other.GetUserData() as LevelObject;
		if (other != null)
		{
			other.GetHit(1000, info);
		}
	}
}
