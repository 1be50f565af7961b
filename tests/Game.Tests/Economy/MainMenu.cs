using System;
using System.IO;
using System.Linq;
using Start;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Economy
{
    // The game booted once to the main menu as a new player (a second boot in one process would find the
    // game's static managers loaded already); what the engine reports goes to Errors.
    static class MainMenu
    {
        public static readonly StringWriter Errors = new StringWriter();
        static bool s_Booted;

        public static void Ensure()
        {
            if (!s_Booted)
            {
                s_Booted = true;
                UnityHost.Reset();
                Environment.SetEnvironmentVariable("GAME_DATA", Directory.CreateTempSubdirectory().FullName);
                Console.SetError(Errors);
                Scenes.Register();
                SceneManager.LoadScene("boot", LoadSceneMode.Additive);
                Do("seconds 20");
                if (Find<MenuAgeGate>() != null)
                {
                    Do("set MenuAgeGate.m_inputAge 30", "set MenuAgeGate.m_genderMale true", "press MenuAgeGate.OnAgeValueEndEdit", "press MenuAgeGate.OnAcceptPressed");
                }
                Do("seconds 8");
            }
            // Back to the main menu, as a player closing what an earlier test left open.
            while (UIManager.Instance.GetTopMenuType() != MenuScene.MenuType.MENU_MAIN)
            {
                UIManager.Instance.PopMenu();
                Do("seconds 1");
            }
            Assert.DoesNotContain("Exception", Errors.ToString());
        }

        public static void Do(params string[] commands)
        {
            foreach (string c in commands)
            {
                Commands.Run(c, TextWriter.Null);
            }
        }

        public static string Screen()
        {
            var screen = new StringWriter();
            Commands.PrintScreen(screen);
            return screen.ToString();
        }

        public static T Find<T>() where T : Component
        {
            return UnityHost.RootObjects.Select(root => root.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }
    }
}
