/*
 * Checks what World.Run and the world queries do in small scenes built with PhysicsWorld. The
 * scenes cover landing and its contact report, masked ray casts, a one-way line with CCD, sliding
 * off a sloped ground side, category and mask filtering with should-collide and enable flags,
 * sensor callbacks, and shape-accurate queries. Each test reads positions, callbacks or query
 * results after a set number of steps.
 */
using System.Collections.Generic;
using RALNELIO;
using UnityEngine;
using Xunit;
using static Tests.Physics.PhysicsWorld;

namespace Tests.Physics
{
    public class WorldTests
    {
        [Fact]
        public void DroppedBoxFallsAndRestsOnPlatformAndIsToldOfIt()
        {
            World world = Create();
            // The platform's top is y 0.5, so the box, with a half height of 0.5, should come to
            // rest at y 1.
            Body platform = AddBox(world, Vector2.zero, new Vector2(5f, 0.5f), true, ENVIRONMENT, 62);
            Body box = AddBox(world, new Vector2(0f, 5f), new Vector2(0.5f, 0.5f), false, PLAYER, ENVIRONMENT);
            var hits = new List<CollisionInfo>();
            box.SetCollisionNotifyCallback(hits.Add);

            // The box starts with a 4 unit gap above the platform. After 10 steps it has dropped
            // over a unit but made no contact yet.
            Run(world, 10);
            Assert.True(box.GetPosition().y < 4f);
            Assert.Empty(hits);

            Run(world, 80);
            Assert.Equal(1f, box.GetPosition().y, 2);
            Assert.Equal(0f, box.GetPosition().x, 3);
            Assert.Equal(0f, box.GetVelocity().magnitude, 1);
            // Only the most recent callback is checked. By then the box is resting, not still
            // landing.
            CollisionInfo last = hits[hits.Count - 1];
            Assert.Same(platform, last.other);
            Assert.Same(box.GetShape(0), last.shape);
            Assert.Equal(0f, last.normal.x, 3);
            Assert.Equal(1f, last.normal.y, 3);
            // The hit offset of -0.5 is the box's bottom face, measured from its centre.
            Assert.Equal(-0.5f, last.hitOffset.y, 2);
            Assert.True(last.existingTime > 1f);
        }

        [Fact]
        public void RayCastDownHitsPlatformTopAndHonoursMask()
        {
            World world = Create();
            Body platform = AddBox(world, new Vector2(2f, 0f), new Vector2(5f, 0.5f), true, ENVIRONMENT, 62);
            // The pickup is dynamic but nothing steps the world in this test, so it stays at y 3
            // with its top at 3.5.
            AddBox(world, new Vector2(2f, 3f), new Vector2(0.5f, 0.5f), false, PICKUP, 0);

            // A new info with fraction 1 is made before each cast, so one cast's hit never feeds
            // the next.
            var info = new RayCastInfo { fraction = 1f };
            Assert.True(world.RayCast(new Vector2(2f, 10f), new Vector2(2f, -10f), ENVIRONMENT, ref info));
            Assert.Same(platform, info.body);
            Assert.Same(platform.GetShape(0), info.shape);
            Assert.Equal(2f, info.point.x, 3);
            Assert.Equal(0.5f, info.point.y, 3);
            Assert.Equal(1f, info.normal.y, 3);

            // With the pickup's bit in the mask the nearer pickup is hit first.
            info = new RayCastInfo { fraction = 1f };
            Assert.True(world.RayCast(new Vector2(2f, 10f), new Vector2(2f, -10f), ENVIRONMENT | PICKUP, ref info));
            Assert.Equal(3.5f, info.point.y, 3);

            info = new RayCastInfo { fraction = 1f };
            // No ENEMY body lies on the ray.
            Assert.False(world.RayCast(new Vector2(2f, 10f), new Vector2(2f, -10f), ENEMY, ref info));
            info = new RayCastInfo { fraction = 1f };
            // x 10 is past the platform's right edge at 2 + 5 = 7.
            Assert.False(world.RayCast(new Vector2(10f, 10f), new Vector2(10f, -10f), ENVIRONMENT, ref info));
        }

        [Fact]
        public void OneWayPlatformLetsRisingBodyPassThenHoldsIt()
        {
            World world = Create();
            Shape line = world.GetShape();
            line.SetupLine(new Vector2(-5f, 0f), new Vector2(5f, 0f), true);
            Body platform = Add(world, line, Vector2.zero, true, ENVIRONMENT, 62);
            // As GroundSpawner sets it; without CCD the fall back at 13 units/s skips the line.
            platform.SetUseCCD(true);
            // The box starts below the line, with its top at -1.5, and is thrown up at 20 units/s.
            Body box = AddBox(world, new Vector2(0f, -2f), new Vector2(0.5f, 0.5f), false, PLAYER, ENVIRONMENT);
            box.SetVelocity(new Vector2(0f, 20f));
            var others = new List<Body>();
            box.SetCollisionNotifyCallback(info => others.Add(info.other));

            float top = float.MinValue;
            for (int i = 0; i < 90; i++) {
                world.Run();
                top = Mathf.Max(top, box.GetPosition().y);
            }
            // Rising above y 2 shows the line let the box through from below.
            Assert.True(top > 2f);
            // The box's half height of 0.5 puts its rest on the line at y 0.5.
            Assert.Equal(0.5f, box.GetPosition().y, 2);
            Assert.Contains(platform, others);
        }

