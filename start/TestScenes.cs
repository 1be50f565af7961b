using System;
using System.IO;
using DragonBones;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    // The makers' own test scenes and the sprite tool, built in code. Nothing is drawn here, so each scene
    // also shows what its script computed as a text under a UIElement, which `screen` prints.
    public static class TestScenes
    {
        public static void Register()
        {
            UnityHost.RegisterScene("PhysicsTest", PhysicsTestScene);
            UnityHost.RegisterScene("TestDragonBones", DragonBonesScene);
            UnityHost.RegisterScene("RenderTestManager", RenderTestScene);
            UnityHost.RegisterScene("SpriteMaker", SpriteMakerScene);
        }

        const int SpriteFrameSize = 64;

        // SpriteMaker's output: its outputPath is the data folder.
        static string SpriteSheetPath { get { return Path.Combine(Application.persistentDataPath, "SpriteSheet.png"); } }

        // PhysicsTest makes a body of each Environment child by its name: a Box, a one-way Line, else a circle.
        static void PhysicsTestScene()
        {
            Transform environment = new GameObject("Environment").transform;
            Piece("GroundBox", environment, new Vector3(0f, -0.5f, 0f), new Vector3(40f, 1f, 1f));
            Piece("PlatformLine", environment, new Vector3(6f, 2f, 0f), new Vector3(4f, 1f, 1f));
            Piece("Rock", environment, new Vector3(-12f, 1f, 0f), Vector3.one);
            Transform player = new GameObject("Player").transform;
            player.position = new Vector3(0f, 3f, 0f);
            new GameObject("Enemy").transform.position = new Vector3(-6f, 0f, 0f);
            new GameObject("Enemy2").transform.position = new Vector3(-9f, 0f, 0f);
            Scenes.Add<PhysicsTest>("PhysicsTest", null);
            Show(() => "Player " + player.position);
        }

        static void Piece(string name, Transform parent, Vector3 position, Vector3 scale)
        {
            Transform t = new GameObject(name).transform;
            t.SetParent(parent);
            t.position = position;
            t.localScale = scale;
        }

        // The armature is made in TestDragonBones.Start; its loops show what it plays.
        static void DragonBonesScene()
        {
            TestDragonBones test = Scenes.Add<TestDragonBones>("TestDragonBones", null);
            UnityArmatureComponent armature = null;
            string played = "nothing";
            int loops = 0;
            Show(() =>
            {
                if (armature == null && (armature = test.GetComponentInChildren<UnityArmatureComponent>()) != null)
                {
                    armature.AddEventListener(EventObject.LOOP_COMPLETE, (type, e) => { played = e.animationState.name; loops++; });
                }
                return (armature != null ? armature.name : "No armature") + " plays " + played + ", loops " + loops;
            });
        }

        static void RenderTestScene()
        {
            GameObject sky = Scenes.Add<MeshRenderer>("Sky", null).gameObject;
            GameObject character = new GameObject("Character");
            GameObject sun = new GameObject("Sun");
            Scenes.Add<RenderTestManager>("RenderTestManager", null, r =>
            {
                r.sky = sky;
                r.character = character;
                r.sun = sun;
                // Its bottom row is the sun's colour around the arc; blank, as art is.
                r.sunColorTex = new Texture2D(256, 1);
            });
            Show(() => "Sun " + sun.transform.position + " lightColor " + Shader.GetGlobalVector("lightColor") + " lightDir " + Shader.GetGlobalVector("lightDir"));
        }

        // Two clips of eight frames, one row each, into a sheet of 64-pixel cells.
        static void SpriteMakerScene()
        {
            AnimationClip[] clips = { new AnimationClip { name = "Run" }, new AnimationClip { name = "Jump" } };
            GameObject character = new GameObject("Character");
            SpriteCaptureRenderer capture = null;
            Scenes.Add<Camera>("SpriteCamera", null, c =>
            {
                c.targetTexture = new RenderTexture(SpriteFrameSize, SpriteFrameSize, 24);
                capture = c.gameObject.AddComponent<SpriteCaptureRenderer>();
                capture.textureWidth = 8 * SpriteFrameSize;
                capture.textureHeight = clips.Length * SpriteFrameSize;
            });
            // The sheet shown is the one this run writes.
            File.Delete(SpriteSheetPath);
            Scenes.Add<SpriteMaker>("SpriteMaker", null, m =>
            {
                m.spriteRenderer = capture;
                m.clips = clips;
                m.displayObject = character;
                m.numFrames = 8;
                m.textureName = "SpriteSheet";
                m.outputPath = Application.persistentDataPath;
            });
            Texture2D sheet = new Texture2D(1, 1);
            Show(() => File.Exists(SpriteSheetPath) && sheet.LoadImage(File.ReadAllBytes(SpriteSheetPath))
                ? "Sprite sheet " + sheet.width + "x" + sheet.height + " " + SpriteSheetPath : "Sampling");
        }

        static void Show(Func<string> read)
        {
            Scenes.Add<UIElement>("Readout", null, ui =>
            {
                ui.gameObject.AddComponent<Text>();
                ui.gameObject.AddComponent<Readout>().read = read;
            });
        }
    }

    // Rewrites its Text every frame from what the scene's script computed.
    public class Readout : MonoBehaviour
    {
        public Func<string> read;

        void LateUpdate()
        {
            GetComponent<Text>().text = read();
        }
    }
}
