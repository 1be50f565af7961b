using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Not "Tests.Run": that namespace would hide the physics tests' Run helper.
namespace Tests.Runs
{
    public class RunTests : GameTest
    {
        static float PlayerX { get { return Game.Instance.GetPlayerPosition().x; } }

        // The x of the nearest active object of one of those names ahead of the player, or infinity.
        static float Ahead(params string[] names)
        {
            return UnityHost.RootObjects.SelectMany(root => root.GetComponentsInChildren<Transform>())
                .Where(t => names.Contains(t.name) && t.position.x > PlayerX)
                .Select(t => t.position.x).DefaultIfEmpty(float.PositiveInfinity).Min();
        }

        // Waits for the next rock, taps before it and returns its x.
        static float JumpNextRock()
        {
            RunUntil(() => Ahead("Rock") - PlayerX < 6.5f);
            float rock = Ahead("Rock");
            Run("tap");
            return rock;
        }

        // A new player on the main menu of a new process, with the first tutorial behind them.
        internal static void StartOnTheMainMenu()
        {
            Reset();
            PlayerPrefs.SetInt("IsCompletedStepTutorial", (int)Game.TutorialStep.BASIC_TUTORIAL);
            LaunchToMainMenu();
            WaitForMenu(MenuScene.MenuType.MENU_MAIN);
        }

        [Fact]
        public void PlaysARunFromThePlayButtonToTheResultAndAgain()
        {
            StartOnTheMainMenu();
            int startMedals = GameSave.Instance.MedalAmount;
            Run("press MenuMain.OnPlayPressed");
            RunUntil(() => Game.Instance.GetNormalRunDistance() > 100f);
            Assert.True(GameSave.Instance.MedalAmount > startMedals);
            Assert.Contains(((int)Game.Instance.GetNormalRunDistance()).ToString(), Screen());

            // A tap jumps the rock ahead; a swipe down once over it lands at once.
            float rock = JumpNextRock();
            RunUntil(() => PlayerX > rock + 1.5f, 1f);
            Assert.True(Game.Instance.GetPlayerPosition().y > 2f);
            Run("swipe down");
            Assert.Equal(0f, Game.Instance.GetPlayerPosition().y, 1);
            rock = JumpNextRock();
            RunUntil(() => PlayerX > rock + 1f, 1f);

            // Death offers a revive, by an ad first.
            WaitForMenu(MenuScene.MenuType.MENU_REVIVE);
            Run("press MenuRevive.OnWatchVideoButtonPress");
            RunUntil(() => Game.Instance.GetReviveNumber() == 1);
            RunUntil(() => Game.Instance.GetPlayerPosition().y < 0.1f);

            // A dash with a full bar kills the enemy ahead and pays its reward.
            RunUntil(() => Ahead("Adudu", "AduduMoving", "Pirate", "MegaProbe") - PlayerX < 12f);
            int medals = GameSave.Instance.MedalAmount;
            int kills = Singleton<RunRecord>.Instance.Get(RecordElement.ENEMY_KILL_BY_DASH);
            Run("swipe right");
            Run("seconds 1");
            Assert.True(Singleton<RunRecord>.Instance.Get(RecordElement.ENEMY_KILL_BY_DASH) > kills);
            Assert.True(GameSave.Instance.MedalAmount > medals);

            // The next revive is for medals at the game's cost, refused when the player has too few.
            WaitForMenu(MenuScene.MenuType.MENU_REVIVE);
            int cost = ((MenuRevive)UIManager.Instance.GetTopMenu()).medalsNeedToRevive;
            Assert.Equal(1000, cost);
            GameSave.Instance.MedalAmount = cost - 1;
            Start.Commands.Press("MenuRevive.OnContinousButtonPress");
            Run("frames 2");
            Assert.Equal(cost - 1, GameSave.Instance.MedalAmount);
            Assert.Contains("NOT ENOUGH MEDALS", Screen());
            Run("press DialogPopup.OnButtonOKPress");
            Run("seconds 0.5");
            GameSave.Instance.MedalAmount = cost + 5;
            Start.Commands.Press("MenuRevive.OnContinousButtonPress");
            Assert.Equal(5, GameSave.Instance.MedalAmount);
            RunUntil(() => Game.Instance.GetReviveNumber() == 2);

            // The last death and a skip show the result; replay starts a new run.
            WaitForMenu(MenuScene.MenuType.MENU_REVIVE);
            int distance = (int)Game.Instance.GetNormalRunDistance();
            Run("press MenuRevive.OnSkipButtonPressed");
            WaitForMenu(MenuScene.MenuType.MENU_RESULT);
            Assert.Contains(distance + " m", Screen());
            Run("press MenuResult.OnReplayButtonPressed");
            RunUntil(() => Game.Instance.IsPlaying() && Game.Instance.GetNormalRunDistance() > 10f);
            Assert.True(Game.Instance.GetNormalRunDistance() < distance);
            NoExceptions();
        }

        [Fact]
        public void ASlamFromADoubleJumpLandsWithItsImpactAndTheRunGoesOn()
        {
            StartOnTheMainMenu();
            Run("press MenuMain.OnPlayPressed");
            RunUntil(() => Game.Instance.GetNormalRunDistance() > 20f);
            Run("tap", "frames 6", "tap", "frames 12", "swipe down");
            RunUntil(() => UnityHost.RootObjects.Any(root => root.GetComponentsInChildren<Transform>().Any(t => t.name == "ImpactBBB")), 1f);
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            object player = typeof(Game).GetField("player", hidden).GetValue(Game.Instance);
            var actions = (AnimatorLayerController)typeof(Player).GetField("actionController", hidden).GetValue(player);
            Assert.Equal("SLAM_LAND", Enum.GetName(typeof(Player).GetNestedType("ActionType", BindingFlags.NonPublic), actions.GetCurrentClipId()));
            RunUntil(() => Game.Instance.GetNormalRunDistance() > 100f, 10f);
            NoExceptions();
        }

        [Fact]
        public void TheMeleeAttackKillsAnEnemyBeforeThePlayerReachesIt()
        {
            StartOnTheMainMenu();
            Run("press MenuMain.OnPlayPressed");
            float rock = JumpNextRock();
            RunUntil(() => PlayerX > rock);
            JumpNextRock();
            WaitForMenu(MenuScene.MenuType.MENU_REVIVE);
            Run("press MenuRevive.OnWatchVideoButtonPress");

            // A touch kills an enemy too, but only when the player is within 0.9 of it.
            float gap = 0f;
            RunUntil(() =>
            {
                bool killed = Singleton<RunRecord>.Instance.Get(RecordElement.ENEMY_KILL) > 0;
                if (!killed)
                {
                    gap = Ahead("Adudu", "AduduMoving", "Pirate", "MegaProbe") - PlayerX;
                }
                return killed;
            });
            Assert.True(gap > 1.5f);
            Assert.Equal(0, Singleton<RunRecord>.Instance.Get(RecordElement.ENEMY_KILL_BY_DASH));
            NoExceptions();
        }

    }
}
