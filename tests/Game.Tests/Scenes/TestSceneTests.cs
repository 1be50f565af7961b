using System;
using System.Buffers.Binary;
using System.IO;
using DragonBones;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Scenes
{
    // The makers' test scenes and the sprite tool, built by the start's scene builders and run frame by frame.
    public class TestSceneTests : IDisposable
    {
        private readonly string oldData = Environment.GetEnvironmentVariable("GAME_DATA");
        private readonly string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public TestSceneTests()
        {
            Environment.SetEnvironmentVariable("GAME_DATA", data);
            UnityHost.Reset();
            Start.Scenes.Register();
        }

        public void Dispose()
        {
            UnityHost.Reset();
            Environment.SetEnvironmentVariable("GAME_DATA", oldData);
            if (Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
        }

        private static void Load(string scene, int frames)
        {
            SceneManager.LoadScene(scene, LoadSceneMode.Additive);
            UnityHost.Run(frames);
        }

        [Fact]
        public void PhysicsTestMovesTheBodyByTheAxesOntoTheGround()
        {
            Load("PhysicsTest", 1);
            Transform player = GameObject.Find("Player").transform;

            // The axes set the body's velocity, 30 units a second at full tilt; there is no gravity.
            UnityHost.SetAxis("Horizontal", 0.2f);
            UnityHost.Run(15);
            Assert.Equal(3f, player.position.x, 1);
            Assert.Equal(3f, player.position.y, 2);

            // Held down, it lands on the top of the ground box and stays there.
            UnityHost.SetAxis("Vertical", -1f);
            UnityHost.Run(30);
            Assert.Equal(0f, player.position.y, 2);
        }

        [Fact]
        public void TestDragonBonesPlaysRun()
        {
            Load("TestDragonBones", 1);
            UnityArmatureComponent armature = GameObject.Find("TestDragonBones").GetComponentInChildren<UnityArmatureComponent>();
            string played = null;
            armature.AddEventListener(EventObject.LOOP_COMPLETE, (type, e) => played = e.animationState.name);

            UnityHost.Run(30);
            Assert.Equal("Run", played);
        }

        [Fact]
        public void RenderTestManagerLightsBrighterAsTheSunRises()
        {
            Load("RenderTestManager", 1);
            Vector4 low = Shader.GetGlobalVector("lightColor");
            Assert.Equal(1f, low.w);

            // A quarter of the 32-second turn later the sun is at its highest.
            UnityHost.Run(240);
            Vector4 high = Shader.GetGlobalVector("lightColor");
            Assert.True(high.x > low.x && high.y > low.y && high.z > low.z);
            Assert.True(GameObject.Find("Sun").transform.position.y > 9f);

            // Through the night the light is kept at least as bright as at the arc's lowest point.
            UnityHost.Run(319);
            float dusk = NightBrightness();
            UnityHost.Run(161);
            Assert.True(dusk >= NightBrightness() * 0.999f);
        }

        private static float NightBrightness()
        {
            Vector4 color = Shader.GetGlobalVector("lightColor");
            return RenderTestManager.GetBrightnessClamp(new[] { color.x, color.y, color.z }) * Mathf.Abs(Shader.GetGlobalVector("lightDir").x);
        }

        [Fact]
        public void SpriteMakerWritesASheetWithACellPerFrame()
        {
            Load("SpriteMaker", 90);

            // Eight frames of each of two clips, in 64-pixel cells.
            byte[] png = File.ReadAllBytes(Path.Combine(data, "SpriteSheet.png"));
            Assert.Equal(8 * 64, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
            Assert.Equal(2 * 64, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
        }
    }
}
