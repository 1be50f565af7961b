/*
 * Runs a per-frame state machine that decides whether a new-version popup must be shown before
 * play continues. NVSUpdate moves status from START through either an offline cache check or a
 * live update-status query. It then idles while asset callbacks fetch a localized JSON message and
 * set status to one of the two popup states. Live results and the message are written to save
 * files, so an offline launch of the same config version can show the same popup. Callers poll
 * IsFinished, which turns true when status is DONE: after the loading timeout, when no update is
 * reported, or once the optional popup is answered.
 */
using UnityEngine;
using GartaNix;

public static class NewVersionScreen {
    /// <summary>
    /// Holds one message per language code, filled from the downloaded or cached JSON by
    /// JsonUtility; when the selected field is null or empty, the popup uses the built-in localized
    /// text.
    /// </summary>
    private class NVSJSON {
        public string en = string.Empty;
        public string id = string.Empty;
        public string vi = string.Empty;
        public string th = string.Empty;
        public string ms = string.Empty;
    }

    /// <summary>
    /// Steps of the NVSUpdate state machine; GET_ASSET_URL, GET_JSON_MESSAGE, WAIT_FOR_GLSHOP_URL
    /// and SHOWING do nothing inside the switch, and their status changes come from callbacks, the
    /// loading timeout or popup actions.
    /// </summary>
    public enum NVSStatus {
        START = 0,
        GET_STATUS = 1,
        GET_ASSET_URL = 2,
        GET_JSON_MESSAGE = 3,
        SHOW_POPUP = 4,
        SHOW_POPUP_USE_OFFLINE_MESSAGE = 5,
        GET_DIRECT_URL_IXTAREX_SHOP = 6,
        WAIT_FOR_GLSHOP_URL = 7,
        SHOWING = 8,
        DONE = 9
    }

    /// <summary>
    /// Values must match the int from GetVersionUpdateStatus and the one saved under
    /// versionUpdateStatus, since both are cast straight to this enum.
    /// </summary>
    public enum PandoraUpdateStatus {
        NONE = 0,
        OPTIONAL = 1,
        REQUIRED = 2
    }

    private static NVSJSON NVSText;
    /// <summary>
    /// Seconds left before the loading indicator gives up; set to 30 when an update is found and
    /// counted down only while isShowLoading is true.
    /// </summary>
    private static float timeOut;