        [Fact]
        public void BodyAgainstTheSlopedSideOfAFarGroundFallsOn()
        {
            // A dead player in a hole at x 341.82 stopped here, its top corner on the next
            // ground's side, which slopes in as it goes down.
            World world = Create();
            AddGround(world, new Vector2(342f, 0f), 20);
            Shape box = world.GetShape();
            box.SetupBox(new Vector2(-0.4f, 0f), new Vector2(0.4f, 1.8f));
            // This box's origin is its bottom edge, because its shape spans y 0 to 1.8.
            Body player = Add(world, box, new Vector2(341.82f, -5.02f), false, PLAYER, ENVIRONMENT);
            player.SetVelocity(new Vector2(0f, -5f));

            Run(world, 30);
            // A fall past -10 from -5.02 within 30 steps means the side did not hold the body.
            Assert.True(player.GetPosition().y < -10f);
        }

        [Fact]
        public void CategoryMaskAndShouldCollideDecideWhoLands()
        {
            World world = Create();
            // The ground's mask holds PLAYER and ENEMY only.
            AddBox(world, Vector2.zero, new Vector2(20f, 0.5f), true, ENVIRONMENT, PLAYER | ENEMY);
            Body player = AddBox(world, new Vector2(-6f, 3f), new Vector2(0.5f, 0.5f), false, PLAYER, ENVIRONMENT);
            // The pickup's mask includes the ground, but the ground's mask lacks PICKUP, so it
            // falls.
            Body pickup = AddBox(world, new Vector2(-3f, 3f), new Vector2(0.5f, 0.5f), false, PICKUP, ENVIRONMENT);
            // The ghost's mask lacks ENVIRONMENT.
            Body ghost = AddBox(world, new Vector2(0f, 3f), new Vector2(0.5f, 0.5f), false, ENEMY, PICKUP);
            Body jumper = AddBox(world, new Vector2(3f, 3f), new Vector2(0.5f, 0.5f), false, ENEMY, ENVIRONMENT);
            // The callback turns down the ground even though both masks allow the pair.
            jumper.SetShouldCollideCheck(other => other.GetCategory() != ENVIRONMENT);
            Body off = AddBox(world, new Vector2(6f, 3f), new Vector2(0.5f, 0.5f), false, PLAYER, ENVIRONMENT);
            // The disabled body still falls under gravity but lands on nothing.
            off.SetEnabled(false);

            Run(world, 60);
            Assert.Equal(1f, player.GetPosition().y, 2);
            Assert.True(pickup.GetPosition().y < -5f);
            Assert.True(ghost.GetPosition().y < -5f);
            Assert.True(jumper.GetPosition().y < -5f);
            Assert.True(off.GetPosition().y < -5f);
        }

        [Fact]
        public void SensorBodyIsToldButNotStopped()
        {
            World world = Create();
            AddBox(world, Vector2.zero, new Vector2(5f, 0.5f), true, ENVIRONMENT, 62);
            Body sensor = AddBox(world, new Vector2(0f, 3f), new Vector2(0.5f, 0.5f), false, PLAYER, ENVIRONMENT);
            // A sensor reports contacts but passes through. It gets hit callbacks while crossing
            // the ground and one end callback once it has left.
            sensor.SetSensor(true);
            int hits = 0, ends = 0;
            sensor.SetCollisionNotifyCallback(info => hits++);
            sensor.SetCollisionEndNotifyCallback(other => ends++);

            Run(world, 60);
            Assert.True(sensor.GetPosition().y < -5f);
            Assert.True(hits > 0);
            Assert.Equal(1, ends);
        }

        [Fact]
        public void QueriesFindBodiesByShapeNotJustBounds()
        {
            World world = Create();
            Shape circle = world.GetShape();
            circle.SetupCircle(Vector2.zero, 1f);
            Body ball = Add(world, circle, new Vector2(0f, 0f), true, ENEMY, 0);
            Body box = AddBox(world, new Vector2(5f, 0f), new Vector2(1f, 1f), true, ENVIRONMENT, 0);
            var found = new List<Body>();

            world.QueryRect(new Vector2(-0.2f, -0.2f), new Vector2(0.2f, 0.2f), found.Add);
            Assert.Equal(new[] { ball }, found);

            // Inside the circle's bounding box but outside the circle.
            found.Clear();
            // The rect lies inside the circle's bounds, -1 to 1. Its nearest corner (0.8, 0.8) is
            // 1.13 from the centre, which is beyond the radius of 1.
            world.QueryRect(new Vector2(0.8f, 0.8f), new Vector2(0.95f, 0.95f), found.Add);
            Assert.Empty(found);

            // Reaches the ball and the box's corner (4, 1).
            found.Clear();
            // The ball's centre is 2.55 away, within 1.6 + 1. The corner (4, 1) is sqrt(1.5² +
            // 0.5²) = 1.58 away, which is under 1.6.
            world.QueryCircle(new Vector2(2.5f, 0.5f), 1.6f, found.Add);
            Assert.Equal(2, found.Count);

            float hitTime = -1f;
            // The rect's right side at 2.5 moves 3 units, and the box's left face is at 4. The gap
            // of 1.5 is covered at t = 1.5 / 3 = 0.5.
            world.QueryMovingRect(new Vector2(1.5f, -0.5f), new Vector2(2.5f, 0.5f), new Vector2(3f, 0f), 1f, (b, t) => { if (b == box) hitTime = t; });
            Assert.Equal(0.5f, hitTime, 2);

            // After RemoveBody, a query over the ball's old place finds nothing.
            world.RemoveBody(ball);
            found.Clear();
            world.QueryCircle(Vector2.zero, 0.5f, found.Add);
            Assert.Empty(found);
        }
    }
}
