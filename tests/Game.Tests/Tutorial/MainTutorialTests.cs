/*
 * Plays the first run of a fresh install and checks that the tutorial holds the player at each
 * prompt until the matching gesture, and that a relaunch then starts without it. HeldAt waits for
 * a prompt and proves the hold by sending a gesture that must have no effect. Player reads the
 * position that the assertions compare. The completed step is kept in PlayerPrefs, and the test
 * expects this to turn the tutorial off on the next start.
 */
using UnityEngine;
using Xunit;

namespace Tests.Tutorial
{
    public class MainTutorialTests : GameTest
    {
        const string JumpPrompt = "Tap to jump.";

        static Vector2 Player { get { return Game.Instance.GetPlayerPosition(); } }

        // Runs until the prompt shows, then checks the game holds there: the given locked gesture neither moves the
        // player nor ends the step.
        static void HeldAt(string prompt, string lockedGesture)
        {
            RunUntil(() => Screen().Contains(prompt), 10f);
            Vector2 at = Player;
            Run(lockedGesture, "seconds 2");
            Assert.Equal(at, Player);
            Assert.Contains(prompt, Screen());
        }

        [Fact]
        public void TheFirstRunHoldsAtEachPromptUntilItsGestureThenTheNextStartHasNoTutorial()
        {
            LaunchToMainMenu();
            Run("seconds 5");
            // The prompt does not appear on the main menu, only once a run has started.
            Assert.DoesNotContain(JumpPrompt, Screen());

            Run("press MenuMain.OnPlayPressed");
            HeldAt(JumpPrompt, "swipe down");
            Run("tap", "seconds 0.3");
            // 0.3 seconds after the tap the player is expected above height 1, and the prompt is
            // gone.
            Assert.True(Player.y > 1f);
            Assert.DoesNotContain(JumpPrompt, Screen());

            HeldAt("Swipe down to drop.", "tap");
            Run("swipe down");
            // After the drop the height is back at 0, checked to one decimal.
            Assert.Equal(0f, Player.y, 1);
            // Between the prompts every key stays locked.
            Run("tap", "seconds 0.5");
            Assert.Equal(0f, Player.y, 1);

            HeldAt("Swipe right to dash through enemies.", "tap");
            Run("swipe right", "seconds 3");
            Assert.Equal(Game.SequenceType.NONE, Game.Instance.GetCurrentSequenceType());
            Assert.True(Game.Instance.GetNormalRunDistance() > 10f);
            // The dash ends the scripted sequence, the run has passed 10 units, and the completed
            // basic step is stored under IsCompletedStepTutorial.
            Assert.Equal((int)Game.TutorialStep.BASIC_TUTORIAL, PlayerPrefs.GetInt("IsCompletedStepTutorial", 0));

            Run("pause");
            Launch();
            // A daily reward screen may open on relaunch; it is dismissed so the main menu can be
            // used.
            if (UIManager.Instance.GetTopMenuType() == MenuScene.MenuType.MENU_DAILY_REWARD)
            {
                Run("press MenuDailyReward.OnBackPressed", "seconds 1");
            }
            Run("press MenuMain.OnPlayPressed", "seconds 3");
            // Without the tutorial, the run opens on the booster sequence.
            Assert.Equal(Game.SequenceType.BOOSTER, Game.Instance.GetCurrentSequenceType());
            Assert.DoesNotContain(JumpPrompt, Screen());
            Assert.DoesNotContain("Exception", Errors.ToString());
        }
    }
}
