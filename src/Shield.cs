/*
 * Power-up that, when collected, makes the player invincible for the shieldTime in its ShieldDef
 * and plays the shield pickup sound.
 */
using UnityEngine;

public class Shield : PowerUp
{
    private float shieldTime;

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);

        ShieldDef def = objectDef as ShieldDef;
        shieldTime = def.shieldTime;
    }

    #region PowerUp

    protected override void Collected(Player player)
    {
        base.Collected(player);

        player.StartInvincible(shieldTime);

        SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.COLLECTED_SHIELD);
    }

    #endregion
}
