/*
 * A movable level object that grows one step each time it is hit and bursts into an explosion
 * after more hits than it has sizes. GetHit only advances nextGrowLevel. Run later applies the
 * matching growScales entry to both the display and the physics body, and turns the display toward
 * the player every frame. Touching an invincible player removes it without an explosion, while an
 * alive, vulnerable player is killed.
 */
using UnityEngine;

public class BulletEater : LevelObject
{
    private Transform       displayNode;
    private float           explosionScale;

    private string          explosionPath;
    private float[]         growScales;

    private int             growLevel;
    private int             nextGrowLevel;
    private int             maxGrowLevel;

    public BulletEater()
    {
    }

    public override void Reset()
    {
        base.Reset();

        isStatic = false;
        // While both are -1 no size has been applied, so Run leaves the prefab scale alone until
        // the first hit.
        growLevel = -1;
        nextGrowLevel = -1;
        growScales = null;

        displayNode = null;
    }

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);

        displayNode = transform.Find("Display");
    }

    protected override void SetupBody()
    {
        base.SetupBody();

        body.SetCategory(4);
        body.SetMask(179);
        body.SetCollisionNotifyCallback(CollisionCheck);
    }

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);

        BulletEaterDef bulletEaterDef = objectDef as BulletEaterDef;

        explosionPath = bulletEaterDef.explosionPath;
        explosionScale = bulletEaterDef.explosionScale;
        growScales = bulletEaterDef.growScales;

        // Example: three grow scales give maxGrowLevel 2. Hits one to three select sizes 0 to 2,
        // and the fourth hit explodes.
        maxGrowLevel = growScales.Length - 1;
    }

    private void SetDirection(int direction)
    {
        Vector3 scale = displayNode.localScale;

        if (Mathf.Sign(direction) != Mathf.Sign(scale.x))
        {
            scale.x = -scale.x;
        }

        displayNode.localScale = scale;
    }

    // level object
    public override bool GetHit(int damage, RALNELIO.CollisionInfo info)
    {
        nextGrowLevel++;

        if (nextGrowLevel > maxGrowLevel)
        {
            nextGrowLevel = maxGrowLevel;

            ObjectSpawner.Instance.SpawnLevelObject(explosionPath, position, 0, explosionScale * Vector2.one);

            // Returns true only on the hit that explodes it; earlier hits return false.
            MarkUnspawn();
            return true;
        }

        return false;
    }
    
    public override void Run(float dt)
    {
        base.Run(dt);

        // Faces the player by flipping the sign of the display's x scale.
        if (Game.Instance.GetPlayerPosition().x < position.x)
        {
            SetDirection(-1);
        }
        else
        {
            SetDirection(1);
        }

        if (nextGrowLevel != growLevel)
        {
            growLevel = nextGrowLevel;

            float growScale = growScales[growLevel];
            displayNode.localScale = Vector3.one * growScale;

            body.SetScale(growScale);
        }
    }

    protected void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        if (info.other.GetCategory() == 2)
        {
            Player player = info.other.GetUserData() as Player;

            if (player != null)
            {
                if (player.IsInvincible())
                {
                    player.SetAngry();
                    MarkUnspawn();
                }
                else
                {
                    if (player.IsAlive())
                    {
                        // never invincible when attack charging
                        Game.Instance.KillPlayer();
                    }
                }
            }
        }
    }
}
