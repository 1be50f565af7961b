/*
 * Declares the enums, structs and delegate types nested in the partial LoopWrapper class, which
 * also implements atlas.AdsManager.IAdsListener, plus a top-level TrackingEvents class holding
 * only tracking enums. Nothing here has behavior: the types name sign-in modes, connection states,
 * social request and result kinds, leaderboard options and ad callbacks. Most LoopWrapper enums
 * count up from zero in declaration order, so inserting a member shifts every later value. Every
 * TrackingEvents member instead carries an explicit identifier, so its position in the list does
 * not matter.
 */
using UnityEngine;
using System;
namespace GartaNix
{
    public partial class LoopWrapper : Singleton<LoopWrapper>, atlas.AdsManager.IAdsListener
	{
		/// <summary>
		/// NONE is 0, so a default-initialized field of this type reads as NONE; SILENT is 1 and
		/// SHOW_UI is 2.
		/// </summary>
		public enum SIGNIN_TYPE
		{
			NONE = 0,
			SILENT,
			SHOW_UI,
		}

		public enum SocialServiceType {
			FACEBOOK,
			GAME_CENTER,
			GAME_API
		}

		/// <summary>
		/// Values go from DISCONNECTED at 0 through CONNECTING at 1 and POOR_SIGNAL at 2 to
		/// CONNECTED at 3.
		/// </summary>
		public enum INTERNET_STATUS
		{
			DISCONNECTED = 0,
			CONNECTING,
			POOR_SIGNAL,
			CONNECTED,
		}
		/// <summary>
		/// NOT_AVAILABLE is 0, the value a default-initialized field holds.
		/// </summary>
		public enum MoreFreeGamesStatus
		{
			NOT_AVAILABLE = 0,
			AVAILABLE_WITH_NEW_GAMES,
			AVAILABLE
		};
		public enum Gender
		{
			UNSPECIFIED = 0,
			/// <summary>
			/// UNKNOWN is an alias of UNSPECIFIED, both 0, so they compare equal and cannot both
			/// appear as case labels in one switch.
			/// </summary>
			UNKNOWN = UNSPECIFIED,
			DECLINED = 1,
			MALE = 2,
			FEMALE = 3
		}

		/// <summary>
		/// Value type: assigning or passing a Profile copies all eight fields, so changing a copy
		/// leaves the source untouched.
		/// </summary>
		public struct Profile
		{
			/// <summary>
			/// Unsigned, so an age cannot be negative; an unset age reads 0.
			/// </summary>
			public UInt32 age;
			/// <summary>
			/// A default Profile has gender 0, which is UNSPECIFIED and also UNKNOWN.
			/// </summary>
			public Gender gender;
			public string username;
			public bool isCheckAgePrivacyPolicy;
			public string country;
			/// <summary>
			/// Kept as a plain string, so no date format is enforced by this type.
			/// </summary>
			public string birthday;
			public float bestScore;
			public COMPLIANT_TYPE isCompliant;
		}
		/// <summary>
		/// Protected, so only LoopWrapper and types derived from it can name it.
		/// </summary>
		protected enum LOCATION_TYPE
		{
			ADS_AVAILABLE = 0,
			ADS_REWARDABLE,
		}
		public enum UserProfileEventType {
			PRIVACY_POLICY_CALLBACK,
		}
	    /// <summary>
	    /// Each of these ad delegates receives a location string; the music delegates take no
	    /// arguments.
	    /// </summary>
	    public delegate void ShowAdInterstitialCallback(string location);
	    public delegate void ResumeUserMusicCallback();
	    public delegate void PauseUserMusicCallback();
	    public delegate void OnAdInterstitialFinishedCallback(string location);
	    public delegate void OnAdInterstitialErrorCallback(string location);

	    public enum SocialResultCode {
			SUCCESSFUL,
			/// <summary>
			/// SUCCESS and Success are aliases of SUCCESSFUL, all 0; FAILED is 1 and NOT_LOGGED_IN
			/// is 2.
			/// </summary>
			SUCCESS = SUCCESSFUL, Success = SUCCESSFUL,
			FAILED,
			NOT_LOGGED_IN
		}

