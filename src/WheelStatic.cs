/*
 * A fixed wheel obstacle that uses the same body category, hp of 100 and damage rule as the
 * rolling wheel, but never moves. PostInit sizes its display from the radius of the first body
 * shape. Player contact arrives through the collision callback that SetupBody registers.
 */
using UnityEngine;

public class WheelStatic : LevelObject
{
	private Transform displayNode;

	private int hp;

	private float radius;

	public WheelStatic()
	{
	}

	public override void Reset()
	{
		base.Reset();
		this.hp = 100;
		this.displayNode = null;
	}

	protected override void SetGameObject(GameObject gameObject)
	{
		base.SetGameObject(gameObject);
		this.displayNode = base.transform.Find("Display");
	}

	protected override void SetupBody()
	{
		base.SetupBody();
		this.body.SetCategory(16);
		this.body.SetMask(146);
		this.body.SetCollisionNotifyCallback(new RALNELIO.CollisionNotifyDelegate(this.CollisionCheck));
	}

	protected override void PostInit()
	{
		this.radius = this.body.GetShape(0).GetRadius();
		// As with the rolling wheel, the display is scaled by the radius and lifted by it.
		this.displayNode.localScale = new Vector3(this.radius, this.radius, 1f);
		this.displayNode.localPosition = new Vector3(this.displayNode.localPosition.x, this.radius, this.displayNode.localPosition.z);
	}

	/// <summary>
	/// Subtracts damage from hp, which starts at 100; at 0 or below the wheel is marked for unspawn
	/// and true is returned.
	/// </summary>
	public override bool GetHit(int damage, RALNELIO.CollisionInfo info)
	{
		this.hp -= damage;
		if (this.hp <= 0)
		{
			base.MarkUnspawn();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Ignores contacts once needUnspawn is set, so a wheel already being removed neither kills the
	/// player nor repeats the particles and sound.
	/// </summary>
	protected void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		if (this.needUnspawn)
		{
			return;
		}
		if (info.other.GetCategory() == 2)
		{
			Player player = info.other.GetUserData() as Player;
			if (player != null)
			{
				if (player.IsInvincible())
				{
					player.SetAngry();
					if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0)
					{
						GameObject particles = ObjectSpawner.Instance.SpawnGameObject("DestroyedParticles", null);
						particles.transform.localPosition = this.position;
					}
					this.MarkUnspawn();
					SoundMgr.Instance.PlaySFX_CharacterShared(SoundDefine.CHARACTER_SHARED.SHIELD_HIT_OBSTACLE);
				}
				else if (player.IsAlive())
				{
					Game.Instance.KillPlayer();
				}
			}
		}
	}
}
