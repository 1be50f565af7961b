/*
 * Drives the achievement screen and the mini missions through commands and the save singletons,
 * and compares medal balances before and after each claim or skip. Tests set Game.EnableRecord
 * around their own record writes and clear it afterwards. Mission rows are pressed by command
 * name, or directly through the MissionElementMenu children of MissionBox.
 */
using System.Linq;
using Xunit;

namespace Tests.Economy
{
    // Achievements and mini missions claimed on the achievement screen, and the rate prompt.
    public class AchievementTests : MainMenuTest
    {
        [Fact]
        public void AReachedTierPaysOnceAndTheNextTierIsShown()
        {
            // As a run records it.
            Game.EnableRecord = true;
            RunRecord.Instance.Set(RecordElement.DISTANCE_BEST, 1200);
            Game.EnableRecord = false;
            Run("press MenuMain.OnArchivementButtonClick", "seconds 1");
            int medals = GameSave.Instance.MedalAmount;
            Run("press AchievementItem.Claim", "seconds 1");
            // The best run of 1,200 pays 100 medals on the first claim, and the screen then shows
            // the 1,000 m tier.
            Assert.Equal(medals + 100, GameSave.Instance.MedalAmount);
            Assert.Contains("Reach a best run of 1,000 m", Screen());

            // Three claims in all add 300 medals. The 1,200 best never reaches 2,000 m, so that
            // tier stays shown and the saved achievement string begins with 2.
            Run("press AchievementItem.Claim", "seconds 1", "press AchievementItem.Claim", "seconds 1");
            Assert.Equal(medals + 300, GameSave.Instance.MedalAmount);
            Assert.Contains("Reach a best run of 2,000 m", Screen());
            Assert.StartsWith("2,", GameSave.Instance.GetAchievementSave());
        }

        [Fact]
        public void AMissionCountsFromTheRecordItStartedAt()
        {
            Game.EnableRecord = true;
            RunRecord.Instance.Add(RecordElement.DOUBLE_JUMP, 7);
            // The mission is created after 7 double jumps are already recorded, so it counts only
            // later ones. Adding 4 leaves it short of 5, and adding 1 more completes it at 5 / 5.
            var mission = new CountingMission(RecordElement.DOUBLE_JUMP, 3, "MS_DOUBLE_JUMP", 5, 150, "Jump");
            RunRecord.Instance.Add(RecordElement.DOUBLE_JUMP, 4);
            Assert.Equal((int)CountingMission.STATUS.NOT_COMPLETED, mission.Update());
            RunRecord.Instance.Add(RecordElement.DOUBLE_JUMP, 1);
            Game.EnableRecord = false;
            Assert.Equal((int)CountingMission.STATUS.COMPLETED, mission.Update());
            Assert.Equal("5 / 5", mission.GetProcessString());
        }

        [Fact]
        public void SkippingAMissionCostsFiveHundredMedalsAndIsRefusedBelow()
        {
            Run("press MenuMain.OnArchivementButtonClick", "seconds 1", "press MenuArchivement.ShowMission", "seconds 1");
            MiniMissionBase first = MiniMissionMgr.Instance.Missions[0];
            // 700 medals cover one 500-medal skip and leave 200, which is too few for a second
            // skip.
            GameSave.Instance.MedalAmount = 700;
            Run("press MissionElementMenu.OnSkipOrClaimPressed", "seconds 1");
            Assert.Equal(200, GameSave.Instance.MedalAmount);
            // A skip puts a new mission object in the first slot, and that mission's description
            // is what the screen shows.
            Assert.NotSame(first, MiniMissionMgr.Instance.Missions[0]);
            Assert.Contains(MiniMissionMgr.Instance.Missions[0].GetDescription(), Screen());

            Run("press MissionElementMenu.OnSkipOrClaimPressed", "seconds 1");
            Assert.Equal(200, GameSave.Instance.MedalAmount);
            Assert.Contains("NOT ENOUGH MEDALS", Screen());
        }

        [Fact]
        public void ThreeClaimedMissionsPayTheirRewardsAndTheThirdAsksForAReview()
        {
            // Every current mission is marked complete before the screen opens, so the expected
            // balance is today's medals plus the sum of all their rewards.
            foreach (CountingMission mission in MiniMissionMgr.Instance.Missions)
            {
                mission.SetCompelete();
            }
            int medals = GameSave.Instance.MedalAmount + MiniMissionMgr.Instance.Missions.Sum(m => m.GetReward());
            Run("press MenuMain.OnArchivementButtonClick", "seconds 1", "press MenuArchivement.ShowMission", "seconds 1");
            MissionElementMenu[] rows = Find<MissionBox>().GetComponentsInChildren<MissionElementMenu>();
            for (int i = 0; i < 3; i++)
            {
                // The review request is written to standard error, which Errors captures. It must
                // be absent before each of the three claims and present after the third.
                Assert.DoesNotContain("open store review", Errors.ToString());
                rows[i].OnSkipOrClaimPressed();
                Run("seconds 1");
            }
            Assert.Equal(medals, GameSave.Instance.MedalAmount);
            Assert.Contains("open store review", Errors.ToString());
        }
    }
}