    /// <summary>
    /// Reads Time.deltaTime for the timeout, so it is meant to run once per frame until IsFinished
    /// returns true.
    /// </summary>
    public static void NVSUpdate() {
        // The timeout overrides any waiting state: if the asset callbacks never arrive, after 30 s
        // the loading is hidden and the check ends as DONE with no popup.
        if (isShowLoading) {
            timeOut -= Time.deltaTime;
            if (timeOut <= 0f) {
                UIManager.Instance.HideLoading();
                isShowLoading = false;
                status = NVSStatus.DONE;
            }
        }

        switch (status) {
            case NVSStatus.START:
                status = CheckOfflineData();
                break;
            case NVSStatus.GET_STATUS:
                status = CheckNewVersion();
                break;
            case NVSStatus.GET_ASSET_URL:
            case NVSStatus.GET_JSON_MESSAGE:
                break;
            case NVSStatus.SHOW_POPUP:
            case NVSStatus.SHOW_POPUP_USE_OFFLINE_MESSAGE:
                // On the Ixtarex shop a direct download URL is fetched first; pendingStatus
                // remembers which popup variant to resume once it arrives.
                if (directAPKURL.Equals(string.Empty) && !directURLRequested && Singleton<LoopWrapper>.Instance.IsIxtarexShop()) {
                    directURLRequested = true;
                    pendingStatus = status;
                    status = NVSStatus.GET_DIRECT_URL_IXTAREX_SHOP;
                }
                else {
                    // While a UI transition runs, status stays in the popup state and the popup is
                    // retried next frame.
                    if (!UIManager.Instance.IsInTransition()) {
                        if (isShowLoading) {
                            UIManager.Instance.HideLoading();
                            isShowLoading = false;
                        }

                        Language lang = (Language)GameSave.Instance.LanguageSetting;
                        string nvsMsg = string.Empty;
                        // The offline-message state skips NVSText, which has no fetched or cached
                        // JSON behind it, and goes straight to the built-in text.
                        if (status != NVSStatus.SHOW_POPUP_USE_OFFLINE_MESSAGE) {
                            nvsMsg = GetLocalizeText(lang);
                        }

                        // NONE never reaches this point, because CheckOfflineData and
                        // CheckNewVersion route NONE away from the popup states.
                        if (versionUpdateStatus == PandoraUpdateStatus.OPTIONAL) {
                            if (string.IsNullOrEmpty(nvsMsg)) {
                                nvsMsg = Localization.Instance.GetString("UI_NVS_OPTIONAL_TEXT");
                            }
                            ShowOptionalNVS(nvsMsg);
                        }

                        if (versionUpdateStatus == PandoraUpdateStatus.REQUIRED) {
                            if (string.IsNullOrEmpty(nvsMsg)) {
                                nvsMsg = Localization.Instance.GetString("UI_NVS_MANDATORY_TEXT");
                            }
                            ShowRequiredNVS(nvsMsg);
                        }

                        // SHOWING waits for a popup button; the optional popup's actions move on
                        // to DONE, while the required popup leaves status here.
                        status = NVSStatus.SHOWING;
                    }
                }
                break;
            case NVSStatus.GET_DIRECT_URL_IXTAREX_SHOP:
                string dataCenter = Singleton<LoopWrapper>.Instance.GetDataCenter();
                // Any data center name containing "beta", in any letter case, asks for the beta
                // download link.
                bool isBeta = dataCenter.ToLower().Contains("beta");
                string queryURL = Singleton<LoopWrapper>.Instance.GetIxtarexShopDownloadLink(isBeta);
                Debug.Log("[NVS] url: " + queryURL);
                // No link for this shop: the saved popup state resumes, and since
                // directURLRequested is already true the popup is shown next frame with the store
                // redirect instead of another lookup.
                if (queryURL.Equals(string.Empty)) {
                    status = pendingStatus;
                }
                else {
                    HTTPUtils.SendHttpGet(queryURL, delegate(HTTPUtils.HTTPResponse response) {
                        // A successful body that contains "error" anywhere is treated as a failed
                        // lookup.
                        bool containError = response.isSuccess && response.data.ToLower().Contains("error");
                        if (response.isSuccess && !containError) {
                            // Splits on each character of the platform newline, so a CRLF body
                            // leaves empty entries that the search skips. The first line
                            // containing DOWNLOAD_URL supplies everything after its first '=',
                            // e.g. DOWNLOAD_URL=abc gives abc; a line with no '=' is taken whole,
                            // since IndexOf returns -1.
                            string[] lines = response.data.Split(System.Environment.NewLine.ToCharArray());
                            int l_Length = lines.Length;

                            for (int i = 0; i < l_Length; i++) {
                                if (lines[i].Contains("DOWNLOAD_URL")) {
                                    directAPKURL = lines[i].Substring(lines[i].IndexOf('=') + 1);
                                    break;
                                }
                            }
                        }
                        // With or without a direct URL, the popup comes next.
                        status = pendingStatus;
                        Debug.Log("[NVS] response data: " + response.data + " with next status : " + status);
                    }, 5);

                    status = NVSStatus.WAIT_FOR_GLSHOP_URL;
                }
                break;
            case NVSStatus.WAIT_FOR_GLSHOP_URL:
            case NVSStatus.SHOWING:
                break;
        }
    }

    private static void DoneChecking() {
        status = NVSStatus.DONE;
        if (isShowLoading) {
            UIManager.Instance.HideLoading();
            isShowLoading = false;
        }
    }

    /// <summary>
    /// Used only on the first step. When offline with a non-zero status saved for this config
    /// version, it jumps straight to a popup, using the cached JSON when present and the built-in
    /// text otherwise; online, or with nothing saved, it goes on to the live query.
    /// </summary>
    private static NVSStatus CheckOfflineData() {
        if (!Singleton<LoopWrapper>.Instance.IsOnline) {
            int updateStatus = LoadVersionUpdateStatus();
            if (updateStatus != 0) {
                versionUpdateStatus = (PandoraUpdateStatus)updateStatus;

                string nvsMsg = LoadCacheMessage();
                if (!string.IsNullOrEmpty(nvsMsg)) {
                    NVSText = JsonUtility.FromJson<NVSJSON>(nvsMsg);

                    return NVSStatus.SHOW_POPUP;
                }
                else {
                    return NVSStatus.SHOW_POPUP_USE_OFFLINE_MESSAGE;
                }
            }
        }

        return NVSStatus.GET_STATUS;
    }

