/*
 * Power-up that, when collected, starts a player damage bonus using the multiplier and duration
 * from its DamageMultiplierDef.
 */
using UnityEngine;

public class DamageMultiplier : PowerUp
{
    private float multiplier;
    private float time;
    
	protected override void InitObjectDef(ObjectDef objectDef)
	{
		base.InitObjectDef(objectDef);
		DamageMultiplierDef def = objectDef as DamageMultiplierDef;
        multiplier = def.multiplier;
        time = def.time;
	}

	protected override void Collected(Player player)
	{
		base.Collected(player);
        player.StartDamageBonus(multiplier, time);
	}
}
