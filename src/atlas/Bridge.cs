/*
 * Wraps the native Atlas library through P/Invoke and feeds it Unity's lifecycle. Start serializes
 * androidConfig to JSON, installs the log callback, creates the native instance, registers
 * streaming-asset, IAP, CRM, Gaia, social, user-music and ads callbacks, and sets the data path
 * last. Initialize only records a callback and a flag; the native ATLAS_InitializeBridge call
 * happens on the next Update, which also passes elapsed real time in whole milliseconds to
 * ATLAS_Update. Callers must register the log callback before Start, and callbacks handed to
 * native code are held in static fields so they stay reachable.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using System.IO;
using GartaNix;
using atlas.IAP;
using atlas.SocialLib;

namespace atlas
{
    public class Bridge : MonoBehaviour
    {
        public static GameConfig win32Config;
        public static GameConfig androidConfig;
        public static GameConfig iOSConfig;
        /// <summary>
        /// Set by Start to the config it serializes, so it stays null until Start runs.
        /// </summary>
        public static GameConfig s_config;

        /// <summary>
        /// Signatures of managed methods that native code calls back into; the LPStr attributes
        /// marshal strings as single-byte, null-terminated C strings.
        /// </summary>
        public delegate long CallbackDelegate_GetIAPSignature(int index);
        public delegate void CallbackDelegate_Log([MarshalAs(UnmanagedType.LPStr)] string msg);
        /// <summary>
        /// Returns an unmanaged buffer and writes its length into data; ReadStreamingAsset is the
        /// implementation Start registers.
        /// </summary>
        public delegate IntPtr CallbackDelegate_ReadStreamingAsset([MarshalAs(UnmanagedType.LPStr)] string filename, ref int data);
        public delegate void CallbackDelegate_BridgeInit(string message);
        public delegate void CallbackDelegate_UserMusicStatusChanged(bool isPlaying);

        /// <summary>
        /// Every DllImport below resolves its entry point in this one native library.
        /// </summary>
        public const string dllname = "Atlas";
    #region Dll Functions
        [DllImport(dllname, EntryPoint = "ATLAS_CreateFromJson")]
        private static extern ResponseValue ATLAS_CreateFromJson(string creationSettings);
        [DllImport(dllname, EntryPoint = "ATLAS_Update")]
        private static extern void ATLAS_Update(uint dt);
        [DllImport(dllname, EntryPoint = "ATLAS_Pause")]
        private static extern ResponseValue ATLAS_Pause();
        [DllImport(dllname, EntryPoint = "ATLAS_Resume")]
        private static extern ResponseValue ATLAS_Resume();
        [DllImport(dllname, EntryPoint = "ATLAS_Destroy")]
        private static extern ResponseValue ATLAS_Destroy();
        [DllImport(dllname, EntryPoint = "ATLAS_InitializeBridge")]
        private static extern ResponseValue ATLAS_InitializeBridge(IntPtr fp);
        [DllImport(dllname, EntryPoint = "ATLAS_GetStatus")]
        private static extern BridgeStatus ATLAS_GetStatus();
        [DllImport(dllname, EntryPoint = "ATLAS_EnableCustomLogs")]
        private static extern void ATLAS_EnableCustomLogs(IntPtr cb);
        [DllImport(dllname, EntryPoint = "ATLAS_DisableCustomLogs")]
        private static extern void ATLAS_DisableCustomLogs();
        [DllImport(dllname, EntryPoint = "ATLAS_RegisterReadStreamingAssetCallback")]
        private static extern ResponseValue ATLAS_RegisterReadStreamingAssetCallback(IntPtr fp);
        [DllImport(dllname, EntryPoint = "ATLAS_SetGameLanguage")]
        private static extern ResponseValue ATLAS_SetGameLanguage(string isoCode);
        [DllImport(dllname, EntryPoint = "ATLAS_SetApplicationDataPath")]
        private static extern ResponseValue ATLAS_SetApplicationDataPath(string path);
        [DllImport(dllname, EntryPoint = "ATLAS_ShowCannotGoBack")]
        public static extern void ATLAS_ShowCannotGoBack();
        /// <summary>
        /// Imports without an explicit CallingConvention use the Winapi default, which is StdCall
        /// on Windows and Cdecl elsewhere.
        /// </summary>
        [DllImport(dllname, EntryPoint = "ATLAS_IsUserMusicIsPlaying", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ATLAS_IsUserMusicIsPlaying();

        [DllImport(dllname, EntryPoint = "ATLAS_RequestStoragePermission")]
        public static extern bool ATLAS_RequestStoragePermission();

        [DllImport(dllname, EntryPoint = "ATLAS_IsStoragePermissionEnabled")]
        public static extern bool ATLAS_IsStoragePermissionEnabled();

        [DllImport(dllname, EntryPoint = "ATLAS_RequestMicrophonePermission")]
        public static extern bool ATLAS_RequestMicrophonePermission();

        [DllImport(dllname, EntryPoint = "ATLAS_IsMicrophonePermissionEnabled")]
        public static extern bool ATLAS_IsMicrophonePermissionEnabled();

        [DllImport(dllname, EntryPoint = "ATLAS_CanUseSystemRateGameFunction")]
        public static extern bool ATLAS_CanUseSystemRateGameFunction();

        [DllImport(dllname, EntryPoint = "ATLAS_RegisterUserMusicStatusChanged", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ATLAS_RegisterUserMusicStatusChanged(IntPtr fp);

        [DllImport(dllname, EntryPoint = "ATLAS_NativeShare", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ATLAS_NativeShare(string body, string subject, string url, string filePath, string mimeType, bool chooser, string chooserText);

        [DllImport(dllname, EntryPoint = "ATLAS_GetIxtarexShopDownloadLinkBufferSize")]
        public static extern int ATLAS_GetIxtarexShopDownloadLinkBufferSize(bool isBeta);

        /// <summary>
        /// The StringBuilder receives native text, so its capacity should be at least the
        /// bufferSize passed with it.
        /// </summary>
        [DllImport(dllname, EntryPoint = "ATLAS_GetIxtarexShopDownloadLink")]
        public static extern void ATLAS_GetIxtarexShopDownloadLink(System.Text.StringBuilder link, int bufferSize, bool isBeta);

        [DllImport(dllname, EntryPoint = "ATLAS_PauseAds")]
        private static extern ResponseValue ATLAS_PauseAds();

        [DllImport(dllname, EntryPoint = "ATLAS_ResumeAds")]
        private static extern ResponseValue ATLAS_ResumeAds();


    #endregion
    #region Static Methods
    //func pointer register

    private static ResponseValue RegisterReadStreamingAssetCallback(CallbackDelegate_ReadStreamingAsset deleg)
    {
        // A null delegate is rejected before native code is touched, and the previously stored
        // callback is kept.
        if(deleg == null){
            return ResponseValue.CALLBACK_IS_NULL;
        }
        // Holding the delegate in a static field keeps it reachable; a collected delegate would
        // leave native code holding a dangling function pointer.
        s_readStreamingAssetCallback = deleg;
        ResponseValue value = ATLAS_RegisterReadStreamingAssetCallback(Marshal.GetFunctionPointerForDelegate( s_readStreamingAssetCallback ));
        // BRIDGE_NOT_CREATED is reported as CALLBACK_SAVED because the delegate is already stored
        // in the static field; any other native result is returned unchanged.
        if(value == ResponseValue.BRIDGE_NOT_CREATED){
            return ResponseValue.CALLBACK_SAVED;
        }
        return value;
    }

    public static ResponseValue SetGameLanguage(string isoCode)
    {
        return ATLAS_SetGameLanguage(isoCode);
    }

    public static ResponseValue SetApplicationDataPath(string path)
    {
        return ATLAS_SetApplicationDataPath(path);
    }

    public static bool CheckStatusFlag(BridgeStatus flag)
    {
        BridgeStatus status = ATLAS_GetStatus();
        // Tests that every bit of flag is set: if status holds only one of two requested bits, the
        // masked value equals that one bit, not flag, so the result is false; a zero flag always
        // yields true.
        return ( status & flag ) == flag;
    }

    public static BridgeStatus GetStatus()
    {
        return ( ATLAS_GetStatus() );
    }

    private static CallbackDelegate_ReadStreamingAsset s_readStreamingAssetCallback;
    private static CallbackDelegate_BridgeInit s_callbackInit;

    public static void Initialize( CallbackDelegate_BridgeInit cb )
    {
        // Calling it again before the next Update replaces the stored callback, so only the latest
        // one reaches native code.
        s_callbackInit = cb;
        s_shouldInit = true;
    }

    private static void SetGameConfig( GameConfig config )
        {
        s_config = config;
    }

    [AOT.MonoPInvokeCallback(typeof(CallbackDelegate_ReadStreamingAsset))]
    private static IntPtr ReadStreamingAsset(string fileName, ref int data)
    {
        // A missing file is only logged; the read still goes through WWW, whose error is checked
        // below.
        string filePath = Application.streamingAssetsPath + "/" + fileName;
        if(!File.Exists(filePath))
        {
           Debug.Log(filePath+" not found");
        }
        WWW www = new WWW(filePath);
        while(!www.isDone);
        // On error a zero pointer is returned and data is left untouched.
        if(!string.IsNullOrEmpty(www.error)){
            Debug.Log("---------------"+www.error);
        return new IntPtr(0);
        }

        var bytes = www.bytes;
        // sizeof(byte) is 1, so this equals bytes.Length; a 2048-byte asset allocates 2048 bytes.
        int bytesCount = sizeof(byte)*bytes.Length;

        // The AllocHGlobal buffer goes to the native caller together with its length in data;
        // nothing in this method frees it.
        IntPtr buffer = Marshal.AllocHGlobal(bytesCount);
        Marshal.Copy(bytes, 0, buffer, bytes.Length);
        data = bytes.Length;
        return buffer;

    }

    /// <summary>
    /// Starts at 0, so the first Update reports the whole time since startup as its delta.
    /// </summary>
    private static double m_timestamp;
    private static CallbackDelegate_Log s_logCallback;

    public static void RegisterLogCallback( CallbackDelegate_Log deleg)
    {
        // Start turns this delegate into a function pointer, which throws on null, so register it
        // before Start; the static field also keeps it alive.
        s_logCallback = deleg;
    }

    public static void Start()
    {
        PrintLog("Bridge::Start()");
        // The config is stored before serialization so s_config matches the JSON the native side
        // receives.
        SetGameConfig(androidConfig);
        string creationSettings = JsonUtility.ToJson(androidConfig);
        // Logging is hooked up before creation so messages emitted during ATLAS_CreateFromJson can
        // reach the managed callback.
        ATLAS_EnableCustomLogs( Marshal.GetFunctionPointerForDelegate( s_logCallback ) );
        PrintLog("creationsettings="+creationSettings);
        ATLAS_CreateFromJson(creationSettings);
        // Registered after creation; the helper's result is not checked here.
        RegisterReadStreamingAssetCallback(ReadStreamingAsset);
        // A nonzero registration result only logs a warning; Start continues with the remaining
        // registrations.
        if( IAPManager.RegisterTransactionCompletedCallback(IAPManager.s_transactionCompletedCallback) != 0) { PrintLog( "ATLAS C# Warning: iap transaction completed callback not registered" ); }
        if( CRM.RegisterTriggerPointcutCallback(CRM.s_triggerPointcutCallback)  != 0) { PrintLog( "ATLAS C# Warning: trigger pointcut callback not registered" ); }
        if( CRM.RegisterCrmConfigRefreshedCallback(CRM.s_crmConfigRefreshedCallback) != 0) { PrintLog( "ATLAS C# Warning: crm refresh callback not registered" ); }
        if( Gaia.RegisterGaiaInitCallback(Gaia.s_gaiaInitCallback) != 0) { PrintLog( "ATLAS C# Warning: gaia init callback not registered" ); }
        if( Gaia.RegisterGaiaListDatacentersCallback(Gaia.s_gaiaListDatacentersCallback) != 0) { PrintLog( "ATLAS C# Warning: gaia list datacenters callback not registered" ); }
        if (GLSocialManager.GLSocialRegisterAutoLoginCompletedCallback(SNS.Facebook, GLSocialManager.s_fbLoginChangedCompletedCallback) != 0) { PrintLog("ATLAS C# Warning: facebook autologin callback not registered"); }
        if (GLSocialManager.GLSocialRegisterAutoLoginCompletedCallback(SNS.GameCenter, GLSocialManager.s_gcLoginChangedCompletedCallback) != 0) { PrintLog("ATLAS C# Warning: game center autologin callback not registered"); }
        if (GLSocialManager.GLSocialRegisterAutoLoginCompletedCallback(SNS.GameAPI, GLSocialManager.s_gapiLoginChangedCompletedCallback) != 0) { PrintLog("ATLAS C# Warning: gamer api autologin callback not registered"); }
        // The user-music callback is optional and is passed only if
        // RegisterUserMusicStatusChangedCallback ran before Start.
        if (s_userMusicStatusChangedCallback != null)
        {
            ATLAS_RegisterUserMusicStatusChanged(Marshal.GetFunctionPointerForDelegate(s_userMusicStatusChangedCallback));
        }
        else
        {
            Debug.Log("OLCB C# Warning: User Music Status Changed callback not registered");
        }
        GLAds.RegisterCallbacks();

        AdsManager.RegisterCallbacks();
        // Sets the application path for the bridge.  This path should point to the platform
        // specific path from which files can be read/written.  It should also be the full path
        // as this is passed to all resource look ups.
        // This should be the very last thing we do before get into the main loop
        string persistentDataPath = Application.persistentDataPath;
        ATLAS_SetApplicationDataPath(persistentDataPath );

    }

    private static bool s_shouldInit = false;
    public static void Update(float dtSec)
    {
        // Runs once per Initialize call: the flag is cleared after the native call, and nothing
        // happens while the stored callback is null.
        if(s_shouldInit && s_callbackInit != null)
        {
            ///This make sure ATLAS_InitializeBridge be call in Unity Main thread
            ATLAS_InitializeBridge(Marshal.GetFunctionPointerForDelegate(s_callbackInit));
            s_shouldInit = false;
        }
        double beforeTime = m_timestamp;
        m_timestamp = Time.realtimeSinceStartup;
        // Seconds to milliseconds: readings of 10.0 and 10.0167 give 16.7, which the uint cast
        // truncates to 16, so fractions of a millisecond are dropped on every call.
        double deltaTime = ((m_timestamp - beforeTime) * 1000);
        ATLAS_Update((uint)deltaTime);
    }

    public static void OnApplicationQuit()
    {

        PrintLog("ATLAS::OnQuit");
        // Native pause is called before destroy; both results are ignored.
        ATLAS_Pause();
        ATLAS_Destroy();
        PrintLog("Application ending after " + Time.time + " seconds");

    }

    public static void OnApplicationPause(bool pauseStatus)
    {
        // true maps to ATLAS_Pause and false to ATLAS_Resume; the native results are ignored.
        if (pauseStatus)
        {
            ATLAS_Pause();
        } else
        {
            ATLAS_Resume();
        }

    }


    public static void PrintLog(string str)
    {
       Debug.Log(str);
    }

    /// <summary>
    /// Passing IntPtr.Zero clears both native registrations; the results are ignored and the static
    /// delegates are kept.
    /// </summary>
    private static void UnRegisterAllCallback(){
        ATLAS_RegisterReadStreamingAssetCallback(IntPtr.Zero);
        ATLAS_RegisterUserMusicStatusChanged(IntPtr.Zero);
    }

    /// <summary>
    /// Kept in a static field so the delegate outlives its registration; it stays null unless set
    /// before Start.
    /// </summary>
    static private CallbackDelegate_UserMusicStatusChanged s_userMusicStatusChangedCallback;
    public static void RegisterUserMusicStatusChangedCallback( CallbackDelegate_UserMusicStatusChanged deleg)
    {
        s_userMusicStatusChangedCallback = deleg;
    }


    #endregion
    }
}
