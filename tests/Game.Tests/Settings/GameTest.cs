using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests.Settings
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
        protected void Launch()
        {
            Reset();
            Start.Scenes.Register();
            SceneManager.LoadScene("boot", LoadSceneMode.Additive);
            Run("seconds 20");
        }

        private static void Reset()
        {
            UnityHost.Reset();
            // The game's statics live as long as the process; a new start has its singletons and states fresh.
            foreach (Type type in typeof(Game).Assembly.GetTypes())
            {
                for (Type b = type.BaseType; b != null; b = b.BaseType)
                {
                    if (b.IsGenericType && !b.ContainsGenericParameters && b.GetGenericTypeDefinition() == typeof(Singleton<>))
                    {
                        b.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                    }
                }
            }
            typeof(NewVersionScreen).GetField("status", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, NewVersionScreen.NVSStatus.START);
            Type coppa = typeof(GartaNix.LoopWrapper).Assembly.GetType("GartaNix.Coppa");
            coppa.GetField("coppaStatus", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Enum.ToObject(coppa.GetNestedType("COPPA_FLOW"), 0));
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
        protected void LaunchToMainMenu()
        {
            Launch();
            EnterAge("30");
        }
    }
}
