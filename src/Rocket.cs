/*
 * An obstacle that waits beyond the right edge of the screen, then flies left at a fixed speed. It
 * explodes on contact with the player or after enough damage. While it waits, Run repositions it
 * each frame relative to the player. Launching reveals its display, sets its velocity, plays the
 * flying sound and turns on out-of-bounds removal. Exploding spawns the scaled explosion object
 * and marks the rocket for removal.
 */
using UnityEngine;
using RALNELIO;

public class Rocket : LevelObject
{
    private float explosionScale;
    private string explosionPath;
    private float speed;
    private float mass;
    private Transform displayNode;

    private bool hasLaunched;
    private float placePosX;
    private int hp;

    public override void Reset()
    {
        base.Reset();
        isStatic = false;
        hasLaunched = false;
        // Kept off until launch, so the rocket is not removed while it is parked beyond the
        // screen.
        shouldUnspawnOOB = false;
        hp = 100;
    }

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);
        displayNode = transform.Find("Display");
        displayNode.gameObject.SetActive(false);
    }

    protected override void SetupBody()
    {
        base.SetupBody();
        body.SetCategory(ObjectCategory.ROCK);
        body.SetStatic(false);
        body.SetMass(mass);
        body.SetGravityScale(0.0f);
        body.SetMask(130);
        body.SetCollisionNotifyCallback(CollisionCheck);
    }

    protected override void InitObjectDef(ObjectDef objectDef)
    {
        base.InitObjectDef(objectDef);

        mass = GetObjectPropertyAsFloat("Mass");
        speed = GetObjectPropertyAsFloat("Speed");
        explosionPath = GetObjectProperty("ExplosionPath");
        explosionScale = GetObjectPropertyAsFloat("ExplosionScale");
    }

    protected override void PostInit()
    {
        placePosX = position.x;
        float screenRight = Game.Instance.GetScreenRight();
        // A rocket placed already within the screen launches at once. Otherwise a notice arrow is
        // spawned.
        if (placePosX + leftOffset <= screenRight)
        {
            Launch();
        }
        else
        {
            SpawnNoticeArrow("RightArrow", 20);
        }
    }

    private void Launch()
    {
        displayNode.gameObject.SetActive(true);
        hasLaunched = true;
        body.SetVelocity(Vector2.left * speed);
        SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.OBSTACLE_FLYING, false, false);
        shouldUnspawnOOB = true;
    }

    public override void Run(float dt)
    {
        base.Run(dt);
        if (!hasLaunched)
        {
            if (Game.Instance.HasPlayer())
            {
                float screenRight = Game.Instance.GetScreenRight();

                Vector2 playerPos = Game.Instance.GetPlayerPosition();

                // Shifts the rocket ahead of its placed x by the distance it would fly while the
                // player closes the gap. For example, placed at x 50 with the player at 20 and a
                // player speed of 10, speed 15 gives time 3 and x 95. As the player approaches,
                // the rocket falls back toward x 50 and launches once position plus leftOffset
                // reaches the screen's right edge.
                float moveDistance = Mathf.Max(placePosX - playerPos.x, 0);
                float playerSpeed = Game.Instance.GetPlayerTargetSpeed();
                float time = moveDistance / playerSpeed;

                float distanceMoved = time * speed;
                float shouldPosX = placePosX + distanceMoved;
                SetPosition(new Vector2(shouldPosX, position.y));
                if (shouldPosX + leftOffset <= screenRight)
                {
                    Launch();
                }
            }
        }
    }

    private void Explode()
    {
        // This guard stops a second explosion when both a hit and a collision arrive.
        if (needUnspawn)
        {
            return;
        }

        SoundMgr.Instance.PlaySFX_GameObject(SoundDefine.GAMEOBJECT.EXPLOSION, false, false);
        ObjectSpawner.Instance.SpawnLevelObject(explosionPath, position, 0, explosionScale * Vector2.one);
        MarkUnspawn();
    }

    public override bool GetHit(int damage, CollisionInfo info)
    {
        hp -= damage;
        if (hp <= 0)
        {
            Explode();
            return true;
        }
        return false;
    }

    protected void CollisionCheck(CollisionInfo info)
    {
        if (info.other.GetCategory() == ObjectCategory.PLAYER)
        {
            Player player = info.other.GetUserData() as Player;
            if (player != null)
            {
                // The rocket explodes on any player contact, even when the player survives it.
                if (!player.IsInvincible() && player.IsAlive())
                {
                    Game.Instance.KillPlayer();
                }
            }
            Explode();
        }

    }
}