    /// <summary>
    /// Returns GET_STATUS, so it is retried next frame, until IsGaiaInit is true. The status is
    /// then saved for offline use; a non-zero value shows loading, starts the 30 s timeout and
    /// requests the NVS.JSON asset URL, whose callbacks later set the popup state.
    /// </summary>
    private static NVSStatus CheckNewVersion() {

        if ( Singleton<LoopWrapper>.Instance.IsGaiaInit()) {

            int updateStatus = Singleton<LoopWrapper>.Instance.GetVersionUpdateStatus();
            Utility.Log("[Game] GetVersionUpdateStatus = " + updateStatus);
            versionUpdateStatus = (PandoraUpdateStatus)updateStatus;

            SaveVersionUpdateStatus(updateStatus);

            if (versionUpdateStatus != PandoraUpdateStatus.NONE) {
                UIManager.Instance.ShowLoading();
                isShowLoading = true;
                timeOut = 30f;

                GetAssetURL();

                return NVSStatus.GET_ASSET_URL;
            }
            else {
                return NVSStatus.DONE;
            }
        }

        return NVSStatus.GET_STATUS;
    }

    /// <summary>
    /// Stores the status next to the current config version so LoadVersionUpdateStatus can tell
    /// whether it belongs to this build; nothing is saved when there is no config.
    /// </summary>
    private static void SaveVersionUpdateStatus(int updateStatus) {
        if (Singleton<LoopWrapper>.Instance.GetLoopConfig() == null) {
            return;
        }

        Singleton<LoopWrapper>.Instance.SaveFileUnSafe("savedVersion", Singleton<LoopWrapper>.Instance.GetLoopConfig().version);
        Singleton<LoopWrapper>.Instance.SaveFileUnSafe("versionUpdateStatus", updateStatus.ToString());
    }

    /// <summary>
    /// Returns the saved status only if it was saved under the current config version. A change,
    /// e.g. saved 1.2 against current 1.3, clears the saved status and message and returns NONE, so
    /// a prompt from an older build is not replayed.
    /// </summary>
    private static int LoadVersionUpdateStatus() {
        if (Singleton<LoopWrapper>.Instance.GetLoopConfig() == null) {
            return (int)PandoraUpdateStatus.NONE;
        }

        string savedVersion = Singleton<LoopWrapper>.Instance.LoadFileUnSafe("savedVersion");
        string currVersion = Singleton<LoopWrapper>.Instance.GetLoopConfig().version;

        if (savedVersion != currVersion) {
            Singleton<LoopWrapper>.Instance.SaveFileUnSafe("savedVersion", currVersion);
            Singleton<LoopWrapper>.Instance.SaveFileUnSafe("versionUpdateStatus", string.Empty);
            Singleton<LoopWrapper>.Instance.SaveFileUnSafe("updateMessage", string.Empty);

            return (int)PandoraUpdateStatus.NONE;
        }

        string savedStatus = Singleton<LoopWrapper>.Instance.LoadFileUnSafe("versionUpdateStatus");
        if (string.IsNullOrEmpty(savedStatus)) {
            return (int)PandoraUpdateStatus.NONE;
        }
        else {
            return int.Parse(savedStatus);
        }
    }

    private static void SaveCacheMessage(string message) {
        Singleton<LoopWrapper>.Instance.SaveFileUnSafe("updateMessage", message);
    }

    private static string LoadCacheMessage() {
        string message = Singleton<LoopWrapper>.Instance.LoadFileUnSafe("updateMessage");
        return message;
    }

    private static void GetAssetURL() {
        Singleton<LoopWrapper>.Instance.GetAssetURL("NVS.JSON", GetAssetURLCallback);
    }

    /// <summary>
    /// A non-zero result code means the URL lookup failed, and the popup then uses the built-in
    /// text.
    /// </summary>
    private static void GetAssetURLCallback(int gaiaResponse, string response) {
        if (gaiaResponse != 0) {
            status = NVSStatus.SHOW_POPUP_USE_OFFLINE_MESSAGE;
        }
        else {
            Singleton<LoopWrapper>.Instance.GetIrisAsset(response, GetNVSMessageCallback);
            status = NVSStatus.GET_JSON_MESSAGE;
        }
    }