		/// <summary>
		/// Request kinds run from NONE at 0 to SHOW_ALL_LEADERBOARDS at 11 in declaration order.
		/// </summary>
		protected enum SocialRequestType {
			NONE = 0,
			GET_USER_ID,
			GET_ACCESS_TOKEN,
			GET_USER_NAME,
			GET_AVATAR,
			POST_ACHIEVEMENT,
			CHANGE_ACHIEVEMENT,
			RESET_ACHIEVEMENT,
			SHOW_ALL_ACHIEVEMENTS,
			POST_LEADERBOARD,
			SHOW_LEADERBOARD_BY_ID,
			SHOW_ALL_LEADERBOARDS
		}

		/// <summary>
		/// Result kinds run from NONE at 0 to GET_LEADERBOARDS_RESULT at 16; the trailing comma is
		/// legal and adds no member.
		/// </summary>
		protected enum SocialResultType {
			NONE = 0,
			LOGIN_STATUS_CHANGED,
			LOGIN_GAIA_RESULT,
			GET_FACEBOOK_SHARE_PICTURE_RESULT,
			SHARE_FACEBOOK_RESULT,
			GET_USER_ID_RESULT,
			GET_ACCESS_TOKEN_RESULT,
			GET_USERNAME_RESULT,
			GET_AVATAR_RESULT,
			IMPORT_FACEBOOK_FRIENDS_RESULT,
			POST_ACHIEVEMENT_RESULT,
			CHANGE_ACHIEVEMENT_RESULT,
			RESET_ACHIEVEMENT_RESULT,
			GET_ALL_ACHIEVEMENT_RESULT,
			POST_LEADERBOARD_SCORE_RESULT,
			SHOW_LEADERBOARD_RESULT,
			GET_LEADERBOARDS_RESULT,
		}

	    /// <summary>
	    /// The default false applies only when a caller invokes through this delegate type and
	    /// omits the argument; the bound method sees whatever value is passed.
	    /// </summary>
	    public delegate void FullscreenAdFinishCallback(bool is3rdPartyAd = false);
	    public delegate void FullscreenAdOnScreenCallback();
	    /// <summary>
	    /// Private, so only LoopWrapper's own code can use it; NOT_AVAILABLE is 0 and IS_CHECKING
	    /// is 3.
	    /// </summary>
	    private enum IV_AD_LOCATION_STATUS
	    {
	        NOT_AVAILABLE = 0,
	        CAPPING_READ,
	        AVAILABLE,
	        IS_CHECKING
	    }

	    public delegate void SetAgeCallback(COMPLIANT_TYPE isComplaint);
	    public delegate void InternetStatusCallback(INTERNET_STATUS status);
	    public delegate void InitLibsStatusCallback(int status);
	    public delegate void GetLeaderboardCallback(LBResultCode resultCode, Leaderboard leaderboard);
	    public delegate void IVAdsAvailableCallback(string location, bool isAvailable);

	    /// <summary>
	    /// Every field is a string, so a new FacebookPostContent starts with all eight set to null,
	    /// and any left unset stay null.
	    /// </summary>
	    public struct FacebookPostContent
	    {
	        public string Message;
	        public string Link;
	        public string Title;
	        public string Picture;
	        public string Description;
	        public string ActionLabel;
	        public string GameName;
	        public string assetURL;
	    }

	    public enum LBResultCode
	    {
	        SUCCESS,
	        /// <summary>
	        /// OK is an alias of SUCCESS, both 0; every failure code is nonzero, from
	        /// FAIL_EMPTY_RESULT at 1 to FAIL_UNKNOWN_REASON at 5.
	        /// </summary>
	        OK = SUCCESS,
	        FAIL_EMPTY_RESULT,
	        FAIL_NO_LEADERBOARD,
	        FAIL_PARSE_RESPONSE_ERROR,
	        FAIL_INTERNAL_ERROR,
	        FAIL_UNKNOWN_REASON
	    }

	    /// <summary>
	    /// TOP and AROUND_ME are pinned to 0 and 1; FRIENDS and LOCATION follow as 2 and 3.
	    /// </summary>
	    public enum LBType {
			TOP = 0,
			AROUND_ME = 1,
			FRIENDS,
			LOCATION
		};

