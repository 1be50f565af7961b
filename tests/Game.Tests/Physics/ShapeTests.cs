/*
 * Checks single-body overlap queries, resting heights and contact normals, and Matrix3x3 bounds.
 * Each test builds its own world through PhysicsWorld and compares exact coordinates, mostly to
 * two or more decimals. The expected numbers follow from the shapes' sizes, traced in the comments
 * below.
 */
using System.Collections.Generic;
using RALNELIO;
using UnityEngine;
using Xunit;
using static Tests.Physics.PhysicsWorld;

namespace Tests.Physics
{
    public class ShapeTests
    {
        [Fact]
        public void BoxAgainstRectUsesEveryAxisOfTheRotatedBox()
        {
            World world = Create();
            Body box = AddBox(world, Vector2.zero, new Vector2(1f, 1f), true, ENVIRONMENT, 0);
            // The box spans -1 to 1 on both axes, and the rect covers part of it.
            Assert.True(box.CollideRect(new Vector2(0.5f, 0.5f), new Vector2(3f, 3f)));
            // This rect starts exactly on the right edge x = 1, so touching counts as a hit; moved
            // to 1.1, it misses.
            Assert.True(box.CollideRect(new Vector2(1f, -3f), new Vector2(2f, 3f)));
            Assert.False(box.CollideRect(new Vector2(1.1f, -3f), new Vector2(2f, 3f)));

            // Turned 45 degrees the corner reaches x = 1.41 but the rect near (1.2, 1.2) is clear
            // of the slanted edge though inside the bounds.
            box.Init(Vector2.zero, 45f * Mathf.Deg2Rad, Vector2.one);
            // RefreshBody follows each re-Init in these tests, before the turned body is queried.
            world.RefreshBody(box);
            // The turned square's corner sits at (1.41, 0), inside this thin rect from x 1.3 to 2.
            Assert.True(box.CollideRect(new Vector2(1.3f, -0.1f), new Vector2(2f, 0.1f)));
            // The rect's nearest corner (1, 1) has x + y = 2, beyond the slanted edge x + y =
            // 1.41.
            Assert.False(box.CollideRect(new Vector2(1f, 1f), new Vector2(1.4f, 1.4f)));
            Assert.True(box.GetAABB().max.x > 1.4f);
        }

        [Fact]
        public void CircleOverlapsCircleAndBoxCornerByDistance()
        {
            World world = Create();
            Shape circle = world.GetShape();
            circle.SetupCircle(Vector2.zero, 1f);
            Body ball = Add(world, circle, new Vector2(3f, 0f), true, ENEMY, 0);
            Body box = AddBox(world, Vector2.zero, new Vector2(1f, 1f), true, ENVIRONMENT, 0);

            // The centres are 1.5 apart, which is under the radii sum 1 + 0.6 = 1.6.
            Assert.True(ball.CollideCircle(new Vector2(4.5f, 0f), 0.6f));
            // Here the distance is sqrt(1.5² + 1²) = 1.80, which is over 1.6.
            Assert.False(ball.CollideCircle(new Vector2(4.5f, 1f), 0.6f));
            // The box corner (1, 1) is 0.707 from (1.5, 1.5), so a radius of 0.75 reaches it and
            // 0.65 does not.
            Assert.True(box.CollideCircle(new Vector2(1.5f, 1.5f), 0.75f));
            Assert.False(box.CollideCircle(new Vector2(1.5f, 1.5f), 0.65f));

            // Far from every vertex: a circle on the middle of a long edge, a capsule inside a rect.
            Body ground = AddBox(world, new Vector2(0f, -5f), new Vector2(10f, 0.5f), true, ENVIRONMENT, 0);
            // The ground's top is at y -4.5. A circle at -4.2 reaches down to -4.7, while one at
            // -3.9 stops at -4.4.
            Assert.True(ground.CollideCircle(new Vector2(0f, -4.2f), 0.5f));
            Assert.False(ground.CollideCircle(new Vector2(0f, -3.9f), 0.5f));
            Shape capsule = world.GetShape();
            capsule.SetupCapsule(new Vector2(0f, 0.25f), new Vector2(0f, 1f), 0.25f);
            Body player = Add(world, capsule, new Vector2(20f, 0f), true, PLAYER, 0);
            // The capsule covers x 19.75 to 20.25 and y 0 to 1.25. The second rect starts at 20.3,
            // past its right side.
            Assert.True(player.CollideRect(new Vector2(18f, -2f), new Vector2(22f, 2f)));
            Assert.False(player.CollideRect(new Vector2(20.3f, -2f), new Vector2(22f, 2f)));
        }

