using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    // The game started as the start does, in the test's own data folder; standard error is kept in Errors.
    public abstract class GameTest : DataFolderTest, IDisposable
    {
        private readonly TextWriter m_oldError = Console.Error;
        protected readonly StringWriter Errors = new StringWriter();

        protected GameTest()
        {
            Console.SetError(Errors);
        }

        // Ends the game as its process would end, so the tests after it find no menu or callback of it.
        void IDisposable.Dispose()
        {
            Console.SetError(m_oldError);
            Reset();
            Dispose();
        }

        protected string DataFile(string name)
        {
            return Path.Combine(Application.persistentDataPath, name);
        }

        // A new process: its statics fresh, the boot scene loaded and run past the logo and splash.
        protected static void Launch()
        {
            Reset();
            Start.Scenes.Register();
            SceneManager.LoadScene("boot", LoadSceneMode.Additive);
            Run("seconds 20");
        }

        protected static void Reset()
        {
            UnityHost.Reset();
            NewProcess();
        }

        // The game's statics as a process starts them: its singletons, the Singleton<T> instances (the wrapper's
        // too) and the flags kept across menus; the SDK bindings keep theirs, as the native side does.
        protected static void NewProcess()
        {
            Type[] types = typeof(Game).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters).ToArray();
            foreach (Type t in types.Where(t => t.Namespace == null))
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType == t && !f.IsLiteral && !f.IsInitOnly)
                    {
                        f.SetValue(null, null);
                    }
                }
            }
            foreach (Type t in types.Where(t => (t.Namespace == null || t == typeof(GartaNix.LoopWrapper)) && t.IsClass && t.GetConstructor(Type.EmptyTypes) != null))
            {
                Set(typeof(Singleton<>).MakeGenericType(t), "instance", null);
            }
            Set(typeof(GartaNix.LoopWrapper).Assembly.GetType("GartaNix.Coppa"), "coppaStatus", 0);
            Set(typeof(NewVersionScreen), "status", NewVersionScreen.NVSStatus.START);
            Set(typeof(NewVersionScreen), "directURLRequested", false);
            Set(typeof(MenuMain), "shouldcheckOpenRewardAtLaunch", true);
            Set(typeof(MenuMain), "isTriggerLaunchAd", false);
            Set(typeof(MenuDailyReward), "DailyRewardItemTemplate", null);
            Set(typeof(BadassDatabase), "IsQuiting", false);
            Game.EnableRecord = false;
        }

        static void Set(Type type, string field, object value)
        {
            FieldInfo f = type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            f.SetValue(null, f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, value) : value);
        }

        protected static string Run(params string[] commands)
        {
            StringWriter output = new StringWriter();
            foreach (string command in commands)
            {
                Start.Commands.Run(command, output);
            }
            return output.ToString();
        }

        protected static string Screen()
        {
            return Run("screen");
        }

        protected static void EnterAge(string age)
        {
            Run("set MenuAgeGate.m_inputAge " + age, "set MenuAgeGate.m_genderMale true", "press MenuAgeGate.OnAcceptPressed", "seconds 8");
        }

        // A new player's first start up to the main menu.
        protected static void LaunchToMainMenu()
        {
            Launch();
            EnterAge("30");
        }

        protected static MenuScene.MenuType TopMenu { get { return UIManager.Instance.GetTopMenuType(); } }

        protected static void RunUntil(Func<bool> done, float seconds = 60f)
        {
            for (int frames = Mathf.RoundToInt(seconds / UnityHost.FrameTime); frames > 0 && !done(); frames--)
            {
                UnityHost.Step();
            }
            Assert.True(done());
        }

        // Waits until the menu is on top and open, as a player waits to press its buttons.
        protected static void WaitForMenu(MenuScene.MenuType type)
        {
            RunUntil(() => TopMenu == type);
            Run("seconds 1");
        }

        protected static T Find<T>() where T : Component
        {
            return UnityHost.RootObjects.Select(root => root.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        protected void NoExceptions()
        {
            Assert.DoesNotContain("Exception", Errors.ToString());
        }
    }
}
