/*
 * Builds each scene in code and registers its builder under the scene name that Program and the
 * tests load. Add creates every component's object inactive, sets its fields, then activates it,
 * so Awake and OnEnable already see the inspector values. Boot builds the canvas with UIManager
 * first, then SoundMgr, and BootLoader last, so BootLoader wakes after the others already exist.
 * GameScene adds the cameras and spawners before Game in the same way.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Start
{
    // The scenes, built in code as the missing scene files would hold them, with their inspector values.
    public static class Scenes
    {
        public static void Register()
        {
            // "boot" is the scene Program loads when it is given no argument.
            UnityHost.RegisterScene("boot", Boot);
            UnityHost.RegisterScene("game", GameScene);
            TestScenes.Register();
        }

        // A GameObject holding T, created inactive so the fields are set before it wakes, as Unity loads a scene.
        internal static T Add<T>(string name, Transform parent, Action<T> setup = null) where T : Component
        {
            GameObject go = new GameObject(name);
            // A component added to an inactive object does not wake until that object is
            // activated, which happens only after setup has run.
            go.SetActive(false);
            if (parent != null)
            {
                // With a null parent the object stays a root object, which is where Commands.Find
                // and PrintScreen start their search.
                go.transform.SetParent(parent);
            }
            T component = go.AddComponent<T>();
            if (setup != null)
            {
                setup(component);
            }
            // Under an inactive parent, such as Templates, the object stays inactive in the
            // hierarchy, so the SFX template never wakes.
            go.SetActive(true);
            return component;
        }

        static Transform Node(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            // The RectTransform replaces the plain Transform, so the node can serve as a UI layout
            // parent. Nodes carry no component that needs setting up before it wakes.
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent);
            return go.transform;
        }

        static void Boot()
        {
            UI();
            GameObject templates = new GameObject("Templates");
            // Kept inactive, so what is placed under it stays dormant and serves only as a
            // template.
            templates.SetActive(false);
            Add<SoundMgr>("SoundMgr", null, s =>
            {
                s.sfxPrefab = Add<AudioSource>("SFX", templates.transform).gameObject;
                // The listener sits on SoundMgr's own object, not on a child.
                s.listener = s.gameObject.AddComponent<AudioListener>();
                s.musicAudioSrc = Add<AudioSource>("Music", s.transform);
                s.musicAMBAudioSrc = Add<AudioSource>("Ambience", s.transform);
                s.facialSFX = Add<AudioSource>("Facial", s.transform);
                s.currentMixer = new UnityEngine.Audio.AudioMixer();
            });
            Add<BootLoader>("BootLoader", null, b => b.type = BootLoaderType.TITLE);
        }

        // The canvas with UIManager's layers and the menu and popup prefabs of every type the code pushes.
        static void UI()
        {
            Transform canvas = Node("Canvas", null);
            Add<UIManager>("UIManager", canvas, ui =>
            {
                // The layers are created in this order: Back, Front, Overlay.
                ui.elementLayers = new[] { Node("Back", canvas), Node("Front", canvas), Node("Overlay", canvas) };
                ui.displayNode = Node("Display", canvas);
                ui.inputBlocker = Node("InputBlocker", canvas);
                ui.loadingScreen = Add<LoadingScreen>("LoadingScreen", canvas);
                // The loading screen has already woken inside Add, and is hidden only after that.
                ui.loadingScreen.SetActive(false);
                ui.hudPath = "UI/HUDMgr";
                ui.IsSkipMainMenu = false;
                // One entry for each UI_BOOSTER_TYPE value, in enum order, each with a blank
                // sprite, which makes seven entries.
                ui.BoosterImageList = Enum.GetValues(typeof(UI_BOOSTER_TYPE)).Cast<UI_BOOSTER_TYPE>()
                    .Select(t => new UIManager.BoosterImage { Type = t, Image = new Sprite() }).ToList();
                // An empty array, so no mission icons are available.
                ui.MissionIconList = new Sprite[0];
                ui.menuInfos = new[]
                {
                    Menu(MenuScene.MenuType.MENU_MAIN, "MenuMain"), Menu(MenuScene.MenuType.MENU_PAUSE, "MenuPause"),
                    Menu(MenuScene.MenuType.MENU_OPTIONS, "MenuSoundOption"), Menu(MenuScene.MenuType.MENU_RESULT, "MenuResult"),
                    Menu(MenuScene.MenuType.MENU_REVIVE, "MenuRevive"), Menu(MenuScene.MenuType.MENU_LEADERBOARD, "MenuLeaderboard"),
                    Menu(MenuScene.MenuType.MENU_ARCHIVEMENT, "MenuArchivement"), Menu(MenuScene.MenuType.MENU_CHARACTER, "MenuCharacter"),
                    Menu(MenuScene.MenuType.MENU_DAILY_REWARD, "MenuDailyReward"), Menu(MenuScene.MenuType.MENU_AGE_GATE, "MenuAgeGate"),
                    Menu(MenuScene.MenuType.MENU_CHEAT, "MenuCheat"),
                    Menu(MenuScene.MenuType.MENU_RESUME, "MenuResume"),
                };
                // Both dialog types load the same DialogPopup prefab.
                ui.popupInfos = new[]
                {
                    Popup(PopupScene.PopupType.POPUP_QUESTION, "DialogPopup"), Popup(PopupScene.PopupType.POPUP_OK, "DialogPopup"),
                    Popup(PopupScene.PopupType.POPUP_REWARD, "RewardPopup"),
                };
            });
        }

        static UIManager.MenuInfo Menu(MenuScene.MenuType type, string name)
        {
            // Names become Resources paths: "MenuMain" becomes "UI/MenuMain".
            return new UIManager.MenuInfo { type = type, name = "UI/" + name };
        }

        static UIManager.PopupInfo Popup(PopupScene.PopupType type, string name)
        {
            return new UIManager.PopupInfo { type = type, name = "UI/" + name };
        }

        // The game's objects; its menus stay on the boot scene's UIManager, which BootLoader uses from the start.
        static void GameScene()
        {
            Add<Camera>("UICamera", null);
            Add<GameCamera>("GameCamera", null, c =>
            {
                // The main camera, LeftBound and RightBound are created inside the setup, so they
                // already exist as children when GameCamera wakes.
                Add<Camera>("MainCamera", c.transform).gameObject.AddComponent<CameraBlit>();
                new GameObject("LeftBound").transform.SetParent(c.transform);
                new GameObject("RightBound").transform.SetParent(c.transform);
            });
            // An empty root object named Environment.
            new GameObject("Environment");
            Add<SectionSpawner>("SectionSpawner", null);
            Add<ObjectSpawner>("ObjectSpawner", null);
            Add<UITouchManager>("UITouchManager", null);
            // Game is added last, after the camera, the spawners and the touch manager are already
            // awake.
            Add<Game>("Game", null, g =>
            {
                // Four entries, jungle and desert in turn.
                g.environmentNameList = new[] { "JungleBBB", "DesertBBB", "JungleBBB", "DesertBBB" };
                g.sectionGeneratorNameList = new[] { "Main" };
                g.playerStartPosition = new Vector2(0f, 2f);
            });
        }
    }
}