        [Fact]
        public void RoundShapesRestAtTheirRadiusOnTheGround()
        {
            World world = Create();
            AddBox(world, Vector2.zero, new Vector2(10f, 0.5f), true, ENVIRONMENT, 62);
            Shape circle = world.GetShape();
            circle.SetupCircle(Vector2.zero, 0.5f);
            Body ball = Add(world, circle, new Vector2(-4f, 4f), false, ENEMY, ENVIRONMENT);
            // The player's capsule from PhysicsTest: its bottom is at the body origin.
            Shape capsule = world.GetShape();
            capsule.SetupCapsule(new Vector2(0f, 0.25f), new Vector2(0f, 1f), 0.25f);
            Body player = Add(world, capsule, new Vector2(0f, 4f), false, PLAYER, ENVIRONMENT);
            Shape poly = world.GetShape();
            poly.SetupPoly(new[] { new Vector2(0.1f, 0f), new Vector2(0.25f, 0.6f), new Vector2(-0.25f, 0.6f), new Vector2(-0.1f, 0f) });
            Body enemy = Add(world, poly, new Vector2(4f, 4f), false, ENEMY, ENVIRONMENT);

            Run(world, 60);
            // The ground's top is y 0.5. The ball rests with its centre one radius above, at 1.
            Assert.Equal(1f, ball.GetPosition().y, 2);
            // The capsule's lowest point is 0.25 - 0.25 = 0 in body space, so the body origin
            // rests on the top at 0.5.
            Assert.Equal(0.5f, player.GetPosition().y, 2);
            // The polygon's lowest vertices are at local y 0, so it too rests with its origin at
            // 0.5.
            Assert.Equal(0.5f, enemy.GetPosition().y, 2);
        }

        [Fact]
        public void BoxStopsAtWallAndNormalFollowsSlope()
        {
            World world = Create();
            AddBox(world, Vector2.zero, new Vector2(10f, 0.5f), true, ENVIRONMENT, 62);
            // The wall's left face is at x 3 - 0.5 = 2.5, and it rises from y 0.5 to 5.5.
            AddBox(world, new Vector2(3f, 3f), new Vector2(0.5f, 2.5f), true, ENVIRONMENT, 62);
            Body box = AddBox(world, new Vector2(0f, 1f), new Vector2(0.5f, 0.5f), false, PLAYER, ENVIRONMENT);
            box.SetFriction(0f);
            var normals = new List<Vector2>();
            box.SetCollisionNotifyCallback(info => normals.Add(info.normal));
            for (int i = 0; i < 60; i++) {
                // The x velocity is reset before every step, so only the wall can hold the box
                // back.
                box.SetVelocityX(6f);
                world.Run();
            }
            // The box's half width of 0.5 against the face at 2.5 gives a stop at x 2.
            Assert.Equal(2f, box.GetPosition().x, 2);
            Assert.Contains(normals, n => Mathf.Abs(n.x + 1f) < 0.01f);

            // A 30 degree slope: the ground normal leans 30 degrees off straight up.
            World slopeWorld = Create();
            Body slope = AddBox(slopeWorld, Vector2.zero, new Vector2(10f, 0.5f), true, ENVIRONMENT, 62);
            slope.Init(Vector2.zero, 30f * Mathf.Deg2Rad, Vector2.one);
            slopeWorld.RefreshBody(slope);
            Body sled = AddBox(slopeWorld, new Vector2(0f, 3f), new Vector2(0.5f, 0.5f), false, PLAYER, ENVIRONMENT);
            CollisionInfo? hit = null;
            sled.SetCollisionNotifyCallback(info => hit = info);
            Run(slopeWorld, 30);
            Assert.NotNull(hit);
            // Turning the up normal (0, 1) by 30 degrees gives (-sin 30, cos 30) = (-0.5, 0.866).
            Assert.Equal(-0.5f, hit.Value.normal.x, 2);
            Assert.Equal(0.866f, hit.Value.normal.y, 2);
        }

        [Fact]
        public void TransformBoundCoversTheTurnedAndScaledBox()
        {
            // The transform scales by (2, 1), turns 90 degrees and then moves by (10, 5). The
            // point (1, 3) scales to (2, 3), turns to (-3, 2) and moves to (7, 7).
            Matrix3x3 m = Matrix3x3.TRS(new Vector2(10f, 5f), 90f * Mathf.Deg2Rad, new Vector2(2f, 1f));
            Vector2 min = new Vector2(0f, 0f), max = new Vector2(1f, 3f);
            // The corners (0,0), (1,0), (0,3) and (1,3) map to (10,5), (10,7), (7,5) and (7,7).
            // Their bounds are min (7, 5) and max (10, 7).
            m.TransformBound(ref min, ref max);
            Assert.Equal(7f, min.x, 4);
            Assert.Equal(10f, max.x, 4);
            Assert.Equal(5f, min.y, 4);
            Assert.Equal(7f, max.y, 4);

            Vector2 p = m.MultiplyPoint(new Vector2(1f, 3f));
            Assert.Equal(7f, p.x, 4);
            Assert.Equal(7f, p.y, 4);
        }
    }
}
