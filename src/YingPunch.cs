/// <summary>
/// A projectile body that moves without gravity and acts as a sensor, colliding only with
/// characters, enemies and spinning enemies. Its speed comes from the "Speed" object property, so
/// SetDirection only gives the right velocity after InitObjectDef has run. On contact,
/// CollisionCheck passes the current damage (reset to 1, or changed by SetDamage) to the hit
/// object's GetHit.
/// </summary>
public class YingPunch : LevelObject
{
	private int damage;
	private float speed;
	public override void Reset() 
	{
		base.Reset();
		isStatic = false;
		damage = 1;
	}
	protected override void SetGameObject(UnityEngine.GameObject gameObject) 
	{
		base.SetGameObject(gameObject);
		LevelObjectEventCaller eventCaller = gameObject.GetComponent<LevelObjectEventCaller>();
		eventCaller.SetLevelObject(this);
	}
	protected override void SetupBody() 
	{
		base.SetupBody();
		body.SetCategory(RALNELIO.Category.PLAYER_PROJECTILE);
		body.SetMask(RALNELIO.Category.CHARACTER |
					 RALNELIO.Category.ENEMY |
					 RALNELIO.Category.SPINNING_ENEMY);
		body.SetStatic(false);
		body.SetSensor(true);
		body.SetGravityScale(0.0f);
		body.SetMass(0.01f);
		body.SetCollisionNotifyCallback(CollisionCheck);
	}
	protected override void InitObjectDef(ObjectDef objectDef) 
	{
		base.InitObjectDef(objectDef);
		speed = GetObjectPropertyAsFloat("Speed");
	}
	public override bool CallEvent(string name) 
	{
		if (name.Equals("Kill")) 
		{
			MarkUnspawn();
			return true;
		}
		else if (name.Equals("Disable")) 
		{
		    body.SetEnabled(false);
		}
		return false;
	}
	public void SetDirection(UnityEngine.Vector2 direction) 
	{
		// The direction is not normalized: with speed 5, (0.6, 0.8) gives velocity (3, 4), and a
		// direction of length 2 doubles the speed.
		body.SetVelocity(speed * direction);
	}
	public void SetDamage(int damage) 
	{
		this.damage = damage;
	}
	public int GetDamage() 
	{
		return damage;
	}
	private void CollisionCheck(RALNELIO.CollisionInfo info) 
	{
		int category = info.other.GetCategory();
		// This is a bitmask test, so either enemy category bit is enough. Characters, by contrast,
		// need an exact category match.
		if ((category & (RALNELIO.Category.ENEMY | RALNELIO.Category.SPINNING_ENEMY)) != 0) 
		{
			LevelObject other = info.other.GetUserData() as LevelObject;
			other.GetHit(damage, info);
		}
		else if (category == RALNELIO.Category.CHARACTER) 
		{
			Character other = info.other.GetUserData() as Character;
			if (other != null) 
			{
				other.GetHit(damage, info);
			}
		}
	}
}