		/// <summary>
		/// NONE is 0, LOWER is 1 and HIGHER is 2.
		/// </summary>
		public enum LBREPLACE_SCORE_IF
		{
			NONE = 0,
			LOWER,
			HIGHER
		};
	}
}

/// <summary>
/// Declared outside the GartaNix namespace, so it sits in the global namespace and is reached as
/// TrackingEvents with no using directive.
/// </summary>
public class TrackingEvents
{

	// Tracking enums -------------------------------------------------------

	public enum TRACKING_EVENTS
	{
		/// <summary>
		/// Each member carries an explicit identifier rather than an ordinal; editing one changes
		/// the integer that member converts to.
		/// </summary>
		TRACKING_EVENTS_CONNECT_TO_FED_SERVICES = 106282,
		TRACKING_EVENTS_CONNECT_TO_SOCIAL_NETWORK = 51820,
		TRACKING_EVENTS_CURRENCY_SPENT = 51908,
		TRACKING_EVENTS_CURRENCY_ITEM_INCOMES = 205672,
		TRACKING_EVENTS_INVENTORY_STATUS = 51904,
		TRACKING_EVENTS_LOADING_TIMES = 51903,
		TRACKING_EVENTS_PROGRESSION = 51835,
		TRACKING_EVENTS_RATE_THE_GAME = 51911,
		TRACKING_EVENTS_SINGLE_MISSION_PLAYED = 51906,
		TRACKING_EVENTS_TUTORIAL_INTERACTION = 51833,
		TRACKING_EVENTS_USER_DEMOGRAPHICS_INFO = 187101
	}

	public enum TRACKING_CONNECTION_STATE
	{
		TRACKING_CONNECTION_STATE_SUCCESSFUL = 52014,
		TRACKING_CONNECTION_STATE_FAILED = 52015
	}

	public enum TRACKING_TUTORIAL_ACTION
	{
		TRACKING_TUTORIAL_ACTION_TUTORIAL_STARTED = 52244,
		TRACKING_TUTORIAL_ACTION_TUTORIAL_COMPLETED = 52245,
		TRACKING_TUTORIAL_ACTION_TUTORIAL_INTERRUPTED = 52246
	}

	public enum TRACKING_RATE_OPTIONS
	{
		TRACKING_RATE_OPTIONS_YES_REDIRECTED_TO_SHOP = 117640,
		TRACKING_RATE_OPTIONS_LATER_ = 117642
	}

	public enum TRACKING_USER_GENDER
	{
		TRACKING_USER_GENDER_MALE = 212301,
		TRACKING_USER_GENDER_FEMALE = 212302,
		TRACKING_USER_GENDER_NOT_SHARED = 214607
	}

	public enum TRACKING_RESULT
	{
		TRACKING_RESULT_LOSE = 111514,
		TRACKING_RESULT_INTERRUPT = 111515
	}

	public enum TRACKING_RESULT_PARAM
	{
		TRACKING_RESULT_PARAM_BACK_TO_MAIN_MENU_YES = 111516,
		TRACKING_RESULT_PARAM_CONNECTION_LOST = 111517,
		TRACKING_RESULT_PARAM_OS_INTERRUPT = 111518,
		TRACKING_RESULT_PARAM_RESTART_CHECKPOINT = 111519,
		TRACKING_RESULT_PARAM_RESTART_LEVEL = 111520
	}

	public enum TRACKING_SOCIAL_NETWORK
	{
		TRACKING_SOCIAL_NETWORK_FACEBOOK = 52009
	}

