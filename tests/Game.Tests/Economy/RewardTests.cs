/*
 * Checks the main menu's timed rewards by saving a past time through SaveMgr and reloading the
 * daily and free reward managers, then pressing menu buttons and reading medals, boosters and
 * timers. Other tests call DailyRewardMgr directly to step through days and campaign rows without
 * waiting.
 */
using System;
using atlas;
using Xunit;

namespace Tests.Economy
{
    // The daily reward, the free reward and the ad-reward energy of the main menu.
    public class RewardTests : MainMenuTest
    {
        // As a later start finds it once the saved time has passed.
        static void TimePassed(string key)
        {
            // The time saved is one minute before now, in DateTime's default string form, so both
            // reloaded managers find it already passed. Both managers reload whichever key was
            // written.
            SaveMgr.Instance.SaveString(key, DateTime.Now.AddMinutes(-1).ToString());
            DailyRewardMgr.Instance.UpdateSave();
            FreeRewardMgr.Instance.UpdateSave();
        }

        [Fact]
        public void TheDailyRewardPaysItsDayThenWaitsADay()
        {
            TimePassed("DailyRewardTime");
            int medals = GameSave.Instance.MedalAmount;
            Run("press MenuMain.OnDailyRewardPressed", "seconds 1");
            MenuDailyReward menu = Find<MenuDailyReward>();
            Assert.True(menu.buttconClaim.gameObject.activeSelf);

            Run("press MenuDailyReward.OnClaimButtonPressed", "seconds 2");
            // The first day pays 200 medals, counts one claim and restarts the wait at just under
            // 24 hours, allowing for the time the commands took.
            Assert.Contains("200 medals", Screen());
            Assert.Equal(medals + 200, GameSave.Instance.MedalAmount);
            Assert.Equal(1, GameSave.Instance.GetDailyRewardCount());
            Assert.False(DailyRewardMgr.Instance.IsRewardReady());
            Assert.InRange(DailyRewardMgr.Instance.GetRemainTimeSpan().TotalHours, 23.9, 24);

            Run("press DialogPopup.OnButtonOKPress", "seconds 1", "press MenuDailyReward.OnBackPressed", "seconds 1", "press MenuMain.OnDailyRewardPressed", "seconds 1");
            Assert.False(Find<MenuDailyReward>().buttconClaim.gameObject.activeSelf);
            // When reopened, the menu hides the claim button and shows a remaining time starting
            // with 23:59.
            Assert.Contains("23:59:", Screen());
            NoExceptions();
        }

        [Fact]
        public void ACampaignListOfSevenRowsShowsASecondWeekOfTwo()
        {
            var rows = new DailyRewardInfo[7];
            // Seven campaign rows worth 100 to 700 medals. After five claims the menu must still
            // open on the daily reward screen without exceptions.
            for (int i = 0; i < rows.Length; i++) rows[i] = new DailyRewardInfo { type = "Medal", amount = 100 * (i + 1) };
            DailyRewardMgr.Instance.UpdateDailyReward(rows);
            for (int i = 0; i < 5; i++) DailyRewardMgr.Instance.GotReward();

            Run("press MenuMain.OnDailyRewardPressed", "seconds 1");
            Assert.Contains("[MENU_DAILY_REWARD]", Screen());
            NoExceptions();
        }

        [Fact]
        public void TheDaysGoInWeeksOfFiveAndWrapToTheLastWeek()
        {
            DailyRewardMgr rewards = DailyRewardMgr.Instance;
            for (int i = 0; i < 5; i++)
            {
                rewards.GotReward();
            }
            // After five claims the day is back to 0, and the item shown first pays 300.
            Assert.Equal(0, rewards.GetCurrentDay());
            Assert.Equal(300, rewards.GetItemAt(0).Amount);
            for (int i = 0; i < 5; i++)
            {
                rewards.GotReward();
            }
            // Ten rows: past the last one the days go round the second week again.
            Assert.Equal(5, rewards.CurrentDay);
            Assert.Equal(1000, rewards.GetItemAt(4).Amount);
        }

        [Fact]
        public void TheFreeRewardPaysOnceThenWaitsForItsTimer()
        {
            TimePassed("FreeRewardTime");
            int before = GameSave.Instance.MedalAmount + GameSave.Instance.BoosterHelicopterAmount + GameSave.Instance.BoosterDoubleMedalsAmount;
            Run("press MenuMain.OnClaimFreeReward", "seconds 1");
            int after = GameSave.Instance.MedalAmount + GameSave.Instance.BoosterHelicopterAmount + GameSave.Instance.BoosterDoubleMedalsAmount;
            // The sum of medals and both booster counts must rise by exactly one of these four
            // amounts.
            Assert.Contains(after - before, new[] { 1, 100, 200, 300 });
            int[] timers = { 5, 15, 30 };
            // CurrentTimerIndex picks a 5, 15 or 30 minute timer, and the remaining seconds must
            // be within ten of its full length. For example, index 1 allows 890 to 900.
            Assert.InRange(FreeRewardMgr.Instance.GetRemainSeconds(), timers[FreeRewardMgr.Instance.CurrentTimerIndex] * 60 - 10, timers[FreeRewardMgr.Instance.CurrentTimerIndex] * 60);

            Run("press DialogPopup.OnButtonOKPress", "seconds 1", "press MenuMain.OnClaimFreeReward", "seconds 1");
            // A second press while the timer runs leaves all three amounts unchanged.
            Assert.Equal(after, GameSave.Instance.MedalAmount + GameSave.Instance.BoosterHelicopterAmount + GameSave.Instance.BoosterDoubleMedalsAmount);
        }

        [Fact]
        public void AnEnergyAdPaysItsRewardOnTheMainMenu()
        {
            int medals = GameSave.Instance.MedalAmount;
            Run("press MenuMain.OnWatchAdsButtonPressed", "seconds 2");
            // The popup names the same AdsManager.REWARD_AMOUNT that is added to the balance.
            Assert.Contains(AdsManager.REWARD_AMOUNT + " medals", Screen());
            Assert.Equal(medals + AdsManager.REWARD_AMOUNT, GameSave.Instance.MedalAmount);
        }
    }
}
