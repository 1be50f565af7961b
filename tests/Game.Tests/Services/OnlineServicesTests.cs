using System.Collections.Generic;
using atlas;
using GartaNix;
using Xunit;

public class OnlineServicesTests : DataFolderTest
{
    private readonly LoopWrapper m_wrapper = LoopWrapper.Instance;

    public OnlineServicesTests()
    {
        // The bridge initializes on the first Update after Start.
        m_wrapper.Start();
        m_wrapper.Update(0.05f);
    }

    [Fact]
    public void RewardedAdReachesItsRewardCallbackWhileOnScreen()
    {
        List<string> calls = new List<string>();
        LoopWrapper.FullscreenAdOnScreenCallback onScreen = () => calls.Add("on screen");
        LoopWrapper.FullscreenAdFinishCallback finish = is3rdPartyAd => calls.Add("finish");
        m_wrapper.RegisterFullScreenAdOnScreenCallback(onScreen);
        m_wrapper.RegisterFullScreenAdFinishCallback(finish);
        LoopWrapper.AdsIvPointcutRequest request = new LoopWrapper.AdsIvPointcutRequest("enter_section_main_menu_energy", true);
        request.onIncentivizedAdReward = (res, rewardName, amount, location) => calls.Add(res + " " + rewardName + " " + amount + " " + location);

        Assert.True(m_wrapper.IsIVAdsAvailable(request.pointcutName));
        m_wrapper.TriggerIVPointcut(request);
        m_wrapper.Update(0.05f);
        m_wrapper.UnRegisterFullScreenAdOnScreenCallback(onScreen);
        m_wrapper.UnRegisterFullScreenAdFinishCallback(finish);

        Assert.Equal(new[] { "on screen", "True " + AdsManager.REWARD_NAME + " " + AdsManager.REWARD_AMOUNT + " enter_section_main_menu_energy", "finish" }, calls);
        Assert.False(m_wrapper.IsAdsOnScreen());
    }

    [Fact]
    public void PostedScoreComesBackInTheLeaderboard()
    {
        LoopWrapper.LBResultCode result = LoopWrapper.LBResultCode.FAIL_UNKNOWN_REASON;
        LoopWrapper.Leaderboard received = null;
        LoopWrapper.GetLeaderboardCallback callback = (code, leaderboard) => { result = code; received = leaderboard; };
        m_wrapper.RegisterGetLeaderboardCallback(callback);

        m_wrapper.PostScoreToLeaderboard(1500);
        m_wrapper.PostScoreToLeaderboard(900);
        m_wrapper.GetTopLeaderboard(100);
        m_wrapper.Update(0.05f);
        m_wrapper.UnRegisterGetLeaderboardCallback(callback);

        Assert.Equal(LoopWrapper.LBResultCode.SUCCESS, result);
        Assert.Equal(LoopWrapper.LBType.TOP, received.type);
        Assert.Equal(1, received.my_entry.rank);
        Assert.Equal(1500, received.my_entry.score);
        Assert.Single(received.data);
    }

    [Fact]
    public void CampaignConfigReachesACallbackSetAfterItArrived()
    {
        m_wrapper.GetGameCampaignConfig();
        m_wrapper.Update(0.05f);
        string config = null;
        m_wrapper.SetConfigCallbackAction(value => config = value);
        m_wrapper.Update(0.05f);

        Assert.Equal(GameCampaignStatusType.NORMAL, m_wrapper.GetGameCampaignStatus());
        Assert.Contains("FreeRewards", config);
        // The config sets no prices, so the game's own defaults apply.
        Assert.Equal(0, m_wrapper.GetItemPriceByName("skip_mission"));
    }
}