	public enum TRACKING_INCOME_SOURCE
	{
		TRACKING_INCOME_SOURCE_SHARE_TO_SOCIAL_NETWORK = 306017,
		TRACKING_INCOME_SOURCE_CLICK_ON_ICON_IN_MAIN_MENU = 304340,
		TRACKING_INCOME_SOURCE_FREE_REWARD_ICON_FROM_MAIN_MENU = 305799,
		TRACKING_INCOME_SOURCE_IAP_SUBSCRIPTION = 233656,
		TRACKING_INCOME_SOURCE_REWARD_FROM_SURVEY = 255073,
		TRACKING_INCOME_SOURCE_DAILY_REWARD = 205675,
		TRACKING_INCOME_SOURCE_IGP_REWARD = 205676,
		TRACKING_INCOME_SOURCE_LEADERBOARD_REWARD_RECEIVED = 205677,
		TRACKING_INCOME_SOURCE_LOTTERY_GACHA = 205678,
		TRACKING_INCOME_SOURCE_QUEST_COMPLETED = 205679,
		TRACKING_INCOME_SOURCE_TROPHY_UNLOCKED = 205680,
		TRACKING_INCOME_SOURCE_ACHIEVEMENT = 205681,
		TRACKING_INCOME_SOURCE_CONNECT_TO_SOCIAL_NETWORK = 230493,
		TRACKING_INCOME_SOURCE_AD_REWARD = 230492,
		TRACKING_INCOME_SOURCE_CRM_REWARD = 230188
	}

	public enum TRACKING_INCOME_CRITERIA
	{
		TRACKING_INCOME_CRITERIA_MS_DESTROY_BARREL = 304364,
		TRACKING_INCOME_CRITERIA_MS_RESCUE_CHARACTER = 304372,
		TRACKING_INCOME_CRITERIA_MS_DASH = 304363,
		TRACKING_INCOME_CRITERIA_MS_DOUBLE_JUMP = 304366,
		TRACKING_INCOME_CRITERIA_MS_ENEMY_KILL = 304367,
		TRACKING_INCOME_CRITERIA_MS_ENEMY_KILL_BY_DASH = 304368,
		TRACKING_INCOME_CRITERIA_MS_OBSTACLE_DESTROY = 304371,
		TRACKING_INCOME_CRITERIA_MS_SWIPE_DOWN = 304373,
		TRACKING_INCOME_CRITERIA_MS_GET_POWER_UP = 304369,
		TRACKING_INCOME_CRITERIA_MS_DISTANCE = 304365,
		TRACKING_INCOME_CRITERIA_MS_MEDAL = 304370,
		TRACKING_INCOME_CRITERIA_AC_DESTROY_BARREL = 304351,
		TRACKING_INCOME_CRITERIA_AC_RESCUE_CHARACTER = 304357,
		TRACKING_INCOME_CRITERIA_AC_DISTANCE = 304352,
		TRACKING_INCOME_CRITERIA_AC_RUN_IN_DESERT = 304358,
		TRACKING_INCOME_CRITERIA_AC_RUN_IN_JUNGLE = 304359,
		TRACKING_INCOME_CRITERIA_AC_RUN_IN_SPACE_SHIP = 304360,
		TRACKING_INCOME_CRITERIA_AC_ENEMY_KILL = 304353,
		TRACKING_INCOME_CRITERIA_AC_ENEMY_KILL_BY_DASH = 304354,
		TRACKING_INCOME_CRITERIA_AC_GET_POWER_UP = 304355,
		TRACKING_INCOME_CRITERIA_AC_MEDAL = 304356,
		TRACKING_INCOME_CRITERIA_AC_USE_HELICOPTER = 304362,
		TRACKING_INCOME_CRITERIA_AC_USE_DOUBLE_MEDAL = 304361,
		TRACKING_INCOME_CRITERIA_AC_CHARACTER_UNLOCK = 305798
	}

