/*
 * A power-up that, when collected, starts a medal lock on the player for BoostTime, calls an air
 * strike at its position, plays a sound and records the pickup.
 */
using UnityEngine;

public class AirStrikeCaller : PowerUp
{
	private float boostTime;

	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);
		
		boostTime = GetObjectPropertyAsFloat("BoostTime");
	}

	protected override void Collected(Player player)
	{
		base.Collected(player);
		
		player.StartMedalLock(7, 50, boostTime);
		
		Game.Instance.StartAirStrike(position);

		SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.COLLECTED_AIRSTRIKE);

		RunRecord.Instance.RecordPowerUp(RecordElement.GET_AIRSTRIKE);
	}
}
