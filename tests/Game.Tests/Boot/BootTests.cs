using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Boot
{
    public class BootTests : DataFolderTest
    {
        static void Run(string command)
        {
            Start.Commands.Run(command, TextWriter.Null);
        }

        static string Screen()
        {
            var output = new StringWriter();
            Start.Commands.PrintScreen(output);
            return output.ToString();
        }

        [Fact]
        public void BootsThroughTheAgeGateToTheMainMenu()
        {
            Tests.Economy.MainMenuTest.NewProcess();
            UnityHost.Reset();
            Start.Scenes.Register();
            SceneManager.LoadScene("boot", LoadSceneMode.Additive);
            Run("seconds 25");
            Assert.Equal(MenuScene.MenuType.MENU_AGE_GATE, UIManager.Instance.GetTopMenuType());

            Run("set MenuAgeGate.m_inputAge 30");
            Run("set MenuAgeGate.m_genderMale true");
            Run("press MenuAgeGate.OnAgeValueEndEdit");
            Run("press MenuAgeGate.OnAcceptPressed");
            Run("seconds 5");

            Assert.Equal(MenuScene.MenuType.MENU_MAIN, UIManager.Instance.GetTopMenuType());
            string screen = Screen();
            Assert.Contains("PLAY", screen);
            Assert.Contains("3,000", screen);
            UnityHost.Reset();
        }
    }
}
