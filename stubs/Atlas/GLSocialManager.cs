// Stands in for the atlas SDK's social networks: a sign-in succeeds as the one local player, and a share is written to standard error.
using System;
using System.Collections.Generic;

namespace atlas
{
    /// <summary>
    /// Login and logout call the callback stored for that network. An unregistered network makes
    /// the dictionary lookup throw KeyNotFoundException.
    /// </summary>
    public enum SNS
    {
        Facebook,
        GameCenter,
        GameAPI,
    }
}

namespace atlas.SocialLib
{
    public class GLSocialManager
    {
        public delegate void CallbackDelegate_LoginCompleted(bool isLoggedIn, string userId, string accessToken);

        public static CallbackDelegate_LoginCompleted s_fbLoginChangedCompletedCallback;
        public static CallbackDelegate_LoginCompleted s_gcLoginChangedCompletedCallback;
        public static CallbackDelegate_LoginCompleted s_gapiLoginChangedCompletedCallback;

        public const string LOCAL_USER_ID = "local";
        private const string LOCAL_ACCESS_TOKEN = "local-token";

        private static Dictionary<SNS, CallbackDelegate_LoginCompleted> s_loginCallbacks = new Dictionary<SNS, CallbackDelegate_LoginCompleted>();

        public static int GLSocialRegisterAutoLoginCompletedCallback(SNS sns, CallbackDelegate_LoginCompleted cb)
        {
            s_loginCallbacks[sns] = cb;
            return 0;
        }

        public static void GLSocialLogin(SNS sns)
        {
            s_loginCallbacks[sns](true, LOCAL_USER_ID, LOCAL_ACCESS_TOKEN);
        }

        public static void GLSocialLogout(SNS sns)
        {
            s_loginCallbacks[sns](false, string.Empty, string.Empty);
        }

        public static int GLSocialShare(SNS sns, string message, string caption, string picture, string name)
        {
            Console.Error.WriteLine("[" + sns + "] share \"" + name + "\" " + caption + ": " + message + " (" + picture + ")");
            return 0;
        }
    }
}
