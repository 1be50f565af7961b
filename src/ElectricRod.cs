/*
 * Static sensor hazard that kills any living, non-invincible player touching it.
 */
using UnityEngine;

public class ElectricRod : LevelObject
{
	public ElectricRod() : base()
	{
		
	}

	protected override void SetupBody()
	{
		base.SetupBody();
		body.SetCategory(COLLISION_CATEGORIES.CATEGORY_STOMPER);
		body.SetStatic(true);
		body.SetSensor(true);
		body.SetMask(COLLISION_CATEGORIES.CATEGORY_PLAYER);
		body.SetCollisionNotifyCallback(CollisionCheck);
	}

	protected void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		if(info.other.GetCategory() == COLLISION_CATEGORIES.CATEGORY_PLAYER)
		{
			Player player = info.other.GetUserData() as Player;
			if(player != null)
			{
				// Invincible players pass through unharmed, since a sensor does not block them.
				if(player.IsInvincible())
				{
					// Do Nothing
				}
				else if(player.IsAlive())
				{
					Game.Instance.KillPlayer();
				}
			}
		}
	}
}
