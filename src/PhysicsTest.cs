/*
 * Drives the physics World from Unity. Awake registers a static body for each active child of
 * Environment, a capsule body for Player, and polygon bodies for Enemy and Enemy2 when those
 * objects exist. Update steps the world until its time catches up with the total frame time,
 * setting the player's velocity from input before each step. It then places the player's Transform
 * between the positions from before and after the last step. The player's collision callback
 * records ground contact, which Run reads for jumping and clears before each step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RALNELIO;

public class PhysicsTest : MonoBehaviour {
    private World world;
    List<StaticObject> staticObjects;
    private PlayerObject playerObject;

    /// <summary>
    /// Total frame time fed in so far; the world is stepped until its own runTime reaches this
    /// value.
    /// </summary>
    private float runTime = 0f;
    /// <summary>
    /// World time and player position captured just before the latest step, used as the start of
    /// the interpolation in Update.
    /// </summary>
    private float prevTime = 0f;
    private Vector2 prevPosition;

    enum ObjecType {
        Environment,
        Player,
        Enemy
    }

    /// <summary>
    /// Set by PlayerCollisionCheck during a world step and cleared by Run before the next one, so
    /// it reflects only the most recent step.
    /// </summary>
    private bool groundContact = false;
    private float groundAngle = 0f;
    private bool needJump = false;

    private void Awake() {
        world = new World();

        Transform levelTransform = GameObject.Find("Environment").transform;
        int numChildren = levelTransform.childCount;
        staticObjects = new List<StaticObject>();
        for (int i = 0; i < numChildren; i++) {
            Transform child = levelTransform.GetChild(i);
            // Inactive children get no StaticObject and no body.
            if (child.gameObject.activeSelf == false) continue;

            StaticObject object1 = new StaticObject(child);
            staticObjects.Add(object1);

            Shape shape = world.GetShape();
            // StaticObject's points already include the child's position, rotation and scale, so
            // this body is not given an Init position.
            shape.SetupPoly(object1.GetPoints().ToArray(), object1.radius);
            shape.SetOneWay(object1.isOneWay);

            Body body = world.GetBody();
            body.Setup();
            body.AddShape(shape);
            body.SetCategoryId((int)ObjecType.Environment);
            body.SetMaskId((int)ObjecType.Player);
            body.SetMaskId((int)ObjecType.Enemy);

            world.AddBody(body);
        }

        // The enemy outline is divided by 128: (32, 120) becomes (0.25, 0.9375) and the top y of
        // 160 becomes 1.25, so the shape is 0.5 wide and 1.25 tall above the body origin.
        float scale = 128f;
        List<Vector2> enemyvertices = new List<Vector2>();
        enemyvertices.Add(new Vector2(15f, 0f) / scale);
        enemyvertices.Add(new Vector2(32f, 75f) / scale);
        enemyvertices.Add(new Vector2(32f, 120f) / scale);
        enemyvertices.Add(new Vector2(8f, 160f) / scale);
        enemyvertices.Add(new Vector2(-8f, 160f) / scale);
        enemyvertices.Add(new Vector2(-32f, 120f) / scale);
        enemyvertices.Add(new Vector2(-32f, 75f) / scale);
        enemyvertices.Add(new Vector2(-15f, 0f) / scale);

        Transform playerTransform = GameObject.Find("Player").transform;
        playerObject = new PlayerObject(playerTransform);

        Shape playerShape = world.GetShape();
        // Vertical segment from y 0.25 to 1 with radius 0.25, so the capsule spans y 0 to 1.25
        // above the body origin.
        playerShape.SetupCapsule(new Vector2(0f, 0.25f), new Vector2(0f, 1f), 0.25f);

        Body playerBody = world.GetBody();
        playerBody.Setup();
        playerBody.SetStatic(false);
        playerBody.AddShape(playerShape);
        playerBody.Init(playerTransform.position);
        playerBody.SetCategoryId((int)ObjecType.Player);
        playerBody.SetMaskId((int)ObjecType.Environment);
        playerBody.SetMaskId((int)ObjecType.Enemy);
        playerBody.SetGravityScale(0f);
        playerBody.SetUseCCD(true);
        playerBody.SetMass(1f);
        playerObject.body = playerBody;

        world.AddBody(playerBody);

        playerBody.SetCollisionNotifyCallback(PlayerCollisionCheck);

        GameObject enemyObject = GameObject.Find("Enemy");
        if (enemyObject != null) {
            Transform enemyTransform = enemyObject.transform;
            Shape enemyShape = world.GetShape();
            // ToArray makes a fresh copy for each enemy, so SetupPoly, which keeps the array it is
            // given, never shares points between the two shapes.
            enemyShape.SetupPoly(enemyvertices.ToArray());

            Body enemyBody = world.GetBody();
            enemyBody.Setup();
            enemyBody.SetStatic(false);
            enemyBody.AddShape(enemyShape);
            enemyBody.Init(enemyTransform.position);
            enemyBody.SetCategoryId((int)ObjecType.Enemy);
            enemyBody.SetMaskId((int)ObjecType.Environment);
            enemyBody.SetMaskId((int)ObjecType.Player);
            enemyBody.SetMaskId((int)ObjecType.Enemy);
            enemyBody.SetUseCCD(true);
            enemyBody.SetMass(1f);

            world.AddBody(enemyBody);
        }

        GameObject enemyObject2 = GameObject.Find("Enemy2");
        if (enemyObject2 != null) {
            Transform enemyTransform = enemyObject2.transform;
            Shape enemyShape = world.GetShape();
            enemyShape.SetupPoly(enemyvertices.ToArray());

            Body enemyBody = world.GetBody();
            enemyBody.Setup();
            enemyBody.SetStatic(false);
            enemyBody.AddShape(enemyShape);
            enemyBody.Init(enemyTransform.position);
            enemyBody.SetCategoryId((int)ObjecType.Enemy);
            enemyBody.SetMaskId((int)ObjecType.Environment);
            enemyBody.SetMaskId((int)ObjecType.Player);
            enemyBody.SetMaskId((int)ObjecType.Enemy);
            // Unlike the first enemy, this body does not call SetUseCCD.
            enemyBody.SetMass(1f);

            world.AddBody(enemyBody);
        }
    }

    /// <summary>
    /// Counts a contact as ground only when the other body's category is Player and the normal is
    /// less than 90 degrees from straight up. A normal of (0, 1) gives angle 90 and delta 0, so it
    /// counts; (1, 0) gives delta 90 and fails. groundAngle takes the signed delta whenever its
    /// magnitude exceeds the stored value.
    /// </summary>
    public void PlayerCollisionCheck(CollisionInfo info) {
        if (info.other.GetCategory() == (int)ObjecType.Player) {
            Vector2 normal = info.normal;
            float angle = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg;
            float deltaAngle = Mathf.DeltaAngle(angle, 90f);
			if (Mathf.Abs(deltaAngle) < (90f - Constants.EPSILON)) {
				groundContact = true;
				if (Mathf.Abs(deltaAngle) > groundAngle) {
					groundAngle = deltaAngle;
				}
			}
        }
    }

    void Start() {
        runTime = 0f;
        prevTime = 0f;
        prevPosition = playerObject.body.GetPosition();
        needJump = false;
    }

    void Update() {
        float deltaTime = Time.deltaTime;

        float deltaX = Input.GetAxis("Horizontal");
        float deltaY = Input.GetAxis("Vertical");
        // Full deflection on an axis gives a speed of 30 on that axis.
        Vector2 velocity = new Vector2(deltaX, deltaY) * 30f;

        runTime += deltaTime;
        // Zero, one or several steps may run per frame; before each one the velocity is reapplied
        // and the pre-step time and position are recorded.
        while (world.runTime < runTime) {
            playerObject.body.SetVelocity(velocity);
            prevTime = world.runTime;
            prevPosition = playerObject.body.GetPosition();

            Run();
        }
        Vector2 position = playerObject.body.GetPosition();
        float currTime = world.runTime;
        // The loop leaves world.runTime at or past runTime, so t is at most 1; prevTime 0.02,
        // world.runTime 0.04 and runTime 0.03 give t = 0.5, halfway between the two positions.
        float t = (runTime - prevTime) / (currTime - prevTime);
        Vector2 lerpPosition = Vector2.Lerp(prevPosition, position, t);
        playerObject.SetPosition(lerpPosition);
        world.DrawDebug();
    }

    /// <summary>
    /// The jump request is consumed even without ground contact, and groundContact here still holds
    /// the previous step's result.
    /// </summary>
    private void Run() {
        if (needJump) {
            needJump = false;
            float jumpVelocity = 8f;
            if (groundContact) {
                playerObject.body.AddVelocity(jumpVelocity * Vector2.up);
            }
        }

        // Cleared before world.Run so the callbacks during this step rebuild the flags from
        // scratch.
        groundContact = false;
        groundAngle = 0f;

        world.Run();
    }
}
