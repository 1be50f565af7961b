/*
 * A pickup that, when collected, starts the player's medal lock using the radius and duration from
 * its MagnetDef and the global lock speed from Game, then plays the magnet pickup sound.
 */
using UnityEngine;

public class Magnet : PowerUp
{
    float medalLockSpeed;
    float medalLockRadius;
    float medalLockTime;
    public Magnet() { }
    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);
        var def = objectDef as MagnetDef;
        this.medalLockSpeed = Game.MAGNET_MEDAL_LOCK_SPEED;
        this.medalLockRadius = def.medalLockRadius;
        this.medalLockTime = def.medalLockTime;
    }
    protected override void Collected(Player player)
    {
        base.Collected(player);
        player.StartMedalLock(medalLockRadius, medalLockSpeed, medalLockTime);

        SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.COLLECTED_MAGNET, false, false);
    }
}
