// Stands in for the atlas SDK's user profile service: the privacy answer is worked out from the age and country given.
using System;

namespace atlas.OnlineFramework
{
    public class PrivacyPolicyData
    {
        public string privacyPolicyRawAnswer;
        public int age;
    }

    public class UserProfile
    {
        public delegate void CallbackDelegate_SetGender(int errorCode);
        public delegate void CallbackDelegate_GetPrivacyPolicy(int errorCode, PrivacyPolicyData data);

        private const int COPPA_MIN_AGE = 13;
        private const int GDPR_MIN_AGE = 16;
        private const string GDPR_COUNTRIES = " AT BE BG HR CY CZ DK EE FI FR DE GR HU IE IT LV LT LU MT NL PL PT RO SK SI ES SE GB ";

        /// <summary>
        /// US players under 13 and EU players under 16 are not compliant; elsewhere no rule applies.
        /// </summary>
        public static void GetPrivacyPolicy(string country, int age, CallbackDelegate_GetPrivacyPolicy cb)
        {
            string code = (country ?? string.Empty).ToUpperInvariant();
            string answer = "{}";
            if (code == "US")
            {
                answer = "{\"COPPA\":{\"compliant\":" + (age >= COPPA_MIN_AGE ? "true" : "false") + "}}";
            }
            else if (code.Length > 0 && GDPR_COUNTRIES.Contains(" " + code + " "))
            {
                answer = "{\"GDPR\":{\"compliant\":" + (age >= GDPR_MIN_AGE ? "true" : "false") + "}}";
            }

            PrivacyPolicyData data = new PrivacyPolicyData();
            data.privacyPolicyRawAnswer = answer;
            data.age = age;
            cb(0, data);
        }

        public static void SetUserGender(uint gender, bool isShared, CallbackDelegate_SetGender cb)
        {
            cb(0);
        }
    }
}
