/*
 * A static sensor that reacts only to the player: on player contact it spawns the explosion object
 * named in its MineDef at its own position, scaled by the def's value, and then marks itself for
 * removal.
 */
using UnityEngine;

public class Mine : LevelObject
{
    const int CATEGORY_PLAYER = 2;
    const int CATEGORY_ITEM = 8;

    float explosionScale;
    string explosionPath;
    public Mine() { }

    protected override void SetupBody()
    {
        base.SetupBody();
        body.SetCategory(CATEGORY_ITEM);
        body.SetStatic(true);
        body.SetSensor(true);
        body.SetMask(CATEGORY_PLAYER);
        body.SetCollisionNotifyCallback(CollisionCheck);
    }
    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);
        var def = objectDef as MineDef;
        this.explosionPath = def.explosionPath;
        this.explosionScale = def.explosionScale;
    }
    void Explode()
    {
        ObjectSpawner.Instance.SpawnLevelObject(explosionPath, position, 0, explosionScale * Vector2.one);
        MarkUnspawn();
    }
    protected void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        // Once the mine is marked for removal, later contacts do not spawn a second explosion.
        if (needUnspawn)
            return;

        int otherCategory = info.other.GetCategory();
        if (otherCategory == CATEGORY_PLAYER)
        {
            Explode();
        }
    }
}
