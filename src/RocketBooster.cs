/*
 * A power-up that, when collected, gives the player a speed boost and invincibility for the same
 * duration, both read from the RocketBoosterDef.
 */
using UnityEngine;

using RALNELIO;

public class RocketBooster : PowerUp
{
    private float boostTime;
    private float boostSpeed;

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);

        RocketBoosterDef def = objectDef as RocketBoosterDef;
        
        boostTime = def.boostTime;
        boostSpeed = def.boostSpeed;
    }

    protected override void Collected(Player player)
    {
        base.Collected(player);
        player.StartSpeedBoost(boostSpeed, boostTime);
        player.StartInvincible(boostTime);
    }
}
