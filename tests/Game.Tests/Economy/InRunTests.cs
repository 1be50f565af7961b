/*
 * Plays runs from the main menu after a relaunch that finds the tutorial step already saved and,
 * where needed, campaign values written into the data folder. The helpers relaunch, answer the
 * revive menu and rewrite the campaign file. The tests cover booster prices with ads disabled, the
 * bought character appearing in the run, and revive costs with a finished mission's HUD notice and
 * its later claim.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Economy
{
    // As a run meets them: the chosen character plays, missions progress and show on the HUD.
    public class InRunTests : MainMenuTest
    {
        // The same player in a new process, with the first tutorial behind them.
        static void ReturnAfterTutorial()
        {
            // The step is saved before Launch resets the statics, so the new start opens on the
            // main menu.
            PlayerPrefs.SetInt("IsCompletedStepTutorial", (int)Game.TutorialStep.BASIC_TUTORIAL);
            Run("pause");
            Launch();
            Assert.Equal(MenuScene.MenuType.MENU_MAIN, TopMenu);
        }

        static void Revive(string button)
        {
            // Waits for the revive menu, gives it a second to open, presses the named button, then
            // waits until no menu is on top.
            RunUntil(() => TopMenu == MenuScene.MenuType.MENU_REVIVE);
            Run("seconds 1", "press MenuRevive." + button);
            RunUntil(() => TopMenu == MenuScene.MenuType.NONE);
        }

        // The campaign config server's answer from the data folder: the shipped one with these values too.
        void Campaign(string values)
        {
            // Inserts the given JSON members right after the shipped file's first opening brace,
            // so values must end with a comma. For example, "\"disable_ads\": true," becomes the
            // object's first member.
            string campaign = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameCampaign.json"));
            File.WriteAllText(DataFile("GameCampaign.json"), campaign.Insert(campaign.IndexOf('{') + 1, values));
        }

        [Fact]
        public void WithAdsDisabledTheRocketIsRefusedWithTooFewMedalsAndPaidWithEnough()
        {
            // Written before the relaunch so that the new start finds the changed campaign file.
            Campaign("\"disable_ads\": true,");
            ReturnAfterTutorial();
            Run("press MenuMain.OnPlayPressed", "seconds 2");
            // With ads disabled, the booster popup lists the prices 300 and 500 on consecutive
            // lines.
            Assert.Contains("\n300\n500\n", Screen());

            GameSave.Instance.MedalAmount = 499;
            Run("press PopupBooster.OnRocketButtonPress", "seconds 1");
            Assert.Contains("NOT ENOUGH MEDALS", Screen());
            Assert.Equal(499, GameSave.Instance.MedalAmount);

            Run("press DialogPopup.OnButtonOKPress");
            GameSave.Instance.MedalAmount = 500;
            Run("press PopupBooster.OnRocketButtonPress");
            Assert.Equal(0, GameSave.Instance.MedalAmount);
            // Paying 500 for the rocket leaves 0 medals and records HELICOPTER as the booster
            // result.
            Assert.Equal(PopupBooster.BoosterType.HELICOPTER, PopupBooster.boosterResult);
            NoExceptions();
        }

        [Fact]
        public void TheCharacterUnlockedOnTheMenuPlaysTheNextRun()
        {
            ReturnAfterTutorial();
            for (int i = 0; i < 4 && !Screen().Contains("\nEARTH\n"); i++)
            {
                Run("swipe left");
            }
            Run("press MenuMain.OnBuyButtonPressed", "seconds 1", "press MenuMain.OnPlayPressed", "seconds 3");
            Assert.True(Game.Instance.IsPlaying());
            Assert.Equal("BBBEarth", Game.Instance.GetPlayerName());
            // The player's x must match the BBBEarth object's x to two decimal places, which ties
            // the run's player to the bought character.
            Assert.Equal(Game.Instance.GetPlayerPosition().x, GameObject.Find("BBBEarth").transform.position.x, 2);
            NoExceptions();
        }

        [Fact]
        public void RevivesCostTheRemotePriceElseTheDefaultAndAMissionDoneShowsOnTheHudAndIsClaimedAfter()
        {
            // A price for the second revive only; the first revive is by an ad.
            Campaign("\"REVIVE_ENERGY_COST_2\": 300,");
            ReturnAfterTutorial();
            MiniMissionBase run500 = MiniMissionMgr.Instance.Missions[0];
            Assert.Equal("Run 500 m", run500.GetDescription());
            Run("press MenuMain.OnPlayPressed");
            Revive("OnWatchVideoButtonPress");
            // The paid revives follow the ad revive: the second costs the campaign's 300, and the
            // third costs 1000 because no third price is set.
            foreach (int cost in new[] { 300, 1000 })
            {
                WaitForMenu(MenuScene.MenuType.MENU_REVIVE);
                int before = GameSave.Instance.MedalAmount;
                Run("press MenuRevive.OnContinousButtonPress");
                Assert.Equal(before - cost, GameSave.Instance.MedalAmount);
                RunUntil(() => TopMenu == MenuScene.MenuType.NONE);
            }
            // The run then goes on until the 500 m mission completes and its description appears
            // on the HUD with no menu on top.
            RunUntil(() => run500.IsCompleted());
            RunUntil(() => Screen().Contains("\nRun 500 m\n"));
            Assert.Equal(MenuScene.MenuType.NONE, TopMenu);

            // After three revives the next death ends the run.
            RunUntil(() => TopMenu != MenuScene.MenuType.NONE);
            Assert.Equal(MenuScene.MenuType.MENU_RESULT, TopMenu);
            Run("seconds 1", "press MenuResult.OnHomeButtonPressed");
            RunUntil(() => TopMenu == MenuScene.MenuType.MENU_MAIN);
            Run("seconds 1", "press MenuMain.OnArchivementButtonClick", "seconds 1", "press MenuArchivement.ShowMission", "seconds 1");
            int medals = GameSave.Instance.MedalAmount;
            // Claiming the finished mission pays its reward and puts a new mission in the first
            // slot.
            Run("press MissionElementMenu.OnSkipOrClaimPressed", "seconds 1");
            Assert.Equal(medals + run500.GetReward(), GameSave.Instance.MedalAmount);
            Assert.NotSame(run500, MiniMissionMgr.Instance.Missions[0]);
            NoExceptions();
        }
    }
}
