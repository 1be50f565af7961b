using System;
using System.IO;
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
            Tests.Economy.MainMenuTest.NewProcess();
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
