/*
 * Power-up that, on collection, starts the player's frenzy for the duration from its
 * FrenzyBoosterDef, passing the booster's position, then records the pickup in the run record and
 * plays the collect sound.
 */
using UnityEngine;

public class FrenzyBooster : PowerUp
{
	float frenzyTime;

	public FrenzyBooster()
	{
	}

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);

		// The object definition must be a FrenzyBoosterDef, or this cast throws.
		FrenzyBoosterDef boosterDef = (FrenzyBoosterDef)objectDef;
		frenzyTime = boosterDef.frenzyTime;
	}

	protected override void Collected(Player player)
	{
		base.Collected(player);
		player.StartFrenzy(frenzyTime, position);

		Singleton<RunRecord>.Instance.RecordPowerUp(RecordElement.GET_FRENZY);

		SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.COLLECTED_FRENZY);
	}
}
