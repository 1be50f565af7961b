// Stands in for the atlas SDK's ad manager: every ad is available and a shown ad finishes at once, a rewarded one with its reward.
namespace atlas
{
    public class AdsManager
    {
        public enum AvailabilityStatus
        {
            NOT_AVAILABLE,
            AVAILABLE,
        }

        public interface IAdsListener
        {
            void OnFullScreenAdShow(string location);
            void OnFullScreenAdHide(string location, bool is3rdPartyAd);
            void OnIncentivizedReward(string location, bool success, string rewardName, int amount);
        }

        /// <summary>
        /// The reward every rewarded ad of the stand-in gives.
        /// </summary>
        public const string REWARD_NAME = "energy";
        public const int REWARD_AMOUNT = 100;

        private static IAdsListener s_listener;

        public static void SetListener(IAdsListener listener)
        {
            s_listener = listener;
        }

        /// <summary>
        /// The stand-in has no native ad callbacks, so there is nothing to register.
        /// </summary>
        internal static void RegisterCallbacks()
        {
        }

        public static void ShowInterstitial(string location)
        {
            s_listener.OnFullScreenAdShow(location);
            s_listener.OnFullScreenAdHide(location, false);
        }

        public static void ShowIncentivized(string location)
        {
            s_listener.OnFullScreenAdShow(location);
            s_listener.OnIncentivizedReward(location, true, REWARD_NAME, REWARD_AMOUNT);
            s_listener.OnFullScreenAdHide(location, false);
        }
    }
}
