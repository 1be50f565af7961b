/*
 * Builds a gravity world and adds bodies to it, so each physics test sets up a scene in one call
 * per body. Create sets gravity. AddBox and AddGround take a Shape from the world and pass it to
 * Add, which sets the body up, attaches the shape, places it, sets its bits and registers it. Run
 * steps the world a given number of times.
 */
using System.Reflection;
using RALNELIO;
using UnityEngine;

namespace Tests.Physics
{
    // Builds bodies the way LevelObject and Player do, with Game's settings and category bits.
    static class PhysicsWorld
    {
        /// <summary>
        /// Each category is one bit, so masks can OR them together. The ground mask 62 is
        /// 2+4+8+16+32: every bit but ENVIRONMENT's own.
        /// </summary>
        public const int ENVIRONMENT = 1, PLAYER = 2, ENEMY = 4, PICKUP = 8;

        public static World Create()
        {
            World world = new World();
            world.SetGravity(40f);
            return world;
        }

        public static Body Add(World world, Shape shape, Vector2 position, bool isStatic, int category, int mask)
        {
            Body body = world.GetBody();
            body.Setup();
            body.SetStatic(isStatic);
            // Only dynamic bodies get a mass of 1; static bodies are given none.
            if (!isStatic) {
                body.SetMass(1f);
            }
            body.AddShape(shape);
            body.Init(position);
            // Category and mask are set after Init and before the body joins the world.
            body.SetCategory(category);
            body.SetMask(mask);
            world.AddBody(body);
            return body;
        }

        public static Body AddBox(World world, Vector2 position, Vector2 halfSize, bool isStatic, int category, int mask)
        {
            Shape shape = world.GetShape();
            shape.SetupBox(-halfSize, halfSize);
            return Add(world, shape, position, isStatic, category, mask);
        }

        // A solid ground strip of the given length, from GroundSpawner's own points.
        public static Body AddGround(World world, Vector2 position, int length)
        {
            BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
            Shape shape = world.GetShape();
            // Reads GroundSpawner's private static point arrays by reflection. If a field is
            // renamed, GetField returns null and this line throws.
            shape.SetupPoly((Vector2[])typeof(GroundSpawner).GetField("SolidCollisionPoints", flags).GetValue(null), 0.25f);
            shape.UpdatePointWithOffsets((Vector2[])typeof(GroundSpawner).GetField("SolidCollisionPointRightOffsets", flags).GetValue(null), length - 1);
            Body body = Add(world, shape, position, true, ENVIRONMENT, 62);
            body.SetUseCCD(true);
            return body;
        }

        /// <summary>
        /// Steps the world the given number of times, with nothing done between steps.
        /// </summary>
        public static void Run(World world, int steps)
        {
            for (int i = 0; i < steps; i++) {
                world.Run();
            }
        }
    }
}