    /// <summary>
    /// An empty body falls back to the built-in text; otherwise the raw JSON is cached for offline
    /// launches before it is parsed.
    /// </summary>
    private static void GetNVSMessageCallback(string value) {
        if (string.IsNullOrEmpty(value)) {
            status = NVSStatus.SHOW_POPUP_USE_OFFLINE_MESSAGE;
        }
        else {
            SaveCacheMessage(value);

            NVSText = JsonUtility.FromJson<NVSJSON>(value);

            status = NVSStatus.SHOW_POPUP;
        }
    }

    /// <summary>
    /// English and any language without its own field use the en text.
    /// </summary>
    private static string GetLocalizeText(Language language) {
        switch (language) {
            case Language.English:
            default:
                return NVSText.en;
            case Language.Indonesian:
                return NVSText.id;
            case Language.Vietnamese:
                return NVSText.vi;
            case Language.Thai:
                return NVSText.th;
            case Language.Malaysian:
                return NVSText.ms;
        }
    }

    /// <summary>
    /// True while this class owns the loading indicator; cleared each time it is hidden, so
    /// HideLoading is not called a second time by the timeout or the popup step.
    /// </summary>
    private static bool isShowLoading = false;

    /// <summary>
    /// Yes opens the update, which also ends the check; No only ends it.
    /// </summary>
    private static void ShowOptionalNVS(string message) {
        string title = Localization.Instance.GetString("UI_NVS_TITLE");
        string questionMessage = message;

        DialogPopup yesOrNoPopup = UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_QUESTION) as DialogPopup;
        yesOrNoPopup.SetContent(PopupScene.PopupType.POPUP_QUESTION, title, questionMessage, false);
        yesOrNoPopup.SetAction(
            delegate () {
                RedirectToNewVersion();
            },
            delegate () {
                status = NVSStatus.DONE;
            }
        );
    }

    /// <summary>
    /// Filled from the Ixtarex shop response; while empty, RedirectToNewVersion opens the
    /// LoopWrapper update page instead.
    /// </summary>
    private static string directAPKURL = string.Empty;
    /// <summary>
    /// Popup state to resume once the direct URL lookup finishes or is skipped.
    /// </summary>
    private static NVSStatus pendingStatus = NVSStatus.START;
    /// <summary>
    /// Makes the direct URL lookup happen once per run, even when it fails or returns nothing.
    /// </summary>
    private static bool directURLRequested = false;

    /// <summary>
    /// Opens the direct APK URL when one was found, else the LoopWrapper update page. With
    /// isRequire true, status is left unchanged, so IsFinished stays false for a required update.
    /// </summary>
    public static void RedirectToNewVersion(bool isRequire = false) {
        if (directAPKURL.Equals(string.Empty)) {
            if (!isRequire) {
                status = NVSStatus.DONE;
            }
            Singleton<LoopWrapper>.Instance.ShowGameUpdateVersion(true);
        }
        else {
            if (!isRequire) {
                status = NVSStatus.DONE;
            }
            Singleton<LoopWrapper>.Instance.ShowCustomURL(directAPKURL, true);
        }
    }

    /// <summary>
    /// None of its actions sets DONE: the second moves the Android activity to the background
    /// through moveTaskToBack, and the third opens the update with isRequire true.
    /// </summary>
    private static void ShowRequiredNVS(string message) {
        string title = Localization.Instance.GetString("UI_NVS_TITLE");
        string errorMessage = message;

        DialogPopup okPopup = UIManager.Instance.PushPopup(PopupScene.PopupType.POPUP_OK) as DialogPopup;
        okPopup.SetContent(PopupScene.PopupType.POPUP_OK, title, errorMessage, true);
        okPopup.SetAction(
            null,
            delegate () {
                AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
                unityActivity.Call<bool>("moveTaskToBack", true);
            },
            delegate () {
                RedirectToNewVersion(true);
            }
        );
    }

    /// <summary>
    /// Static, so a single check is shared by every caller for the whole app session.
    /// </summary>
    private static NVSStatus status = NVSStatus.START;
    private static PandoraUpdateStatus versionUpdateStatus = PandoraUpdateStatus.NONE;

    public static bool IsFinished() {
        return status == NVSStatus.DONE;
    }
}
