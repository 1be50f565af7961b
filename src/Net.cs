/*
 * Projectile that, on its first contact with the player, collapses, disables its body and kills
 * the player. From then on it follows the player at the offset it had at the moment of contact,
 * applied again after each physics step in PostRun.
 */
using UnityEngine;

public class Net : LevelObject {

	Animator animator;
    bool attachToPlayer;
    Vector2 offsetPosition;

    public override void Reset()
    {
        base.Reset();

        isStatic = false;
        attachToPlayer = false;

        animator = null;
    }

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);
        animator = gameObject.GetComponent<Animator>();

        LevelObjectUnspawner unspawner = gameObject.GetComponent<LevelObjectUnspawner>();
        unspawner.SetLevelObject(this);
    }

	protected override void SetupBody()
	{
        base.SetupBody();
		body.SetCategory(RALNELIO.Category.CATEGORY_NET);
        // Collides only with the player.
        body.SetMask(RALNELIO.Category.CATEGORY_PLAYER);
        body.SetStatic(false);
		body.SetMass(0.1f);
		body.SetCollisionNotifyCallback(CollisionCheck);
	}

    public override void PostRun(float dt)
    {
        base.PostRun(dt);

        if (attachToPlayer)
        {
            position = Game.Instance.GetPlayerPosition() + offsetPosition;
        }
    }

    void AttachToPlayer()
    {
        attachToPlayer = true;
        // Stores the offset at contact so the net stays where it hit, relative to the player.
        offsetPosition = position - Game.Instance.GetPlayerPosition();
        animator.SetTrigger("Collapse");
        // Disabling the body stops further collisions and keeps physics from moving the net away
        // from its offset.
        body.SetEnabled(false);
    }

    protected void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        if (needUnspawn)
            return;

        // The attachToPlayer check makes the kill happen only once per net.
        if(info.other.GetCategory() == RALNELIO.Category.CATEGORY_PLAYER && !attachToPlayer)
        {
            Player player = info.other.GetUserData() as Player;
            if(player != null)
            {
                AttachToPlayer();
                Game.Instance.KillPlayer();
            }
        }
    }

}
