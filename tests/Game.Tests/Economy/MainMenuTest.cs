using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Economy
{
    // Each test starts the game as a new process would, in its own data folder, and goes to the main menu as a
    // new player; what the engine reports goes to Errors.
    public abstract class MainMenuTest : DataFolderTest, IDisposable
    {
        private readonly TextWriter m_oldError = Console.Error;
        protected readonly StringWriter Errors = new StringWriter();

        protected MainMenuTest()
        {
            NewProcess();
            UnityHost.Reset();
            Console.SetError(Errors);
            Start.Scenes.Register();
            SceneManager.LoadScene("boot", LoadSceneMode.Additive);
            Do("seconds 20", "set MenuAgeGate.m_inputAge 30", "set MenuAgeGate.m_genderMale true", "press MenuAgeGate.OnAgeValueEndEdit", "press MenuAgeGate.OnAcceptPressed", "seconds 8");
            Assert.Equal(MenuScene.MenuType.MENU_MAIN, UIManager.Instance.GetTopMenuType());
        }

        // Ends the game as its process would end, so the next test's new process destroys nothing of it.
        void IDisposable.Dispose()
        {
            Console.SetError(m_oldError);
            UnityHost.Reset();
            Dispose();
        }

        // The game's statics as a process starts them: its singletons, the Singleton<T> instances (the wrapper's
        // too) and the flags kept across menus; the SDK bindings keep theirs, as the native side does.
        internal static void NewProcess()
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

        protected static void Do(params string[] commands)
        {
            foreach (string c in commands)
            {
                Start.Commands.Run(c, TextWriter.Null);
            }
        }

        protected static string Screen()
        {
            var screen = new StringWriter();
            Start.Commands.PrintScreen(screen);
            return screen.ToString();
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
