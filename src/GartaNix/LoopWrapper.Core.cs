/*
 * Wraps the native SDK layer (Bridge, Gaia, CRM, the social manager and the ads manager) behind
 * one singleton and moves SDK callbacks onto the game's own Update pass. Static callback methods,
 * registered in Start, pack their arguments into event objects and enqueue them on the singleton's
 * queues. Update ticks the bridge, job scheduler and HTTP layer, then drains m_eventQueue and
 * dispatches each event by its runtime type. Those handlers in turn invoke the multicast delegates
 * that game code registered, so listeners fed from the queue hear back during Update rather than
 * inside an SDK call. Start sets up the bridge and the callbacks that Update relies on, so it has
 * to run first. Saves are files under Application.persistentDataPath, and the loop's settings are
 * read lazily from a JSON resource.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using atlas;
using atlas.SocialLib;
using GartaNix.SimpleJSON;

namespace GartaNix
{
    public partial class LoopWrapper : Singleton<LoopWrapper>, atlas.AdsManager.IAdsListener
    {
        #region Lifecycle
        /// <summary>
        /// Returned as-is by GetGartaNixVersion; nothing else in this class reads it.
        /// </summary>
        private const string GARTANIX_VERSION = "1.0.0";
        /// <summary>
        /// A path relative to a Resources folder and without the file extension, which is the form
        /// Resources.Load expects.
        /// </summary>
        private const string LOOP_CONFIG_PATH = "GartaNix/LoopConfig";

        /// <summary>
        /// Callbacks from the SDK are queued here and handled on the next Update.
        /// </summary>
        private Queue<object> m_eventQueue = new Queue<object>();
        /// <summary>
        /// Null until GetLoopConfig finds the resource; it stays null, and each later call tries
        /// again, while the asset is missing.
        /// </summary>
        private LoopConfig m_loopConfig;
        /// <summary>
        /// Set only by a GaiaInitEvent in ProcessEvent: true when that event's error code is
        /// NO_ERROR, false otherwise.
        /// </summary>
        private bool m_isGaiaInit;
        /// <summary>
        /// Written directly by OnGaiaListDatacenters, without going through the event queue, and
        /// read back by GetDataCenter.
        /// </summary>
        private string m_dataCenter = string.Empty;
        /// <summary>
        /// Starts as DISCONNECTED, so if the bridge already reports ONLINE on the first Update,
        /// UpdateInternetStatus sees a change and tells the listeners CONNECTED.
        /// </summary>
        private INTERNET_STATUS m_internetStatus = INTERNET_STATUS.DISCONNECTED;

        /// <summary>
        /// These three hold every registered listener as one multicast delegate; null means nobody
        /// has registered, which is why each call site checks for null first.
        /// </summary>
        private InternetStatusCallback m_internetStatusCallbacks;
        private InitLibsStatusCallback m_connectToFedCallbacks;
        private Action<bool> m_userMusicStatusCallbacks;

        public bool IsOnline
        {
            get { return m_internetStatus == INTERNET_STATUS.CONNECTED; }
        }

        /// <summary>
        /// Set from the result of the CRM initialize event in ProcessCRMEvent; false until that
        /// event has been handled.
        /// </summary>
        public bool IsCRMInitialized { get; private set; }

        public bool IsIPhoneX
        {
            // A constant false; no device check is made here.
            get { return false; }
        }

        /// <summary>
        /// The delegates are stored on the SDK classes before Bridge.Initialize and Bridge.Start,
        /// so a callback fired as the bridge starts already has a handler to enqueue into.
        /// </summary>
        public void Start()
        {
            Start_UserProfile();
            ReadFile();

            // The SDK keeps these delegates and calls them back from its side.
            CRM.s_triggerPointcutCallback = OnTriggerPointcut;
            CRM.s_crmConfigRefreshedCallback = OnCrmConfigRefreshed;
            Gaia.s_gaiaInitCallback = OnGaiaInit;
            Gaia.s_gaiaListDatacentersCallback = OnGaiaListDatacenters;
            GLSocialManager.s_fbLoginChangedCompletedCallback = OnFacebookLoginChanged;
            AdsManager.SetListener(this);

            Bridge.RegisterLogCallback(Utility.Log);
            Bridge.RegisterUserMusicStatusChangedCallback(OnUserMusicStatusChanged);
            Bridge.androidConfig = new GameConfig();
            // Reads the version from GetLoopConfig, so the LoopConfig resource has to be loadable
            // at this point.
            Bridge.androidConfig.version = GetLoopConfig().version;
            // The bridge initializes on its first Update.
            Bridge.Initialize(OnBridgeInitialized);
            Bridge.Start();
        }

        /// <summary>
        /// The order matters: the SDK layers are ticked first so callbacks they fire this frame are
        /// already queued when the drain below runs. The while loop also handles events enqueued
        /// during the drain itself, such as queued Actions that enqueue more work.
        /// </summary>
        public void Update(float dtSec)
        {
            Bridge.Update(dtSec);
            JobScheduler.Update(dtSec);
            HTTPUtils.Update(dtSec);
            UpdateInternetStatus();

            while (m_eventQueue.Count > 0)
            {
                ProcessEvent(m_eventQueue.Dequeue());
            }
            // Delivers the campaign config once per arrival. Both a callback and a config must
            // exist; OnGameCampaign and SetConfigCallbackAction clear m_isConfigDelivered, so a
            // new config or a new callback gets exactly one more delivery on the next Update.
            if (m_configCallback != null && m_gameCampaignConfig != null && !m_isConfigDelivered)
            {
                // The flag is set before the callback runs, so a callback that calls
                // SetConfigCallbackAction again re-arms delivery for the following Update instead
                // of being called twice now.
                m_isConfigDelivered = true;
                m_configCallback(m_gameCampaignConfig);
            }

            SocialHelperUpdate();
            UserProfileUpdate();
        }

        public void OnApplicationPause(bool pause)
        {
            Bridge.OnApplicationPause(pause);
        }

        public void OnApplicationQuit()
        {
            Bridge.OnApplicationQuit();
        }

        /// <summary>
        /// Polls the bridge's ONLINE flag each Update and notifies listeners only on a change.
        /// Example: three frames reading online, online, offline give one CONNECTED report, or none
        /// if it was already CONNECTED, followed by one DISCONNECTED report.
        /// </summary>
        private void UpdateInternetStatus()
        {
            INTERNET_STATUS status = Bridge.CheckStatusFlag(BridgeStatus.ONLINE) ? INTERNET_STATUS.CONNECTED : INTERNET_STATUS.DISCONNECTED;
            if (status != m_internetStatus)
            {
                m_internetStatus = status;
                if (m_internetStatusCallbacks != null)
                {
                    m_internetStatusCallbacks(status);
                }
            }
        }

        /// <summary>
        /// Dispatches on the event's runtime type, in this order. An object matching none of these
        /// types is dropped without any notice. The Action branch is how GetAssetURL and
        /// GetIrisAsset get their answers run during Update.
        /// </summary>
        private void ProcessEvent(object ev)
        {
            if (ev is BridgeInitializedEvent bridgeEvent)
            {
                if (m_connectToFedCallbacks != null)
                {
                    m_connectToFedCallbacks(bridgeEvent.status);
                }
            }
            else if (ev is GaiaInitEvent gaiaEvent)
            {
                // Any error code other than NO_ERROR leaves IsGaiaInit false, yet the response is
                // still stored as the credential and SendUserProfile is still called.
                m_isGaiaInit = gaiaEvent.gaiaErrorCode == Gaia.GaiaErrorCode.NO_ERROR;
                m_credential = gaiaEvent.response;
                SendUserProfile();
            }
            else if (ev is UserMusicStatusChangedEvent musicEvent)
            {
                if (m_userMusicStatusCallbacks != null)
                {
                    m_userMusicStatusCallbacks(musicEvent.isPlaying);
                }
            }
            else if (ev is CRMEvent crmEvent)
            {
                ProcessCRMEvent(crmEvent);
            }
            else if (ev is AdsEvent adsEvent)
            {
                ProcessAdsEvent(adsEvent);
            }
            else if (ev is LeaderboardResonseItem leaderboardItem)
            {
                ProcessLeaderboardResponse(leaderboardItem);
            }
            else if (ev is Action answer)
            {
                answer();
            }
        }

        /// <summary>
        /// Native code calls this static method, which is why it reaches the wrapper through the
        /// singleton. The status comes from the bridge's INITIALIZED flag at call time, not from
        /// the message text.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(Bridge.CallbackDelegate_BridgeInit))]
        private static void OnBridgeInitialized(string message)
        {
            BridgeInitializedEvent ev = new BridgeInitializedEvent();
            ev.status = Bridge.CheckStatusFlag(BridgeStatus.INITIALIZED) ? (int)SocialResultCode.SUCCESSFUL : (int)SocialResultCode.FAILED;
            ev.message = message;
            // Only enqueues; the connect-to-fed listeners are called later, from ProcessEvent
            // during Update.
            Singleton<LoopWrapper>.Instance.m_eventQueue.Enqueue(ev);
        }

        [AOT.MonoPInvokeCallback(typeof(Bridge.CallbackDelegate_UserMusicStatusChanged))]
        private static void OnUserMusicStatusChanged(bool isPlaying)
        {
            UserMusicStatusChangedEvent ev = new UserMusicStatusChangedEvent();
            ev.isPlaying = isPlaying;
            Singleton<LoopWrapper>.Instance.m_eventQueue.Enqueue(ev);
        }

        [AOT.MonoPInvokeCallback(typeof(Gaia.CallbackDelegate_GaiaInit))]
        private static void OnGaiaInit(Gaia.GaiaOperationCode operationCode, Gaia.GaiaErrorCode errorCode, string credential)
        {
            GaiaInitEvent ev = new GaiaInitEvent();
            ev.gaiaOperationCode = operationCode;
            ev.gaiaErrorCode = errorCode;
            ev.response = credential;
            Singleton<LoopWrapper>.Instance.m_eventQueue.Enqueue(ev);
        }

        [AOT.MonoPInvokeCallback(typeof(Gaia.CallbackDelegate_ListDatacenters))]
        private static void OnGaiaListDatacenters(int errorCode, string datacenter)
        {
            // Stored immediately, without the queue; the error code is not kept.
            Singleton<LoopWrapper>.Instance.m_dataCenter = datacenter;
        }

        [LoopDummyMethodInfo(DummyBody = "return true;")]
        public bool IsGaiaInit()
        {
            return m_isGaiaInit;
        }

        /// <summary>
        /// Uses +=, so several listeners can register. Registering the same delegate twice makes it
        /// run twice per event.
        /// </summary>
        public void RegisterConnectToFedCallback(InitLibsStatusCallback callback)
        {
            m_connectToFedCallbacks += callback;
        }

        public void RegisterInternetStatusCallback(InternetStatusCallback callback)
        {
            m_internetStatusCallbacks += callback;
        }

        public void RegisterUserMusicStatusCallback(Action<bool> callback)
        {
            m_userMusicStatusCallbacks += callback;
        }

        /// <summary>
        /// Answers synchronously, inside this call, with the cached online state and the local
        /// clock. It does not wait for a fresh check of the bridge.
        /// </summary>
        public void CheckInternetStatus(Action<bool, DateTime> callback)
        {
            callback(IsOnline, GetDateTimeNowSync());
        }

        /// <summary>
        /// Server time; the stand-in's server runs on the machine's clock.
        /// </summary>
        public DateTime GetDateTimeNowSync()
        {
            return DateTime.Now;
        }

        public LoopConfig GetLoopConfig()
        {
            // Lazy load: the first call that finds the asset parses it with JsonUtility and caches
            // the result, and later calls return that cached object.
            if (m_loopConfig == null)
            {
                TextAsset asset = Resources.Load<TextAsset>(LOOP_CONFIG_PATH);
                if (asset != null)
                {
                    m_loopConfig = JsonUtility.FromJson<LoopConfig>(asset.text);
                }
            }
            return m_loopConfig;
        }

        public string GetDataCenter()
        {
            return m_dataCenter;
        }

        public static string GetGartaNixVersion()
        {
            return GARTANIX_VERSION;
        }

        public Language.LanguageCode GetDeviceLanguage()
        {
            // CultureInfo gives the two-letter ISO code, for example "fr" under a fr-CA UI
            // culture; Language.GetLanguageCode turns that code into the game's enum.
            return Language.GetLanguageCode(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        }

        public void SetLanguage(Language.LanguageCode languageCode)
        {
            Bridge.SetGameLanguage(Language.GetLanguageString(languageCode));
        }
        #endregion

        #region Save
        public bool IsSaveGameInit()
        {
            // True once the persistent data folder exists; this method does not create it.
            return Directory.Exists(Application.persistentDataPath);
        }

        /// <summary>
        /// Writes a temporary file first, so an interrupted save never leaves half a file behind.
        /// </summary>
        public int Save(string fileName, string data)
        {
            string path = GetDataFilePath(fileName);
            // File.Move with overwrite set to true replaces an existing save in one step.
            // Exceptions from either call propagate to the caller, so NO_ERROR is returned only
            // when both calls complete.
            File.WriteAllText(path + ".tmp", data);
            File.Move(path + ".tmp", path, true);
            return (int)ErrorCode.NO_ERROR;
        }

        /// <summary>
        /// On a missing file, data is set to empty and FILE_NOT_FOUND is returned; callers should
        /// check the code before using data.
        /// </summary>
        public int Load(string fileName, out string data)
        {
            string path = GetDataFilePath(fileName);
            if (!File.Exists(path))
            {
                data = string.Empty;
                return (int)ErrorCode.FILE_NOT_FOUND;
            }
            data = File.ReadAllText(path);
            return (int)ErrorCode.NO_ERROR;
        }

        /// <summary>
        /// Writes straight to the final path, with no temporary file in between.
        /// </summary>
        public void SaveFileUnSafe(string fileName, string data)
        {
            File.WriteAllText(GetDataFilePath(fileName), data);
        }

        /// <summary>
        /// A missing file reads as an empty string.
        /// </summary>
        public string LoadFileUnSafe(string fileName)
        {
            string path = GetDataFilePath(fileName);
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        private string GetDataFilePath(string fileName)
        {
            return Path.Combine(Application.persistentDataPath, fileName);
        }
        #endregion

        #region UserProfile
        /// <summary>
        /// The name of the file that holds the user profile, placed under persistentDataPath like
        /// every other save.
        /// </summary>
        private Profile profile;
        private string profileFileName = "profile.json";
        private SetAgeCallback setAgeHandlers;
        private Queue<UserProfileEvent> m_UserProfileEventQueue;
        private float timeWaitSendAgeToGaia = 5f;

        /// <summary>
        /// The gate shows while no age is set, and again for a player whom the age rules block.
        /// </summary>
        public bool ShouldShowAgeGate()
        {
            // Example: with useAgeGate true, an age of 0 shows the gate. An age of 25 shows it
            // only if the COPPA flow is BLOCKED. With useAgeGate false, the gate never shows,
            // whatever the age.
            return GetLoopConfig().useAgeGate && (GetAge() == 0 || Coppa.GetCoppaFlow() == Coppa.COPPA_FLOW.BLOCKED);
        }
        #endregion

        #region Social
        /// <summary>
        /// _queuedSocialEvents holds results waiting for ProcessSocialEvent; _queuedSocialRequests
        /// holds requests waiting for ProcessPendingRequest.
        /// </summary>
        private Queue<SocialEvent> _queuedSocialEvents = new Queue<SocialEvent>();
        private Queue<SocialEvent> _queuedSocialRequests = new Queue<SocialEvent>();
        private bool _shouldImportFriend;
        private bool _isRunningSocialRequest;
        /// <summary>
        /// Passed to the Gaia leaderboard calls. It is set by a GaiaInitEvent and replaced with a
        /// Facebook-based value on a Facebook login.
        /// </summary>
        private string m_credential = string.Empty;
        private FacebookUserInfo _facebookUserInfo = new FacebookUserInfo();

        /// <summary>
        /// One slot, not a multicast delegate: each LogIn, LogOut or share call replaces any
        /// callback still waiting for an answer.
        /// </summary>
        private Action<SocialResultCode> m_facebookLoginCallback;
        private Action<SocialResultCode> m_facebookShareCallback;
        private Action<SocialResultCode, bool, string> m_facebookLoginStatusChangedCallbacks;
        private Action<SocialResultCode> m_facebookLoginGaiaCallbacks;
        private Action<SocialResultCode, string, string> m_facebookUserIdCallbacks;

        public bool IsFacebookLoggedIn()
        {
            // Login state is inferred from the stored UID only. An empty or null UID, as left by a
            // logout event, counts as logged out.
            return !string.IsNullOrEmpty(_facebookUserInfo.UID);
        }

        /// <summary>
        /// The callback fires once, on the next LOGIN_STATUS_CHANGED result, and is then cleared.
        /// LogOutFacebook shares this slot, so a logout started before a login's answer arrives
        /// takes over the callback.
        /// </summary>
        public void LogInFacebook(Action<SocialResultCode> callback = null)
        {
            m_facebookLoginCallback = callback;
            GLSocialManager.GLSocialLogin(SNS.Facebook);
        }

        public void LogOutFacebook(Action<SocialResultCode> callback = null)
        {
            m_facebookLoginCallback = callback;
            GLSocialManager.GLSocialLogout(SNS.Facebook);
        }

        public void RegisterFacebookLoginStatusChangedCallback(Action<SocialResultCode, bool, string> callback)
        {
            m_facebookLoginStatusChangedCallbacks += callback;
        }

        public void UnregisterFacebookLoginStatusChangedCallback(Action<SocialResultCode, bool, string> callback)
        {
            m_facebookLoginStatusChangedCallbacks -= callback;
        }

        public void RegisterFacebookLoginGaiaCallback(Action<SocialResultCode> callback)
        {
            m_facebookLoginGaiaCallbacks += callback;
        }

        public void UnregisterFacebookLoginGaiaCallback(Action<SocialResultCode> callback)
        {
            m_facebookLoginGaiaCallbacks -= callback;
        }

        public void RegisterFacebookUserIdResultCallback(Action<SocialResultCode, string, string> callback)
        {
            m_facebookUserIdCallbacks += callback;
        }

        public void UnregisterFacebookUserIdResultCallback(Action<SocialResultCode, string, string> callback)
        {
            m_facebookUserIdCallbacks -= callback;
        }

        /// <summary>
        /// Only queues the request; the answer arrives later as a GET_USER_ID_RESULT event built by
        /// ProcessPendingRequest.
        /// </summary>
        public void GetFacebookUserID()
        {
            SocialEvent request = new SocialEvent();
            request.SNSType = SNS.Facebook;
            request.RequestType = SocialRequestType.GET_USER_ID;
            _queuedSocialRequests.Enqueue(request);
        }

        /// <summary>
        /// The result is decided at once, but the callback is still reached through the queued
        /// SHARE_FACEBOOK_RESULT event. Example: when not logged in, no share call is made and the
        /// callback later gets NOT_LOGGED_IN.
        /// </summary>
        public void FacebookShare(string message, string caption, string picture, string name, Action<SocialResultCode> callback, string language)
        {
            m_facebookShareCallback = callback;
            SocialResultCode result = SocialResultCode.NOT_LOGGED_IN;
            if (IsFacebookLoggedIn())
            {
                GLSocialManager.GLSocialShare(SNS.Facebook, message, caption, picture, name);
                result = SocialResultCode.SUCCESSFUL;
            }

            SocialEvent ev = new SocialEvent();
            ev.SNSType = SNS.Facebook;
            ev.ResultType = SocialResultType.SHARE_FACEBOOK_RESULT;
            // Stored as an int because the event carries typed data; ProcessSocialEvent casts it
            // back to SocialResultCode.
            ev.AddIntData("result", (int)result);
            _queuedSocialEvents.Enqueue(ev);
        }

        /// <summary>
        /// Called from native code, so it copies the arguments into a SocialEvent on the
        /// singleton's social queue instead of updating the user info here.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(GLSocialManager.CallbackDelegate_LoginCompleted))]
        private static void OnFacebookLoginChanged(bool isLoggedIn, string userId, string accessToken)
        {
            SocialEvent ev = new SocialEvent();
            ev.SNSType = SNS.Facebook;
            ev.ResultType = SocialResultType.LOGIN_STATUS_CHANGED;
            ev.AddBoolData("isLogin", isLoggedIn);
            ev.AddStringData("uid", userId);
            ev.AddStringData("token", accessToken);
            Singleton<LoopWrapper>.Instance._queuedSocialEvents.Enqueue(ev);
        }

        [AOT.MonoPInvokeCallback(typeof(Gaia.CallbackDelegate_ImportFriends))]
        private static void OsirisImportFriendsResult(int errorCode, string friends)
        {
            SocialEvent ev = new SocialEvent();
            ev.SNSType = SNS.Facebook;
            ev.ResultType = SocialResultType.IMPORT_FACEBOOK_FRIENDS_RESULT;
            ev.AddIntData("error", errorCode);
            Singleton<LoopWrapper>.Instance._queuedSocialEvents.Enqueue(ev);
        }

        /// <summary>
        /// Handles one queued social result by its ResultType. A result type not listed below is
        /// ignored.
        /// </summary>
        private void ProcessSocialEvent(SocialEvent ev)
        {
            switch (ev.ResultType)
            {
                case SocialResultType.LOGIN_STATUS_CHANGED:
                    bool isLogin = ev.GetBoolData("isLogin");
                    // The UID and token are overwritten on logout too, which is what makes
                    // IsFacebookLoggedIn turn false.
                    _facebookUserInfo.UID = ev.GetStringData("uid");
                    _facebookUserInfo.AccessToken = ev.GetStringData("token");
                    if (m_facebookLoginStatusChangedCallbacks != null)
                    {
                        // The status listeners hear of the change before the one-shot login or
                        // logout callback does, and both get SUCCESSFUL whether the event was a
                        // login or a logout.
                        m_facebookLoginStatusChangedCallbacks(SocialResultCode.SUCCESSFUL, isLogin, string.Empty);
                    }
                    if (m_facebookLoginCallback != null)
                    {
                        m_facebookLoginCallback(SocialResultCode.SUCCESSFUL);
                        m_facebookLoginCallback = null;
                    }
                    if (isLogin)
                    {
                        // Gaia signs in again with the Facebook credential; the friends are imported after that.
                        m_credential = "facebook:" + _facebookUserInfo.UID;
                        _shouldImportFriend = true;
                        SocialEvent gaiaLogin = new SocialEvent();
                        gaiaLogin.SNSType = SNS.Facebook;
                        gaiaLogin.ResultType = SocialResultType.LOGIN_GAIA_RESULT;
                        // Queued rather than handled here, so the Gaia login listeners hear of it
                        // when that queued event is processed, after the current one.
                        _queuedSocialEvents.Enqueue(gaiaLogin);
                    }
                    break;
                case SocialResultType.LOGIN_GAIA_RESULT:
                    if (m_facebookLoginGaiaCallbacks != null)
                    {
                        m_facebookLoginGaiaCallbacks(SocialResultCode.SUCCESSFUL);
                    }
                    break;
                case SocialResultType.GET_USER_ID_RESULT:
                    // Clears the flag that ProcessPendingRequest set for this request.
                    _isRunningSocialRequest = false;
                    string uid = ev.GetStringData("uid");
                    if (m_facebookUserIdCallbacks != null)
                    {
                        // An empty UID reports NOT_LOGGED_IN, together with the empty UID itself.
                        // Any non-empty UID reports SUCCESSFUL.
                        m_facebookUserIdCallbacks(uid.Length > 0 ? SocialResultCode.SUCCESSFUL : SocialResultCode.NOT_LOGGED_IN, uid, string.Empty);
                    }
                    break;
                case SocialResultType.SHARE_FACEBOOK_RESULT:
                    if (m_facebookShareCallback != null)
                    {
                        m_facebookShareCallback((SocialResultCode)ev.GetIntData("result"));
                        // Cleared after one use, so a later share result with no new callback is
                        // not reported to an old one.
                        m_facebookShareCallback = null;
                    }
                    break;
                case SocialResultType.IMPORT_FACEBOOK_FRIENDS_RESULT:
                    Utility.Log("[GartaNix.SocialHelper] Import friends result " + ev.GetIntData("error"));
                    break;
            }
        }

        /// <summary>
        /// The user id is the only request; it is answered from the signed-in Facebook user.
        /// </summary>
        private void ProcessPendingRequest(SocialEvent request)
        {
            // The answer is built immediately from the current UID but goes through the social
            // event queue, so the caller sees it the same way as other results.
            _isRunningSocialRequest = true;
            SocialEvent result = new SocialEvent();
            result.SNSType = request.SNSType;
            result.ResultType = SocialResultType.GET_USER_ID_RESULT;
            result.AddStringData("uid", _facebookUserInfo.UID);
            _queuedSocialEvents.Enqueue(result);
        }
        #endregion

        #region Leaderboard
        private GetLeaderboardCallback m_getLeaderboardCallbacks;

        public void RegisterGetLeaderboardCallback(GetLeaderboardCallback callback)
        {
            // Every registered listener receives every leaderboard answer, whichever of the three
            // request types produced it.
            m_getLeaderboardCallbacks += callback;
        }

        public void UnRegisterGetLeaderboardCallback(GetLeaderboardCallback callback)
        {
            m_getLeaderboardCallbacks -= callback;
        }

        public void GetTopLeaderboard(int count)
        {
            RequestLeaderboard(LBType.TOP, count);
        }

        public void GetFriendLeaderboard(int count)
        {
            RequestLeaderboard(LBType.FRIENDS, count);
        }

        public void GetAroundMeLeaderboard(int count)
        {
            RequestLeaderboard(LBType.AROUND_ME, count);
        }

        public void PostScoreToLeaderboard(int score)
        {
            // The result is only logged; no listener is told whether the post succeeded.
            Gaia.OsirisPostScore(LeaderboardID, m_credential, Username, score, delegate (int responseCode, string response)
            {
                Utility.Log("[GartaNix.Leaderboard] Post score " + score + " result " + responseCode);
            });
        }

        private void RequestLeaderboard(LBType type, int count)
        {
            // The Gaia callback only enqueues an item carrying the requested type, captured by the
            // closure, so the answer is handled during Update.
            Gaia.OsirisGetLeaderboard(LeaderboardID, (int)type, count, m_credential, delegate (int responseCode, string response)
            {
                LeaderboardResonseItem item = new LeaderboardResonseItem();
                item.responseCode = responseCode;
                item.response = response;
                item.type = type;
                m_eventQueue.Enqueue(item);
            });
        }

        private void ProcessLeaderboardResponse(LeaderboardResonseItem item)
        {
            // With no listeners registered, the answer is discarded; it is not kept for a listener
            // that registers later.
            if (m_getLeaderboardCallbacks == null)
            {
                return;
            }
            if (item.responseCode != 0)
            {
                // Any nonzero response code is reported as FAIL_INTERNAL_ERROR with a null
                // leaderboard, so listeners must check the code before using it.
                m_getLeaderboardCallbacks(LBResultCode.FAIL_INTERNAL_ERROR, null);
                return;
            }
            Leaderboard leaderboard = JsonUtility.FromJson<Leaderboard>(item.response);
            // The type is set from the request, so listeners can tell TOP, FRIENDS and AROUND_ME
            // answers apart.
            leaderboard.type = item.type;
            m_getLeaderboardCallbacks(LBResultCode.SUCCESS, leaderboard);
        }
        #endregion

        #region Ads
        /// <summary>
        /// The incentivized request in progress. Its callbacks are used by ProcessAdsEvent and it
        /// is cleared when the full-screen ad hides.
        /// </summary>
        private AdsIvPointcutRequest m_ivRequest;
        private bool m_isAdsOnScreen;
        /// <summary>
        /// BANNER means no full-screen ad; TriggerIVPointcut and the CRM interstitial action change
        /// it, and the full-screen hide resets it.
        /// </summary>
        private AdType m_adTypeOnScreen = AdType.BANNER;
        private NativeAdsSize m_nativeAdsSize = new NativeAdsSize();

        private FullscreenAdOnScreenCallback m_fullScreenAdOnScreenCallbacks;
        private FullscreenAdFinishCallback m_fullScreenAdFinishCallbacks;
        private PauseUserMusicCallback m_pauseUserMusicCallbacks;
        private ResumeUserMusicCallback m_resumeUserMusicCallbacks;
        private IVAdsAvailableCallback m_ivAdsAvailableCallbacks;

        public void TriggerPointcut(string pointcutName)
        {
            CRM.CrmTriggerPointcut(pointcutName, null, null, null, null, null, null);
        }

        public bool IsIVAdsAvailable(string location)
        {
            return CRM.CheckActionAvailable(location, null, null, null, null, null, null);
        }

        /// <summary>
        /// onAdRequest runs synchronously, before the ads manager is asked to show the ad. onAdView
        /// and the reward callback come later, through the queued ad events.
        /// </summary>
        public void TriggerIVPointcut(AdsIvPointcutRequest request)
        {
            m_ivRequest = request;
            m_adTypeOnScreen = AdType.INCENTIVISED;
            if (request.onAdRequest != null)
            {
                request.onAdRequest();
            }
            AdsManager.ShowIncentivized(request.pointcutName);
        }

        public bool IsAdsOnScreen()
        {
            return m_isAdsOnScreen;
        }

        public AdType GetAdTypeOnScreen()
        {
            return m_adTypeOnScreen;
        }

        /// <summary>
        /// The stand-in's banner draws nothing, so there is nothing to take down.
        /// </summary>
        public void HideBanner()
        {
            Utility.Log("[GartaNix.Ads] HideBanner");
        }

        /// <summary>
        /// A shown interstitial finishes at once, so none is ever left to hide.
        /// </summary>
        public void HideInterstitial()
        {
            Utility.Log("[GartaNix.Ads] HideInterstitial");
        }

        public void HandleBackPressed()
        {
            GLAds.OnBackPressed();
        }

        public void SetNativeAdsSize(float x, float y, float width, float height)
        {
            // Each float is cast to uint, which drops any fraction: an x of 10.7 becomes 10. The
            // current screen size is passed along with the rectangle.
            m_nativeAdsSize.UpdateSize((uint)x, (uint)y, (uint)width, (uint)height, Screen.width, Screen.height);
        }

        public void RegisterFullScreenAdOnScreenCallback(FullscreenAdOnScreenCallback callback)
        {
            m_fullScreenAdOnScreenCallbacks += callback;
        }

        public void UnRegisterFullScreenAdOnScreenCallback(FullscreenAdOnScreenCallback callback)
        {
            m_fullScreenAdOnScreenCallbacks -= callback;
        }

        public void RegisterFullScreenAdFinishCallback(FullscreenAdFinishCallback callback)
        {
            m_fullScreenAdFinishCallbacks += callback;
        }

        public void UnRegisterFullScreenAdFinishCallback(FullscreenAdFinishCallback callback)
        {
            m_fullScreenAdFinishCallbacks -= callback;
        }

        public void RegisterPauseUserMusicCallback(PauseUserMusicCallback callback)
        {
            m_pauseUserMusicCallbacks += callback;
        }

        public void RegisterResumeUserMusicCallback(ResumeUserMusicCallback callback)
        {
            m_resumeUserMusicCallbacks += callback;
        }

        /// <summary>
        /// Every ad is available from the start, so no availability change is ever reported.
        /// </summary>
        public void RegisterIVAdsAvailableCallback(IVAdsAvailableCallback callback)
        {
            m_ivAdsAvailableCallbacks += callback;
        }

        public void UnRegisterIVAdsAvailableCallback(IVAdsAvailableCallback callback)
        {
            m_ivAdsAvailableCallbacks -= callback;
        }

        /// <summary>
        /// These three listener methods only enqueue; ProcessAdsEvent does the work during Update.
        /// </summary>
        void atlas.AdsManager.IAdsListener.OnFullScreenAdShow(string location)
        {
            m_eventQueue.Enqueue(new AdsEvent(EAdsEventType.AdsFullScreenShow, false, location));
        }

        void atlas.AdsManager.IAdsListener.OnFullScreenAdHide(string location, bool is3rdPartyAd)
        {
            m_eventQueue.Enqueue(new AdsEvent(EAdsEventType.AdsFullScreenHide, is3rdPartyAd, location));
        }

        void atlas.AdsManager.IAdsListener.OnIncentivizedReward(string location, bool success, string rewardName, int amount)
        {
            AdsIvRewardEvent ev = new AdsIvRewardEvent(EAdsEventType.IvReward, success, rewardName, amount);
            ev.Location = location;
            m_eventQueue.Enqueue(ev);
        }

        private void ProcessAdsEvent(AdsEvent ev)
        {
            switch (ev.eventName)
            {
                // Music listeners are paused before the on-screen listeners and onAdView run; on
                // hide the order is reversed, with music resumed last.
                case EAdsEventType.AdsFullScreenShow:
                    m_isAdsOnScreen = true;
                    if (m_pauseUserMusicCallbacks != null)
                    {
                        m_pauseUserMusicCallbacks();
                    }
                    if (m_fullScreenAdOnScreenCallbacks != null)
                    {
                        m_fullScreenAdOnScreenCallbacks();
                    }
                    if (m_ivRequest != null && m_ivRequest.onAdView != null)
                    {
                        m_ivRequest.onAdView();
                    }
                    break;
                case EAdsEventType.IvReward:
                    AdsIvRewardEvent reward = (AdsIvRewardEvent)ev;
                    if (reward.IsSuccess)
                    {
                        // Keeps a running total per reward name. Example: 10 coins already
                        // recorded plus a successful reward of 5 stores 15. A failed reward leaves
                        // the total unchanged, but the request's callback is still told of it.
                        m_adRewards[reward.RewardName] = GetAdRewardFromProfile(reward.RewardName) + reward.RewardAmount;
                    }
                    if (m_ivRequest != null && m_ivRequest.onIncentivizedAdReward != null)
                    {
                        m_ivRequest.onIncentivizedAdReward(reward.IsSuccess, reward.RewardName, reward.RewardAmount, reward.Location);
                    }
                    break;
                case EAdsEventType.AdsFullScreenHide:
                    m_isAdsOnScreen = false;
                    // Clearing the request here means a reward event that arrives after the hide
                    // finds no request and reaches no callback.
                    m_ivRequest = null;
                    m_adTypeOnScreen = AdType.BANNER;
                    if (m_fullScreenAdFinishCallbacks != null)
                    {
                        m_fullScreenAdFinishCallbacks(ev.is3rdPartyAds);
                    }
                    if (m_resumeUserMusicCallbacks != null)
                    {
                        m_resumeUserMusicCallbacks();
                    }
                    break;
            }
        }
        #endregion

        #region CRM
        private bool m_isConfigRefreshed;
        private string m_gameCampaignConfig;
        private JSONNode m_gameCampaign;
        private GameCampaignStatusType m_gameCampaignStatus = GameCampaignStatusType.NONE;
        private Action<string> m_configCallback;
        private bool m_isConfigDelivered;
        private Dictionary<string, int> m_adRewards = new Dictionary<string, int>();
        private Queue<RewardInfo> m_pendingRewards = new Queue<RewardInfo>();

        [AOT.MonoPInvokeCallback(typeof(CRM.CallbackDelegate_TriggerPointcut))]
        private static int OnTriggerPointcut(CRM.ActionType actionType, bool result, string jsondata)
        {
            CRMEvent ev = new CRMEvent();
            ev.actionType = actionType;
            ev.result = result;
            ev.jsondata = jsondata;
            Singleton<LoopWrapper>.Instance.m_eventQueue.Enqueue(ev);
            return 0;
        }

        [AOT.MonoPInvokeCallback(typeof(CRM.CallbackDelegate_ConfigRefreshed))]
        private static void OnCrmConfigRefreshed()
        {
            // Set directly, not through the queue; IsConfigRefreshed reads it.
            Singleton<LoopWrapper>.Instance.m_isConfigRefreshed = true;
        }

        [AOT.MonoPInvokeCallback(typeof(Gaia.CallbackDelegate_Response))]
        private static void OnGameCampaign(int errorCode, string config)
        {
            LoopWrapper wrapper = Singleton<LoopWrapper>.Instance;
            // A nonzero error code changes nothing, so the previous config and status stay in
            // place.
            if (errorCode == 0)
            {
                wrapper.m_gameCampaignStatus = GameCampaignStatusType.NORMAL;
                wrapper.m_gameCampaignConfig = config;
                wrapper.m_gameCampaign = JSON.Parse(config);
                // Re-arms delivery so Update passes this new config to the config callback once.
                wrapper.m_isConfigDelivered = false;
            }
        }

        private void ProcessCRMEvent(CRMEvent ev)
        {
            switch (ev.actionType)
            {
                case CRM.ActionType.CRM_LISTNER_INITIALIZE_CRM:
                    IsCRMInitialized = ev.result;
                    break;
                case CRM.ActionType.CRM_ACTION_GLADS_INTERSTITIAL:
                    m_adTypeOnScreen = AdType.INTERSTITIAL;
                    // The interstitial's location comes from the ads_location field of the
                    // action's JSON data.
                    AdsManager.ShowInterstitial(JsonUtility.FromJson<CrmJsonAdsData>(ev.jsondata).ads_location);
                    break;
                case CRM.ActionType.CRM_ACTION_GLADS_BANNER:
                    // The banner action is only logged; no banner is shown.
                    Utility.Log("[GartaNix.CRM] Banner " + ev.jsondata);
                    break;
            }
        }

        /// <summary>
        /// The answer comes to the action set by SetConfigCallbackAction, on the Update after both are there.
        /// </summary>
        public void GetGameCampaignConfig()
        {
            // Starts two requests: the CRM refresh, reported later through OnCrmConfigRefreshed,
            // and the campaign fetch, answered through OnGameCampaign.
            CRM.CrmRefreshConfigs();
            Gaia.GetGameCampaign(OnGameCampaign);
        }

        /// <summary>
        /// Resetting the flag means a config that has already arrived is delivered to this new
        /// callback on the next Update.
        /// </summary>
        public void SetConfigCallbackAction(Action<string> callback)
        {
            m_configCallback = callback;
            m_isConfigDelivered = false;
        }

        public GameCampaignStatusType GetGameCampaignStatus()
        {
            return m_gameCampaignStatus;
        }

        public bool IsConfigRefreshed()
        {
            return m_isConfigRefreshed;
        }

        /// <summary>
        /// 0 means the config sets no price, so the game's own default applies.
        /// </summary>
        public int GetItemPriceByName(string itemName)
        {
            // Reads a top-level key of the last campaign JSON. Example: with {"sword":150},
            // "sword" gives 150, and a missing key or no campaign yet gives 0.
            if (m_gameCampaign != null && m_gameCampaign.ContainsKey(itemName))
            {
                return m_gameCampaign[itemName].AsInt;
            }
            return 0;
        }

        /// <summary>
        /// The total of that reward given by ads so far.
        /// </summary>
        public int GetAdRewardFromProfile(string rewardName)
        {
            int amount;
            // TryGetValue leaves amount at 0 for a name no successful ad reward has added yet.
            m_adRewards.TryGetValue(rewardName, out amount);
            return amount;
        }

        public void AddPendingReward(string rewardName, int amount)
        {
            m_pendingRewards.Enqueue(new RewardInfo(rewardName, amount));
        }

        /// <summary>
        /// First in, first out; returns null rather than throwing when the queue is empty.
        /// </summary>
        public RewardInfo GetPendingReward()
        {
            return m_pendingRewards.Count > 0 ? m_pendingRewards.Dequeue() : null;
        }
        #endregion

        #region Pages
        public void ShowEULA()
        {
            ShowPage("EULA");
        }

        public void ShowPrivacyPolicy()
        {
            ShowPage("privacy policy");
        }

        public void ShowTermsOfUse()
        {
            ShowPage("terms of use");
        }

        public void ShowCustomerCare()
        {
            ShowPage("customer care");
        }

        public void ShowFacebookPageCustomURL()
        {
            ShowPage("Facebook page");
        }

        public void ShowIGP()
        {
            ShowPage("IGP");
        }

        public bool CanUseSystemRateGameFunction()
        {
            return Bridge.ATLAS_CanUseSystemRateGameFunction();
        }

        public void ShowGameReview(bool isSystemReview)
        {
            ShowPage("store review");
        }

        public void ShowGameUpdateVersion(bool isStorePage)
        {
            ShowPage("store update");
        }

        public void ShowCustomURL(string url, bool isExternal)
        {
            ShowPage(url);
        }

        /// <summary>
        /// Whether this build is made for the Ixtarex shop, as the loop config says.
        /// </summary>
        public bool IsIxtarexShop()
        {
            return GetLoopConfig().isIxtarexShop;
        }

        public string GetIxtarexShopDownloadLink(bool isBeta)
        {
            // Two native calls: the first gives the buffer size, which sets the StringBuilder's
            // capacity, and the second fills the builder with the link.
            int bufferSize = Bridge.ATLAS_GetIxtarexShopDownloadLinkBufferSize(isBeta);
            StringBuilder link = new StringBuilder(bufferSize);
            Bridge.ATLAS_GetIxtarexShopDownloadLink(link, bufferSize, isBeta);
            return link.ToString();
        }

        /// <summary>
        /// 0 no update, 1 optional, 2 required.
        /// </summary>
        public int GetVersionUpdateStatus()
        {
            return Gaia.GetVersionUpdateStatus();
        }

        public void GetAssetURL(string assetName, Action<int, string> callback)
        {
            // The answers reach the game on a later Update, as the SDK's do.
            Gaia.IrisGetAssetURL(assetName, delegate (int errorCode, string assetUrl) { m_eventQueue.Enqueue((Action)(() => callback(errorCode, assetUrl))); });
        }

        public void GetIrisAsset(string url, Action<string> callback)
        {
            // Only the asset text is passed on; the error code is not forwarded to the callback.
            Gaia.IrisGetAsset(url, delegate (int errorCode, string asset) { m_eventQueue.Enqueue((Action)(() => callback(asset))); });
        }

        private static void ShowPage(string page)
        {
            // Every page request in this class ends here and only writes the page name as one line
            // to standard error.
            Console.Error.WriteLine("[GartaNix] open " + page);
        }
        #endregion

        #region Push
        private string m_notificationSoundPath = string.Empty;

        public void AskForNotificationPermission()
        {
            Utility.Log("[GartaNix.Push] AskForNotificationPermission");
        }

        public void SetNotificationSoundPath(string soundPath)
        {
            m_notificationSoundPath = soundPath;
        }

        public void SendLocalPN(string title, string body, PushNotificationType.E_Type type, uint delaySec)
        {
            // Writes the notification as one line to standard error, including the delay in
            // seconds, the type string and the sound path set by SetNotificationSoundPath.
            Console.Error.WriteLine("[GartaNix] notification in " + delaySec + " s (" + PushNotificationType.GetString(type) + ", sound " + m_notificationSoundPath + "): " + title + " - " + body);
        }

        public void CancelAllLocalNotifications()
        {
            Console.Error.WriteLine("[GartaNix] notifications cancelled");
        }
        #endregion
    }

    /// <summary>
    /// The loop's own settings, from Resources/GartaNix/LoopConfig.json.
    /// </summary>
    [Serializable]
    public class LoopConfig
    {
        /// <summary>
        /// JsonUtility fills public fields by name, so these names have to match the keys in the
        /// JSON resource; a missing key leaves the field's default, such as false.
        /// </summary>
        public string version;
        public bool useAgeGate;
        public bool isIxtarexShop;
    }

    public enum ErrorCode
    {
        NO_ERROR = 0,
        /// <summary>
        /// Implicitly 1; Load returns it as an int.
        /// </summary>
        FILE_NOT_FOUND,
    }

    public enum GameCampaignStatusType
    {
        /// <summary>
        /// NONE until the first campaign fetch that returns error code 0 sets NORMAL.
        /// </summary>
        NONE,
        NORMAL,
    }

    /// <summary>
    /// Forwards each typed AddParameter and Send call unchanged to the wrapped trackingEvent, so
    /// that field has to be set before any of them is called.
    /// </summary>
    public class GLTrackingEvent : LoopWrapper.TrackingEvent
    {
        public atlas.Glot.Event trackingEvent;

        internal override void AddParameter(string parameterName, int value)
        {
            trackingEvent.AddParameter(parameterName, value);
        }
        internal override void AddParameter(string parameterName, uint value)
        {
            trackingEvent.AddParameter(parameterName, value);
        }
        internal override void AddParameter(string parameterName, string value)
        {
            trackingEvent.AddParameter(parameterName, value);
        }
        internal override void AddParameter(string parameterName, long value)
        {
            trackingEvent.AddParameter(parameterName, value);
        }
        internal override void AddParameter(string parameterName, ulong value)
        {
            trackingEvent.AddParameter(parameterName, value);
        }
        internal override void AddParameter(string parameterName, float value)
        {
            trackingEvent.AddParameter(parameterName, value);
        }
        internal override void AddParameter(string parameterName, double value)
        {
            trackingEvent.AddParameter(parameterName, value);
        }
        internal override void AddParameter(string parameterName, bool value)
        {
            trackingEvent.AddParameter(parameterName, value);
        }
        internal override void Send()
        {
            trackingEvent.Send();
        }
    }
}
