/*
 * Holds the shared data types of the LoopWrapper singleton together with its social-queue step and
 * user-profile logic. The singleton is a partial class that also implements the ads manager's
 * listener interface. Native callbacks such as GetPrivacyPolicyCallback are static and only
 * enqueue an event on the singleton's queue. SocialHelperUpdate and UserProfileUpdate later take
 * at most one queued item per call, so results are applied on whichever thread calls those update
 * methods. The user profile lives in the profile field, which WriteFile serializes with
 * JsonUtility and ReadFile replaces from the saved text. Start_UserProfile must run before any
 * privacy-policy result is enqueued or drained, because it creates that queue.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using AOT;
using atlas;
using atlas.OnlineFramework;
using atlas.OnlineLibsUtils;
using GartaNix.SimpleJSON;

namespace GartaNix
{
    public partial class LoopWrapper : Singleton<LoopWrapper>, atlas.AdsManager.IAdsListener
    {
        #region Wrapper Event
        /// <summary>
        /// Empty base type. AdsEvent derives from it, so any ads event can be held through a
        /// BaseCallback reference.
        /// </summary>
        private class BaseCallback
        {
        }

        /// <summary>
        /// Carries a numeric status and a text message together as one event object.
        /// </summary>
        private class BridgeInitializedEvent
        {
            public int status;
            public string message;
        }

        private class UserMusicStatusChangedEvent
        {
            public bool isPlaying;
        }

        private class GaiaInitEvent
        {
            /// <summary>
            /// Operation code, error code and raw response are kept together so that one queued
            /// object carries a whole result.
            /// </summary>
            public Gaia.GaiaOperationCode gaiaOperationCode;
            public Gaia.GaiaErrorCode gaiaErrorCode;
            public string response;
        }
        #endregion
        #region SocialHelper
        /// <summary>
        /// Public and non-readonly, so any caller can replace the identifier at runtime before it
        /// is read.
        /// </summary>
        public static string LeaderboardID = "YOUR_LEADERBOARD_ID";
        /// <summary>
        /// Unlike the public IDs around it, this prefix is readonly and private, so it stays fixed
        /// for the lifetime of the type.
        /// </summary>
        private static readonly string PLAYER_PREF_KEYSPACE = "Loop.";
        /// <summary>
        /// Static, non-readonly string fields, so callers can assign their own identifiers before
        /// use.
        /// </summary>
        public class AchievementID
        {
            public static string GROWTHEPLANT_DUMMY_DEV_TEST_1 = "YOUR_ACHIEVEMENT_ID_1";
            public static string GROWTHEPLANT_DUMMY_DEV_TEST_2 = "YOUR_ACHIEVEMENT_ID_2";
            public static string GROWTHEPLANT_DUMMY_DEV_TEST_3 = "YOUR_ACHIEVEMENT_ID_3";
        }

        /// <summary>
        /// Converts in both directions between the LanguageCode enum and short lowercase language
        /// strings.
        /// </summary>
        public class Language
        {
            public enum LanguageCode { English, French, German, Spanish, Russian, Indonesian, Vietnamese, Thai, Korean, Chinese, Malaysia };
            private const string EN = "en";
            private const string FR = "fr";
            private const string DE = "de";
            private const string ES = "es";
            private const string SP = "sp";
            private const string BR = "br";
            private const string BZ = "bz";
            private const string RU = "ru";
            private const string IN = "in";
            private const string ID = "id";
            private const string VI = "vi";
            private const string VN = "vn";
            private const string JA = "ja";
            private const string JP = "jp";
            private const string TH = "th";
            private const string KO = "ko";
            private const string KR = "kr";
            private const string CN = "cn";
            private const string CS = "cs";
            private const string ZH = "zh";
            private const string ZT = "zt";
            private const string MS = "ms";

            /// <summary>
            /// Maps each enum member to exactly one code. Any value outside the enum, such as
            /// (LanguageCode)42, falls to the default and gives "en". For every enum member,
            /// passing this result to GetLanguageCode returns the same member. For example,
            /// Indonesian gives "id", and "id" maps back to Indonesian.
            /// </summary>
            public static string GetLanguageString(LanguageCode lang)
            {
                switch (lang)
                {
                    case LanguageCode.English:
                        return EN;
                    case LanguageCode.French:
                        return FR;
                    case LanguageCode.German:
                        return DE;
                    case LanguageCode.Spanish:
                        return ES;
                    case LanguageCode.Russian:
                        return RU;
                    case LanguageCode.Indonesian:
                        return ID;
                    case LanguageCode.Vietnamese:
                        return VI;
                    case LanguageCode.Thai:
                        return TH;
                    case LanguageCode.Korean:
                        return KO;
                    case LanguageCode.Chinese:
                        return ZH;
                    case LanguageCode.Malaysia:
                        return MS;
                    default:
                        return EN;
                }
            }

            /// <summary>
            /// The match is exact and case-sensitive: "fr" gives French, but "FR", "fr-FR", null or
            /// "" fall to the default and give English. Two aliases are accepted, "in" or "id" for
            /// Indonesian and "vi" or "vn" for Vietnamese.
            /// </summary>
            public static LanguageCode GetLanguageCode(string lang)
            {
                switch (lang)
                {
                    case "en":
                        return LanguageCode.English;
                    case "fr":
                        return LanguageCode.French;
                    case "de":
                        return LanguageCode.German;
                    case "es":
                        return LanguageCode.Spanish;
                    case "ru":
                        return LanguageCode.Russian;
                    case "in":
                    case "id":
                        return LanguageCode.Indonesian;
                    case "vi":
                    case "vn":
                        return LanguageCode.Vietnamese;
                    case "th":
                        return LanguageCode.Thai;
                    case "ko":
                        return LanguageCode.Korean;
                    case "zh":
                        return LanguageCode.Chinese;
                    case "ms":
                        return LanguageCode.Malaysia;
                    default:
                        return LanguageCode.English;
                }
            }


        }
        /// <summary>
        /// Fields start as empty strings rather than null, because the constructor calls Clear.
        /// </summary>
        protected class FacebookUserInfo
        {
            public string UID;
            public string Avatar;
            public string UserName;
            public string AccessToken;

            public FacebookUserInfo()
            {
                Clear();
            }

            /// <summary>
            /// Resets to empty strings, not null. Checks such as string.IsNullOrEmpty(AccessToken)
            /// in SocialHelperUpdate then treat a cleared user as having no token.
            /// </summary>
            public void Clear()
            {
                UID = String.Empty;
                Avatar = String.Empty;
                UserName = String.Empty;
                AccessToken = String.Empty;
            }
        }

        /// <summary>
        /// Holds typed values as strings in a private dictionary. Each Add method converts to a
        /// string and each Get method converts back.
        /// </summary>
        protected class SocialEvent
        {
            public SNS SNSType;
            public SocialRequestType RequestType;
            public SocialResultType ResultType;

            /// <summary>
            /// Keys are unique. Adding the same key twice makes Dictionary.Add throw an
            /// ArgumentException instead of overwriting the value.
            /// </summary>
            Dictionary<string, string> data;


            public SocialEvent()
            {
                data = new Dictionary<string, string>();
                RequestType = SocialRequestType.NONE;
                ResultType = SocialResultType.NONE;
            }

            /// <summary>
            /// A missing key or text that does not parse returns false. A value stored by
            /// AddBoolData is "True" or "False", which bool.TryParse reads back correctly.
            /// </summary>
            public bool GetBoolData(string key)
            {
                string val = string.Empty;
                if (data.TryGetValue(key, out val))
                {
                    bool res = false;
                    bool.TryParse(val, out res);
                    return res;
                }
                return false;
            }
            public void AddBoolData(string key, bool bValue)
            {
                data.Add(key, bValue.ToString());
            }
            /// <summary>
            /// A missing key gives 0, and so does text that does not parse as an int. For example,
            /// "12" gives 12, while "12.5" or "abc" give 0 because TryParse leaves res at 0.
            /// </summary>
            public int GetIntData(string key)
            {
                string val = string.Empty;
                if (data.TryGetValue(key, out val))
                {
                    int res = 0;
                    int.TryParse(val, out res);
                    return res;
                }
                return 0;
            }
            public void AddIntData(string key, int iValue)
            {
                data.Add(key, iValue.ToString());
            }

            /// <summary>
            /// Returns null, not an empty string, when the key is missing, because TryGetValue
            /// overwrites val with the default value.
            /// </summary>
            public string GetStringData(string key)
            {
                string val = string.Empty;
                data.TryGetValue(key, out val);
                return val;
            }
            public void AddStringData(string key, string strValue)
            {
                data.Add(key, strValue);
            }
        }

        /// <summary>
        /// Each call handles at most one queued social event and at most one pending request. A
        /// backlog therefore drains one item per call.
        /// </summary>
        private void SocialHelperUpdate()
        {
            // Process the first event
            if (_queuedSocialEvents.Count > 0)
            {
                ProcessSocialEvent(_queuedSocialEvents.Dequeue());
            }

            // Only process the first required if no request are running
            if (_queuedSocialRequests.Count > 0 && !_isRunningSocialRequest)
            {
                // _isRunningSocialRequest keeps requests strictly one at a time. A queued request
                // waits in the queue until the running one has cleared the flag.
                ProcessPendingRequest(_queuedSocialRequests.Dequeue());
            }

            // If the import friend request is available
            if (_shouldImportFriend && m_credential.StartsWith("facebook:") && !string.IsNullOrEmpty(_facebookUserInfo.AccessToken))
            {
                Utility.Log("[GartaNix.SocialHelper] SocialHelperUpdate() Import friends...");

                // The flag is cleared before the call starts. This stops the import from being
                // started again on every following update while the result is still outstanding.
                _shouldImportFriend = false;
                Gaia.CallbackDelegate_ImportFriends callback_ImportFriends = new Gaia.CallbackDelegate_ImportFriends(OsirisImportFriendsResult);
                Gaia.OsirisImportFriends(_facebookUserInfo.AccessToken, callback_ImportFriends);
            }
        }

        #endregion

        #region TrackingEvents
        /// <summary>
        /// Every method here is an empty virtual. A plain TrackingEvent accepts parameters and Send
        /// calls without doing anything, and subclasses override these methods to take effect.
        /// </summary>
        public class TrackingEvent
        {
            internal virtual void AddParameter(string parameterName, int value)
            {
            }
            internal virtual void AddParameter(string parameterName, uint value)
            {
            }
            internal virtual void AddParameter(string parameterName, string value)
            {
            }
            internal virtual void AddParameter(string parameterName, long value)
            {
            }
            internal virtual void AddParameter(string parameterName, ulong value)
            {
            }
            internal virtual void AddParameter(string parameterName, float value)
            {
            }
            internal virtual void AddParameter(string parameterName, double value)
            {
            }
            internal virtual void AddParameter(string parameterName, bool value)
            {
            }
            internal virtual void Send()
            {
            }
        }

        [LoopDummyMethodInfo(DummyBody = "return new TrackingEvent();")]
        public TrackingEvent CreateTrackingEvent(int id)
        {
            // Returns the GLTrackingEvent subclass wrapped around a new atlas.Glot.Event. The id
            // passed in becomes the event's type through SetType.
            GLTrackingEvent newEvent = new GLTrackingEvent();
            newEvent.trackingEvent = new atlas.Glot.Event();
            newEvent.trackingEvent.SetType(id);

            return newEvent;
        }
        #endregion
      
        #region UserProfile

        /// <summary>
        /// One queued result from a native profile callback. It is processed later by
        /// ProcessUserProfileEvent.
        /// </summary>
        private class UserProfileEvent
        {
            internal UserProfileEventType type;
            internal int errorCode;
            internal string jsondata;
        }

        public enum ACTION_RESULT
        {
            SUCCESSFUL, GAIA_NOT_INIT_ERROR, NOT_STARTED, IS_RUNNING, CACHE_FILE_NOT_EXIST, SAVE_TO_CACHE_FILE, CALLBACK, UNKNOWN_ERROR
        }
        public enum COMPLIANT_TYPE
        {
            /// <summary>
            /// NOT_SET is an alias of UNCHECKED, so both names share the value 0. This is also
            /// default(COMPLIANT_TYPE), so a compliance field that was never assigned reads as
            /// UNCHECKED.
            /// </summary>
            UNCHECKED, NOT_SET = UNCHECKED, GDPR_FALSE, COPPA_FALSE, TRUE
        }

        private void Start_UserProfile()
        {
            // Creates the queue that GetPrivacyPolicyCallback fills and UserProfileUpdate drains.
            // Both methods use it without a null check, so this must run first.
            m_UserProfileEventQueue = new Queue<UserProfileEvent>();
        }

        [LoopDummyMethodInfo(DummyBody = "return ACTION_RESULT.SUCCESSFUL;")]
        public ACTION_RESULT SetAge(uint age)
        {
            Utility.Log("[GartaNix.UserProfile] Set age: " + age);

            // Only ages from 1 to 99 are stored. For an age of 25, the birthday becomes today's
            // date 25 years earlier, kept as a long date string. The country is filled from the
            // device only when it is empty.
            if (age > 0 && age < 100)
            {
                profile.age = age;
                DateTime birthday = DateTime.Now;
                birthday = birthday.AddYears(-(int)age);
                profile.birthday = birthday.ToLongDateString();

                if (String.IsNullOrEmpty(profile.country))
                {
                    profile.country = DeviceInfo.GetCountryCode();
                }

                WriteFile();
            }
            else
            {
                Utility.LogError("[GartaNix.UserProfile] Invalid age number. It must be between 1-99.");
            }

            // This step runs whether or not the age was accepted above. For an out-of-range age,
            // the request uses the age already held in profile.
            if (Singleton<LoopWrapper>.Instance.IsGaiaInit())
            {
                Utility.Log("[GartaNix.UserProfile] ATLAS_SetUserAge " + age);

                UserProfile.CallbackDelegate_GetPrivacyPolicy cb_GetPrivacyPolicy = new UserProfile.CallbackDelegate_GetPrivacyPolicy(GetPrivacyPolicyCallback);
                // The privacy-policy answer arrives through the static GetPrivacyPolicyCallback,
                // which only enqueues it. Compliance is applied later, in UserProfileUpdate.
                UserProfile.GetPrivacyPolicy(profile.country, (int)profile.age, cb_GetPrivacyPolicy);

                return ACTION_RESULT.SUCCESSFUL;
            }
            Utility.Log("[GartaNix.UserProfile] SetAge ACTION_RESULT.GAIA_NOT_INIT_ERROR");
            return ACTION_RESULT.GAIA_NOT_INIT_ERROR;
        }

        [LoopDummyMethodInfo(DummyBody = "return ACTION_RESULT.SUCCESSFUL;")]
        public ACTION_RESULT SetGender(Gender gender)
        {
            Utility.Log("[GartaNix.UserProfile] SetGender: " + gender.ToString() + ":" + (uint)gender);
            // DECLINED is not stored. If the saved profile already holds MALE or FEMALE, that
            // saved value is sent instead.
            if(gender == Gender.DECLINED)
            {
                ReadFile();
                if (profile.gender == Gender.FEMALE || profile.gender == Gender.MALE)
                {
                    gender = profile.gender;
                }
            }else if(gender != Gender.UNKNOWN)
            {
                profile.gender = gender;
                WriteFile();
            }

            if (Singleton<LoopWrapper>.Instance.IsGaiaInit())
            {
                Utility.Log("[GartaNix.UserProfile] ATLAS_SetUserGender " + gender);
 
                UserProfile.CallbackDelegate_SetGender cb_SetGender = new UserProfile.CallbackDelegate_SetGender(SetGenderCallback);
                UserProfile.SetUserGender((uint)gender, true, cb_SetGender);

                return ACTION_RESULT.SUCCESSFUL;
            }
            Utility.Log("[GartaNix.UserProfile] SetGender ACTION_RESULT.GAIA_NOT_INIT_ERROR");
            return ACTION_RESULT.GAIA_NOT_INIT_ERROR;
        }

        /// <summary>
        /// The getter first tries the saved file. If no name is found, it generates one in memory
        /// only, so that name is saved only by a later WriteFile.
        /// </summary>
        public string Username
        {
            get
            {
                if (String.IsNullOrEmpty(profile.username))
                {
                    ReadFile();
                    if (String.IsNullOrEmpty(profile.username))
                    {
                        profile.username = GetRandomUsername();
                    }
                }
                Utility.Log("[GartaNix.UserProfile] Get Username: " + profile.username);
                return profile.username;
            }
            set
            {
                // A null or empty value is replaced by a generated name, so the saved profile
                // never gets an empty username through this setter.
                if (String.IsNullOrEmpty(value))
                {
                    profile.username = GetRandomUsername();
                }
                else
                {
                    profile.username = value;
                }
                Utility.Log("[GartaNix.UserProfile] Set Username: " + profile.username);
                WriteFile();
            }
        }

        private string GetRandomUsername()
        {
            // The seed is the current millisecond (0 to 999), so only 1000 different sequences are
            // possible. Next(1, 99999) gives 1 to 99998, padded to five digits: for example, 42
            // gives "Player00042".
            System.Random random = new System.Random(DateTime.Now.Millisecond);
            return "Player" + random.Next(1, 99999).ToString("00000");
        }

        public float BestScore
        {
            get
            {
                return profile.bestScore;
            }
            set
            {
                // Only a higher score is kept and saved. An equal or lower value is ignored, so
                // this setter can never lower the best score.
                if (value > profile.bestScore)
                {
                    profile.bestScore = value;
                    WriteFile();
                }
            }
        }

        /// <summary>
        /// Changes only the in-memory value. The saved file keeps the old score until something
        /// calls WriteFile.
        /// </summary>
        public void ResetBestScore()
        {
            profile.bestScore = 0;
        }

        void WriteFile()
        {
            Utility.Log("[GartaNix.UserProfile] Write text to file " + profileFileName);
            // JsonUtility serializes the whole profile object, so every serialized field is
            // rewritten on each save.
            string data = JsonUtility.ToJson(profile);
            Utility.Log("[GartaNix.UserProfile] WriteFile data = " + data);
            Singleton<LoopWrapper>.Instance.SaveFileUnSafe(profileFileName, data);
        }

        bool ReadFile()
        {
            Utility.Log("[GartaNix.UserProfile] Read file from " + profileFileName);
            // An empty result leaves the in-memory profile as it is. Non-empty text replaces the
            // entire profile object, discarding any values not yet written.
            string data = Singleton<LoopWrapper>.Instance.LoadFileUnSafe(profileFileName);
            if (data.Length > 0)
            {
                profile = JsonUtility.FromJson<Profile>(data);
                Utility.Log("[GartaNix.UserProfile] age = " + profile.age.ToString());
                Utility.Log("[GartaNix.UserProfile] gender = " + profile.gender.ToString());
                Utility.Log("[GartaNix.UserProfile] isAgeSentToSeshat = " + profile.isCheckAgePrivacyPolicy.ToString());
            } 
            // Reports whether an age is known. It returns true when age is above 0, whether that
            // age came from the file or was already in memory.
            if(profile.age > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike SetAge, this applies no 1 to 99 range check and makes no network call. It only
        /// updates the age and birthday and saves them.
        /// </summary>
        public void WriteAgeToSaveFile(uint age)
        {
            profile.age = age;
            DateTime birthday = DateTime.Now;
            birthday = birthday.AddYears(-(int)age);
            profile.birthday = birthday.ToLongDateString();
            WriteFile();
        }

        uint GetAgeFromSaveFile()
        {
            ReadFile();
            return profile.age;
        }

        public string GetCountryCode()
        {
            if (profile.country == null || profile.country.Length == 0)
            {
                profile.country = DeviceInfo.GetCountryCode();
            }
            return profile.country;
        }

        [LoopDummyMethodInfo(DummyBody = "return 18;")]
        public uint GetAge()
        {
            // 0 means no age yet, so the file is tried. If the file has no age either, 0 is
            // returned.
            if (profile.age == 0)
            {
                GetAgeFromSaveFile();
            }
            return profile.age;
        }

        /// <summary>
        /// The profile is saved only when the derived age is between 1 and 99 and differs from the
        /// stored age. This avoids a write on every call.
        /// </summary>
        public void UpdateAgeFromBirthday()
        {
            uint age = GetAgeFromBirthday();
            if (age > 0 && age < 100 && age != profile.age)
            {
                profile.age = age;
                WriteFile();
            }
        }

        [LoopDummyMethodInfo(DummyBody = "return 18;")]
        public uint GetAgeFromBirthday()
        {
            // A missing or empty birthday gives 0, and so does text that DateTime.Parse rejects,
            // through the catch block.
            if (profile.birthday != null && profile.birthday.Length > 0)
            {
                try
                {

                    DateTime date = DateTime.Parse(profile.birthday);
                    TimeSpan timeSpan = DateTime.Now - date;
                    // Divides elapsed days by 365 and truncates the result to a whole number. For
                    // example, 3653 days gives 10.008, which becomes 10. A birthday in the future
                    // gives a negative value, and its cast to uint is not meaningful.
                    double age = timeSpan.TotalDays / 365;
                    return (uint)age;
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }

        public void SendUserProfile()
        {
            ACTION_RESULT result = this.SendUserProfileToGaia();
            // If the connection is not initialized yet, exactly one retry is handed to
            // JobScheduler along with timeWaitSendAgeToGaia. The retry's result is ignored, so no
            // further attempt follows from here.
            if (result == ACTION_RESULT.GAIA_NOT_INIT_ERROR)
            {
                JobScheduler.AddJobs(() =>
                {
                    this.SendUserProfileToGaia();
                }, timeWaitSendAgeToGaia);
            }
        }

        private ACTION_RESULT SendUserProfileToGaia()
        {
            Utility.Log("[GartaNix.UserProfile] SendUserProfileToGaia");
            if (Singleton<LoopWrapper>.Instance.IsGaiaInit())
            {
                // The profile is reloaded from the file before it is sent. GetAgeFromSaveFile then
                // reads the file a second time to get the age.
                ReadFile();
                if (GetAgeFromSaveFile() > 0)
                {
                    Utility.Log("[GartaNix.UserProfile] ATLAS_SetUserAge: " + profile.age);
                    Utility.Log("[GartaNix.UserProfile] ATLAS_SetUserGender: " + profile.gender);

                    if (profile.age > 0)
                    {
                        UserProfile.CallbackDelegate_GetPrivacyPolicy cb_GetPrivacyPolicy = new UserProfile.CallbackDelegate_GetPrivacyPolicy(GetPrivacyPolicyCallback);
                        UserProfile.GetPrivacyPolicy(profile.country, (int)profile.age, cb_GetPrivacyPolicy);
                    }
                    // The gender is sent only when it is known. The age request above runs
                    // independently of the gender.
                    if(profile.gender != Gender.UNKNOWN)
                    {
                        UserProfile.CallbackDelegate_SetGender cb_SetGender = new UserProfile.CallbackDelegate_SetGender(SetGenderCallback);
                        UserProfile.SetUserGender((uint)profile.gender, true, cb_SetGender);
                    }
                }
                else
                {
                    // With no saved age and the age gate turned off, fixed values are sent
                    // instead: age 18 for the privacy policy and gender value 1.
                    if (!this.GetLoopConfig().useAgeGate)
                    {
                        UserProfile.CallbackDelegate_GetPrivacyPolicy cb_GetPrivacyPolicy = new UserProfile.CallbackDelegate_GetPrivacyPolicy(GetPrivacyPolicyCallback);
                        UserProfile.GetPrivacyPolicy(profile.country, 18, cb_GetPrivacyPolicy);

                        UserProfile.CallbackDelegate_SetGender cb_SetGender = new UserProfile.CallbackDelegate_SetGender(SetGenderCallback);
                        UserProfile.SetUserGender(1, true, cb_SetGender);
                    }
                    else
                    {
                        Utility.Log("[GartaNix.UserProfile] CACHE_FILE_NOT_EXIST");
                        // With the age gate on and no saved age, nothing is sent. The caller
                        // receives CACHE_FILE_NOT_EXIST.
                        return ACTION_RESULT.CACHE_FILE_NOT_EXIST;
                    }
                }
                return ACTION_RESULT.SUCCESSFUL;
            }
            Utility.Log("[GartaNix.UserProfile] GAIA_NOT_INIT_ERROR");
            return ACTION_RESULT.GAIA_NOT_INIT_ERROR;
        }

        /// <summary>
        /// Static, with MonoPInvokeCallback, so native code can call it under AOT. It only logs,
        /// and the error code does not change any state.
        /// </summary>
        [AOT.MonoPInvokeCallbackAttribute(typeof(UserProfile.CallbackDelegate_SetGender))]
        public static void SetGenderCallback(int errorCode)
        {
            Utility.Log("[GartaNix.UserProfile] SetGenderCallback errorCode = " + errorCode);
        }

        [AOT.MonoPInvokeCallbackAttribute(typeof(UserProfile.CallbackDelegate_GetPrivacyPolicy))]
        public static void GetPrivacyPolicyCallback(int errorCode, PrivacyPolicyData responseData)
        {
            Utility.Log("[GartaNix.UserProfile] GetPrivacyPolicyCallback errorCode = " + errorCode);
            Utility.Log("[GartaNix.UserProfile] GetPrivacyPolicyCallback privacyPolicyRawAnswer = " + responseData.privacyPolicyRawAnswer);
            Utility.Log("[GartaNix.UserProfile] GetPrivacyPolicyCallback age = " + responseData.age);

            // Static native callback, so it does no profile work here. It packs the raw answer and
            // error code into an event on the singleton's queue, and UserProfileUpdate handles it
            // later.
            UserProfileEvent ev = new UserProfileEvent();
            ev.jsondata = responseData.privacyPolicyRawAnswer;
            ev.errorCode = errorCode;
            ev.type = UserProfileEventType.PRIVACY_POLICY_CALLBACK;

            Singleton<LoopWrapper>.Instance.m_UserProfileEventQueue.Enqueue(ev);
        }

        /// <summary>
        /// The += and -= operators combine delegates. Registering the same handler twice makes it
        /// run twice, and each unregister removes one copy.
        /// </summary>
        public void RegisterSetAgeCallback(SetAgeCallback cb)
        {
            setAgeHandlers += cb;
        }

        public void UnRegisterSetAgeCallback(SetAgeCallback cb)
        {
            setAgeHandlers -= cb;
        }

        private void UserProfileUpdate()
        {
            // Handles at most one queued profile event per call.
            if(m_UserProfileEventQueue.Count > 0)
            {
                UserProfileEvent ev = m_UserProfileEventQueue.Dequeue();
                ProcessUserProfileEvent(ev);
            }
        }

        private void ProcessUserProfileEvent(UserProfileEvent ev)
        {
            switch (ev.type)
            {
                case UserProfileEventType.PRIVACY_POLICY_CALLBACK:
                    // A non-zero error code drops the event. The profile is not changed and
                    // setAgeHandlers are not invoked.
                    if (ev.errorCode == 0)
                    {
                        ParsePrivacyPolicyRawAnswer(ev.jsondata);
                        // Saves the compliance value just parsed, then passes it to the registered
                        // handlers. If no handler is registered, the ?. operator skips the call.
                        Singleton<LoopWrapper>.Instance.WriteFile();
                        setAgeHandlers?.Invoke(Singleton<LoopWrapper>.Instance.profile.isCompliant);
                    }
                    break;                  
            }
        }

        /// <summary>
        /// Sets profile.isCompliant from the first region key found, checked in this order: GDPR,
        /// COPPA, ITALY. A region key without a "compliant" entry leaves the previous value in
        /// place. A false result gives COPPA_FALSE only for COPPA; a false result from GDPR, ITALY
        /// or the fallback gives GDPR_FALSE.
        /// </summary>
        private void ParsePrivacyPolicyRawAnswer(string privacyPolicyRawAnswer)
        {
            if (String.IsNullOrEmpty(privacyPolicyRawAnswer))
            {
                return;
            }
            JSONNode ppRawData = JSON.Parse(privacyPolicyRawAnswer);
            if (ppRawData.ContainsKey("GDPR"))
            {
                if (ppRawData["GDPR"].ContainsKey("compliant"))
                {
                    bool isCompliant = ppRawData["GDPR"]["compliant"].AsBool;
                    if (isCompliant)
                    {
                        Singleton<LoopWrapper>.Instance.profile.isCompliant = COMPLIANT_TYPE.TRUE;
                    }
                    else
                    {
                        Singleton<LoopWrapper>.Instance.profile.isCompliant = COMPLIANT_TYPE.GDPR_FALSE;
                    }
                }
            } else if (ppRawData.ContainsKey("COPPA"))
            {
                if (ppRawData["COPPA"].ContainsKey("compliant"))
                {
                    bool isCompliant = ppRawData["COPPA"]["compliant"].AsBool;
                    if (isCompliant)
                    {
                        Singleton<LoopWrapper>.Instance.profile.isCompliant = COMPLIANT_TYPE.TRUE;
                    }
                    else
                    {
                        Singleton<LoopWrapper>.Instance.profile.isCompliant = COMPLIANT_TYPE.COPPA_FALSE;
                    }
                }
            }
            else if (ppRawData.ContainsKey("ITALY"))
            {
                if (ppRawData["ITALY"].ContainsKey("compliant"))
                {
                    bool isCompliant = ppRawData["ITALY"]["compliant"].AsBool;
                    if (isCompliant)
                    {
                        Singleton<LoopWrapper>.Instance.profile.isCompliant = COMPLIANT_TYPE.TRUE;
                    }
                    else
                    {
                        Singleton<LoopWrapper>.Instance.profile.isCompliant = COMPLIANT_TYPE.GDPR_FALSE;
                    }
                }
            }
            else
            {
                // Fallback when no known region key is present. Every child that has a "compliant"
                // entry must be true, and children without that entry are ignored. For example,
                // {"A":{"compliant":true},"B":{"compliant":false}} gives GDPR_FALSE, while an
                // answer with no such children gives TRUE.
                bool isAllCompliant = true;
                foreach (JSONNode child in ppRawData.Children)
                {
                    if (child.ContainsKey("compliant"))
                    {
                        isAllCompliant = isAllCompliant && child["compliant"].AsBool;
                    }
                }

                if (isAllCompliant)
                {
                    Singleton<LoopWrapper>.Instance.profile.isCompliant = COMPLIANT_TYPE.TRUE;
                }
                else
                {
                    Singleton<LoopWrapper>.Instance.profile.isCompliant = COMPLIANT_TYPE.GDPR_FALSE;
                }
            }

        }

        [LoopDummyMethodInfo(DummyBody = "return COMPLIANT_TYPE.TRUE;")]
        public COMPLIANT_TYPE GetCompliantType()
        {
            // Returns the in-memory value without reading the file. Before any privacy-policy
            // answer, or before ReadFile loads a saved value, this is UNCHECKED.
            return profile.isCompliant;
        }
        #endregion

        #region Ads
 
        private struct AYCE_Data
        {
            public string client_id;
            public string igp_code;
            public string version;
            public string pid;
            public string ggi;
            public string game_operator;
            public string facebook_page;
            public string drm_type;
        }

        /// <summary>
        /// The values can be set only through UpdateSize, and the properties are read-only. Until
        /// UpdateSize is called, every value is 0.
        /// </summary>
        private class NativeAdsSize
        {
            private UInt32 x, y, size_x, size_y;
            private Int32 width, height;

            public NativeAdsSize()
            {
            }

            public UInt32 X { get { return x; } }
            public UInt32 Y { get { return y; } }
            public UInt32 Size_X { get { return size_x; } }
            public UInt32 Size_Y { get { return size_y; } }
            public Int32 Width { get { return width; } }
            public Int32 Height { get { return height; } }

            public void UpdateSize(uint x, uint y, uint size_x, uint size_y, int width, int height)
            {
                Utility.Log("[AdsHelper] Init Native Size x(" + x + "), y(" + y + "), size_x(" + size_x + "), size_y(" + size_y + "), width(" + width + "), height(" + height + ")");
                this.x = x;
                this.y = y;
                this.size_x = size_x;
                this.size_y = size_y;
                this.width = width;
                this.height = height;
            }
        }


        public enum AdType
        {
            BANNER, INTERSTITIAL, NATIVE, INCENTIVISED
        }

        protected enum EAdsEventType
        {
            PauseMusic,ResumeMusic, AdsLoaded, AdsFullScreenShow, AdsFullScreenHide, AdsClick, AdsRequest, AdsChangeProvider, AdsRedirect, AdsMRAIDShow, AdsMRAIDHide, AdsSendTracking, IvAvailable, IvRequest, IvLoaded, IvView, IvFinish, IvRewardDeliveryCheck, IvReward, IvError, InterstitialError, InterstitialFinished, OrientationLock

        }

        private class AdsEvent : BaseCallback
        {
            /// <summary>
            /// The event kind and the 3rd-party flag are readonly after construction. Location
            /// stays assignable, so subclasses can set it.
            /// </summary>
            public readonly EAdsEventType eventName;
            public readonly bool is3rdPartyAds;
            public string Location;

            public AdsEvent(EAdsEventType evType, bool is3rdPartyAds = false, string location = "") : base()
            {
                eventName = evType;
                this.is3rdPartyAds = is3rdPartyAds;
                this.Location = location;
            }
        }

        private class AdsIvAvailableEvent : AdsEvent
        {
            public readonly atlas.AdsManager.AvailabilityStatus Status;

            /// <summary>
            /// The base constructor receives the default empty location. Location is then
            /// overwritten with the value passed in here.
            /// </summary>
            public AdsIvAvailableEvent(atlas.AdsManager.AvailabilityStatus status, string location) : base(EAdsEventType.IvAvailable)
            {
                Status = status;
                this.Location = location;
            }
        }

        private class AdsIvRewardEvent : AdsEvent
        {
            public string RewardName;
            public int RewardAmount;
            public bool IsSuccess;

            /// <summary>
            /// The caller chooses the event kind through the type parameter, so one class carries
            /// both reward-delivery and reward results. Name and amount default to "" and 0.
            /// </summary>
            public AdsIvRewardEvent(EAdsEventType type, bool res, string name = "", int amout = 0) : base(type)
            {
                RewardName = name;
                RewardAmount = amout;
                IsSuccess = res;
            }
        }

        private class AdsOrientationEvent : AdsEvent
        {
            public OnlineLibsOrientationHelper.Orientation orientation;

            public AdsOrientationEvent(OnlineLibsOrientationHelper.Orientation orientationValue) : base(EAdsEventType.OrientationLock)
            {
                orientation = orientationValue;
            }
        }

        /// <summary>
        /// Receives the success flag, the reward name and amount, and the location.
        /// </summary>
        public delegate void AdsIvReward(bool res, string rewardName, int amount, string location);

        public class AdsIvPointcutRequest
        {
            public readonly string pointcutName;

            /// <summary>
            /// Readonly and fixed at construction. It defaults to false when only a pointcut name
            /// is given.
            /// </summary>
            public readonly bool waitingForDelivery;
            public Action onAdRequest;
            public Action onAdLoaded;
            public Action onAdView;
            public Action<bool> onAdFinished;
            public AdsIvReward onIncentivizedAdReward;
            public Action onAdError;

            public AdsIvPointcutRequest(string pointcutName, bool waitingForDelivery = false)
            {
                this.pointcutName = pointcutName;
                this.waitingForDelivery = waitingForDelivery;
            }
        }

        public class AdsIvWaitingDeliveryCheck
        {
            public readonly string pointcutName;

            public AdsIvReward onIncentivizedAdReward;
            /// <summary>
            /// Defaults to 3 seconds for each new instance, and any instance can change it.
            /// </summary>
            public float timeOutSec = 3f;

            public AdsIvWaitingDeliveryCheck(string pointcutName)
            {
                this.pointcutName = pointcutName;
            }
        }

        #endregion

        #region CRM
        /// <summary>
        /// The Serializable attribute with public fields lets Unity's JsonUtility map these classes
        /// by field name. Renaming a field changes the JSON key it reads or writes.
        /// </summary>
        [System.Serializable]
        public class PointcutParams
        {
            public string ParamName;
            public string ParamValue;
        }

        [System.Serializable]
        public class PointcutData
        {
            public string Name;
            public string Location;
            public PointcutParams[] Params;
        }

        [System.Serializable]
        public class PointcutsList
        {
            public PointcutData[] Pointcuts;
        }

        [System.Serializable]
        public class CrmJsonAdsData
        {
            public string ads_location;
            public string campaign_id;
            public string fatigue_group;
            public string pointcut_arguments;
            public string pointcut_id;
            public string tags;
            public int cooldown;
            public int crm_action_type;
            public int display_time;
            public int priority;
        }

        #region Class
        /// <summary>
        /// One CRM result kept as the action type, a success flag and raw JSON text.
        /// </summary>
        private class CRMEvent
        {
            internal atlas.CRM.ActionType actionType;
            internal bool result;
            internal string jsondata;
        }
        #endregion
        #endregion

        #region IAP
        [System.Serializable]
        public class RewardInfo
        {
            public string name;
            public int amount;

            /// <summary>
            /// Has no parameterless constructor, so code creating it directly must supply both name
            /// and amount.
            /// </summary>
            public RewardInfo(string rewardName, int rewardAmount)
            {
                name = rewardName;
                amount = rewardAmount;
            }
        }
        #endregion

        #region IGP

        [System.Serializable]
        public class OfflineItem
        {
            public string Name;
            public OfflinePrice[] Prices;
            public string ID;
            public int Amount;
            public int ReplacedAmount;
            public OfflineBundleItem[] Bundles;
        }

        [System.Serializable]
        public class OfflinePrice
        {
            public string Currency;
            public int Price;
            public int ReplacedPrice;
        }

        [System.Serializable]
        public class OfflineBundleItem
        {
            public string Item;
            public int ReplacedQuantity;
            public int Quantity;
        }

        #endregion

        #region LeaderboardHelper
        /// <summary>
        /// The field names match their JSON keys exactly, including the snake_case ones, so they
        /// cannot be renamed without changing the mapping.
        /// </summary>
        [Serializable]
        public class LeaderboardEntry
        {
            public int index;
            public int rank;
            public string display_name;
            public double score;
            public string credential;
        }

        [Serializable]
        public class Leaderboard
        {
            public string id;
            public string created;
            public int total_entries;
            public LBType type;
            public LeaderboardEntry my_entry;
            public LeaderboardEntry[] data;
        }

        /// <summary>
        /// Private holder pairing a response code and text with the leaderboard type they belong
        /// to.
        /// </summary>
        private class LeaderboardResonseItem
        {
            public int responseCode;
            public string response;
            public LBType type;
        }

        [Serializable]
        public class LeaderboardList
        {
            public Leaderboard[] Data;
        }
        #endregion

        #region Push
        public static class PushNotificationType
        {
            public const string S_LAUNCH = "launch";        //Open Frequently app
            public const string S_INFO = "info";            //Open information screen
            public const string S_IGP = "igpcode";          //Open IGP screen 
            public const string S_URL = "url";              //Open url application on device
            public enum E_Type
            {
                LAUNCH,     //Open Frequently app
                INFO,       //Open information screen
                IGP,        //Open IGP screen,
                URL         //Open url application on device
            }

            /// <summary>
            /// Holds one entry for each of the four E_Type members, each paired with the matching
            /// string constant above.
            /// </summary>
            private static Dictionary<E_Type, string> D_Type = new Dictionary<E_Type, string>
            {
                { E_Type.LAUNCH, S_LAUNCH },
                { E_Type.INFO, S_INFO },
                { E_Type.IGP, S_IGP },
                { E_Type.URL, S_URL },
            };

            /// <summary>
            /// Every defined E_Type maps to its string. A value outside the enum, such as
            /// (E_Type)9, is not in the dictionary, so "launch" is returned.
            /// </summary>
            public static string GetString(E_Type type)
            {
                string val = string.Empty;
                if (D_Type.TryGetValue(type, out val))
                {
                    return val;
                }
                return S_LAUNCH;
            }
        }
        #endregion
    }
}
