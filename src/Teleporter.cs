/*
 * Sensor that sends the player to the next environment, fetching the target name after spawning.
 * The first reported contact starts a 2.5 second fade of the environment sound. The first contact
 * from a playing Player changes the environment once, and later contacts are ignored. Reset clears
 * both flags so a pooled teleporter works again.
 */
using UnityEngine;

public class Teleporter : LevelObject
{
	private string envName = null;

	private bool hasActivated = false;
	private bool hasEntered = false;

	public Teleporter()
	{
		
	}

	public override void Reset()
	{
		base.Reset();

		envName = null;

		hasActivated = false;
		hasEntered = false;
	}

	protected override void SetupBody()
	{
		base.SetupBody();

		body.SetCategory(RALNELIO.Category.SENSOR);
		body.SetMask(RALNELIO.CollisionMask.PLAYER);
		body.SetSensor(true);

		body.SetCollisionNotifyCallback(CollisionCheck);
	}

	protected override void PostInit()
	{
		envName = Game.Instance.GetNextEnvironmentName();
	}

	private void Activate(Player player)
	{
		Game.Instance.ChangeEnvironment(position, envName);

		SoundMgr.Instance.PlaySFX_CharacterShared(SoundDefine.CHARACTER_SHARED.ENTER_POTAL);

		hasActivated = true;
	}
		
	protected void CollisionCheck(RALNELIO.CollisionInfo info)
	{
		if (!hasEntered)
		{
			SoundMgr.Instance.FadeOutEnvironmentSound(2.5f);
			hasEntered = true;
		}

		if (hasActivated)
		{
			return;
		}

		// Contacts from anything other than a playing Player leave hasActivated false, so a later
		// valid contact can still trigger.
		if (info.other.GetCategory() == RALNELIO.Category.PLAYER)
		{
			Player player = info.other.GetUserData() as Player;

			if (player != null)
			{
				if (player.IsPlaying())
				{
					Activate(player);
				}	
			}
		}
	}
}
