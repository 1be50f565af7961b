/*
 * An obstacle with 100 hit points. Enough damage or contact with an invincible player destroys it;
 * otherwise it kills a living player who touches it. The particle effects are spawned only when
 * the effect-level option is above zero.
 */
using UnityEngine;
using RALNELIO;

public class Rock : LevelObject
{
    private int hp;

    protected override void SetupBody()
    {
        base.SetupBody();
        body.SetCategory(ObjectCategory.ROCK);
        body.SetMask(146);
        body.SetCollisionNotifyCallback(CollisionCheck);
    }

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);
        hp = 100;
    }

    public override bool GetHit(int damage, CollisionInfo info)
    {
        // Returns true only when hp drops to zero or below, telling the caller the rock was
        // destroyed.
        hp -= damage;
        if (hp <= 0)
        {
            MarkUnspawn();
            return true;
        }

        return false;
    }

    protected void CollisionCheck(CollisionInfo info)
    {
        // Contacts that arrive after the rock is already marked for removal are ignored, so one
        // rock cannot be counted or kill twice.
        if (needUnspawn)
        {
            return;
        }

        if (info.other.GetCategory() == ObjectCategory.PLAYER)
        {
            Player player = info.other.GetUserData() as Player;
            if (player != null)
            {
                if (player.IsInvincible())
                {
                    player.SetAngry();
                    if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0)
                        ObjectSpawner.Instance.SpawnGameObject("DestroyedParticles", null).transform.localPosition = position;
                    SoundMgr.Instance.PlaySFX_CharacterShared(SoundDefine.CHARACTER_SHARED.SHIELD_HIT_OBSTACLE);
                    MarkUnspawn();
                    // Only a destruction made while dashing adds to the obstacle-destroyed record.
                    if (player.IsDashing())
                    {
                        Singleton<RunRecord>.Instance.Increase(RecordElement.OBSTACLE_DESTROY);
                    }
                }
                else if (player.IsAlive())
                {
                    if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0)
                        ObjectSpawner.Instance.SpawnGameObject("PoisonGas", null).transform.localPosition = player.GetPosition();
                    Game.Instance.KillPlayer();
                }
            }
        }
    }
}
