/*
 * A pickup that, when collected, gives the player a medal bonus using the multiplier and duration
 * from its MedalMultiplierDef.
 */
using UnityEngine;

public class MedalMultiplier : PowerUp
{
    float multiplier;
    float time;
    public MedalMultiplier() { }
    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);
        var def = objectDef as MedalMultiplierDef;
        this.multiplier = def.multiplier;
        this.time = def.time;
    }
    protected override void Collected(Player player)
    {
        base.Collected(player);
        player.StartMedalBonus(multiplier, time);
    }
}