	public enum TRACKING_ITEM_NAME
	{
		/// <summary>
		/// NONE = 0 gives this enum a named default; no other TrackingEvents enum has a member
		/// equal to 0, so a default-initialized field of those types holds a value with no name.
		/// </summary>
		NONE = 0,
		TRACKING_ITEM_NAME_REVIVE = 305811,
		TRACKING_ITEM_NAME_BOBOIBOY_EARTH = 304332,
		TRACKING_ITEM_NAME_BOBOIBOY_FIRE = 304330,
		TRACKING_ITEM_NAME_BOBOIBOY_LIGHTNING = 304331,
		TRACKING_ITEM_NAME_FANG = 304335,
		TRACKING_ITEM_NAME_YAYA = 304334,
		TRACKING_ITEM_NAME_YING = 304333,
		TRACKING_ITEM_NAME_BELLBOT_DOUBLE_ENERGY = 304339,
		TRACKING_ITEM_NAME_MOTOBOT_PUSH = 304338,
		TRACKING_ITEM_NAME_BALLOONBOT_BOMBS = 304336,
		TRACKING_ITEM_NAME_OCHOBOT_DASH = 304337,
		TRACKING_ITEM_NAME_MS_DESTROY_BARREL = 305801,
		TRACKING_ITEM_NAME_MS_RESCUE_CHARACTER = 305809,
		TRACKING_ITEM_NAME_MS_DASH = 305800,
		TRACKING_ITEM_NAME_MS_DOUBLE_JUMP = 305803,
		TRACKING_ITEM_NAME_MS_ENEMY_KILL = 305804,
		TRACKING_ITEM_NAME_MS_ENEMY_KILL_BY_DASH = 305805,
		TRACKING_ITEM_NAME_MS_OBSTACLE_DESTROY = 305808,
		TRACKING_ITEM_NAME_MS_SWIPE_DOWN = 305810,
		TRACKING_ITEM_NAME_MS_GET_POWER_UP = 305806,
		TRACKING_ITEM_NAME_MS_DISTANCE = 305802,
		TRACKING_ITEM_NAME_MS_MEDAL = 305807
	}

	public enum TRACKING_SCREEN
	{
		TRACKING_SCREEN_CONTINUE = 305565,
		TRACKING_SCREEN_MAIN_MENU = 305568,
		TRACKING_SCREEN_BOOSTER = 305564,
		TRACKING_SCREEN_MISSIONS = 305569
	}

	public enum TRACKING_SPEND_ACTION
	{
		TRACKING_SPEND_ACTION_BUY = 111547,
		TRACKING_SPEND_ACTION_SKIP_MISSION = 306015,
		TRACKING_SPEND_ACTION_UNLOCK = 123014
	}
	public enum TRACKING_INTERACTION_RESULT
	{
		/// <summary>
		/// Members are not declared in value order: BLOCKED is 121027 while SUCCESS is 121025.
		/// </summary>
		TRACKING_INTERACTION_RESULT_BLOCKED = 121027,
		TRACKING_INTERACTION_RESULT_SUCCESS = 121025,
		TRACKING_INTERACTION_RESULT_FAILURE = 121026,
		TRACKING_INTERACTION_RESULT_SAVE_RESTORE_ACCEPTED = 121282,
		TRACKING_INTERACTION_RESULT_SAVE_RESTORE_REJECTED = 121283
		
	}
	public enum TRACKING_TUTORIAL_PROGRESS
	{
		TRACKING_TUTORIAL_PROGRESS_DASH = 304346,
		TRACKING_TUTORIAL_PROGRESS_DOUBLE_JUMP = 304347,
		TRACKING_TUTORIAL_PROGRESS_FALL_DOWN = 304348,
		TRACKING_TUTORIAL_PROGRESS_COLLECT = 304349,
		TRACKING_TUTORIAL_PROGRESS_JUMP = 304350,
		TRACKING_TUTORIAL_PROGRESS_RESCUE_OF_PLAYABLE_CHARACTER_IN_AP = 304341,
		TRACKING_TUTORIAL_PROGRESS_FIRST_USE_OF_BALLOONBOT_BOMBS_POWER_UP = 304342,
		TRACKING_TUTORIAL_PROGRESS_FIRST_USE_OF_OCHOBOT_DASH_POWER_UP = 304343
		
	}
	// TRACKING_EVENTS_INVENTORY_STATUS
	public enum TRACKING_INVENTORY_TRIGGER
	{
		TRACKING_INVENTORY_TRIGGER_GAME_LAUNCH = 193994,
		TRACKING_INVENTORY_TRIGGER_FRESH_INSTALL = 193996,
		TRACKING_INVENTORY_TRIGGER_CONNECT_TO_SNS = 223739
	}
	public enum TRACKING_ACTION_NAME
	{
		TRACKING_ACTION_NAME_NORMAL_LAUNCH_TIME_TO_MAIN_MENU_ACTION_PHASE_TUTORIAL = 108491,
		TRACKING_ACTION_NAME_FIRST_LAUNCH_TIME_TO_MAIN_MENU_TUTORIAL_IN_ACTION_PHASE = 108490,
		TRACKING_ACTION_NAME_MAIN_MENU_REACH_ACTION_PHASE = 108492
	}
}
