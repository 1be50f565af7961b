/*
 * Builds a short list of Facebook friends taken from the friend leaderboard just ahead of the
 * player's own entry, and loads their avatars one per step so gameplay can show the next friend to
 * beat. Init registers the leaderboard and login callbacks; a successful login requests the
 * leaderboard, and OnLeaderboardCallback rebuilds friendTargetList by walking backward through the
 * returned entries. Run must be called every frame: it advances pendingAvatarFriendIndex through
 * the list, reading a cached file less than a day old or else downloading, with at most one
 * request in flight. GetFriendTargetInfo scans forward from currentFriendIndex for the first
 * friend whose score exceeds a given score.
 */
using System.Collections.Generic;
using GartaNix;
using System.IO;
using UnityEngine.Networking;
using UnityEngine;

public class FacebookFriendTargetReceiver
{
    /// <summary>
    /// Caps both the size of the leaderboard request and the number of entries copied into
    /// friendTargetList.
    /// </summary>
    const int NUM_FRIENDS = 10;

    /// <summary>
    /// The {0} placeholder receives the friend's Facebook id, taken from the credential after its
    /// last colon.
    /// </summary>
    const string FACEBOOK_GRAPH_AVATAR_URL = "https://graph.facebook.com/{0}/picture?type=normal";

    /// <summary>
    /// Gates ReceiveFriendTargetList, Run and the lookups driven by Run; Init sets it true and
    /// SetActive(false) also aborts any download.
    /// </summary>
    bool isActive;

    private List<FacebookFriendTargetInfo> friendTargetList;

    /// <summary>
    /// Where GetFriendTargetInfo resumes scanning when called without a start id; reset whenever
    /// the list is rebuilt or ResetFriendIndex runs.
    /// </summary>
    private int currentFriendIndex;
    /// <summary>
    /// Next list entry whose avatar Run will load; it moves forward even when a load fails, so each
    /// entry is tried once per list.
    /// </summary>
    private int pendingAvatarFriendIndex;
    /// <summary>
    /// The single in-flight avatar download, or null when Run is free to start the next one.
    /// </summary>
    private UnityWebRequest avatarRequest;

    public FacebookFriendTargetReceiver()
    {
        friendTargetList = new List<FacebookFriendTargetInfo>();
    }

    public void Init()
    {
        Singleton<LoopWrapper>.Instance.RegisterGetLeaderboardCallback(OnLeaderboardCallback);
        Singleton<LoopWrapper>.Instance.RegisterFacebookLoginGaiaCallback(OnFacebookLoginGaia);

        isActive = true;

        currentFriendIndex = 0;
        avatarRequest = null;
        pendingAvatarFriendIndex = 0;
    }

    public void Deinit()
    {
        ClearFriendTargetList();
    }

    /// <summary>
    /// An aborted request is dropped without advancing pendingAvatarFriendIndex, so after
    /// reactivation Run retries the same friend.
    /// </summary>
    public void SetActive(bool value)
    {
        if (isActive != value)
        {
            isActive = value;
            if (!isActive)
            {
                if (avatarRequest != null)
                {
                    avatarRequest.Abort();
                    avatarRequest = null;
                }
            }
        }
    }

    public void OnFacebookLoginGaia(LoopWrapper.SocialResultCode resultCode)
    {
        if (resultCode == LoopWrapper.SocialResultCode.SUCCESS)
        {
            // request friend leaderboard
            if (UIManager.Instance.GetTopMenuType() != MenuScene.MenuType.MENU_LEADERBOARD)
            {
                // Skipped while the leaderboard menu is on top, so this login does not issue a
                // second friend leaderboard request there.
                ReceiveFriendTargetList();
            }
        }
    }

    public void ReceiveFriendTargetList()
    {
        if (!isActive) return;

        // The result arrives asynchronously through OnLeaderboardCallback, registered in Init.
        if (Singleton<LoopWrapper>.Instance.IsOnline && Singleton<LoopWrapper>.Instance.IsFacebookLoggedIn())
        {
            Singleton<LoopWrapper>.Instance.GetFriendLeaderboard(NUM_FRIENDS);
        }
    }

    /// <summary>
    /// Unloads loaded textures, resets both indices and aborts the download so a late response
    /// cannot be written into an entry of the new list.
    /// </summary>
    void ClearFriendTargetList()
    {
        int listSize = friendTargetList.Count;
        for (int i = 0; i < listSize; i++)
        {
            Texture2D avatar = friendTargetList[i].avatar;
            if (avatar != null)
            {
                Resources.UnloadAsset(avatar);
            }
        }
        friendTargetList.Clear();
        currentFriendIndex = 0;
        pendingAvatarFriendIndex = 0;
        if (avatarRequest != null)
        {
            avatarRequest.Abort();
            avatarRequest = null;
        }
    }

    /// <summary>
    /// Returns the text after the last colon, e.g. "fb:12345" gives "12345"; a credential with no
    /// colon is returned whole.
    /// </summary>
    string GetFacebookID(string credential)
    {
        int index = credential.LastIndexOf(':');
        if (index >= 0)
        {
            return credential.Substring(index + 1);
        }
        return credential;
    }

    void OnLeaderboardCallback(LoopWrapper.LBResultCode resultCode, LoopWrapper.Leaderboard leaderboard)
    {
        if (resultCode == LoopWrapper.LBResultCode.SUCCESS)
        {
            if (leaderboard.type == LoopWrapper.LBType.FRIENDS)
            {
                Utility.Log("[Facebook Friend Target Receiver] On Leaderboard callback with type " + leaderboard.type + " with result " + resultCode);

                // Discards the previous list and its avatars, so Run starts loading from entry 0
                // again.
                ClearFriendTargetList();
				currentFriendIndex = 0;

                // With a ranked player at index 4 and 10 entries the walk starts at 3 and copies
                // 3, 2, 1, 0; Min clamps an index beyond the array, an unranked player (rank 0)
                // starts from the last entry, and index 0 gives -1 and an empty list.
                int curFriendIndex = (leaderboard.my_entry.rank != 0) ? Mathf.Min(leaderboard.my_entry.index, leaderboard.data.Length) - 1 : leaderboard.data.Length - 1;
                for (int i = 0; i < NUM_FRIENDS; ++i)
                {
                    if (curFriendIndex < 0)
                        break;

                    FacebookFriendTargetInfo info = new FacebookFriendTargetInfo();
                    info.score = (float)leaderboard.data[curFriendIndex].score;
                    info.facebookId = GetFacebookID(leaderboard.data[curFriendIndex].credential);
                    info.avatar = null;

                    Utility.Log("[FacebookFriendTargetReceiver] Add friend with score " + info.score);

                    friendTargetList.Add(info);
                    --curFriendIndex;
                }
            }
        }
        else
        {
            Utility.Log("[Facebook Friend Target Receiver] Error: " + resultCode);
        }
    }

    public void Run()
    {
        if (!isActive) return;

        // While a download is in flight, Run only polls it and does nothing else that frame.
        if (avatarRequest != null)
        {
            if (avatarRequest.isDone)
            {
                // On a network error no texture is made and the friend keeps a null avatar; other
                // bad responses fail in LoadImage instead.
                if (!avatarRequest.isNetworkError)
                {
                    byte[] avatarData = avatarRequest.downloadHandler.data;
                    // The 4x4 size is only a starting size; LoadImage replaces it with the decoded
                    // image's dimensions.
                    var avatarTexture = new Texture2D(4, 4);
                    bool success = avatarTexture.LoadImage(avatarData);
                    if (success)
                    {
                        friendTargetList[pendingAvatarFriendIndex].avatar = avatarTexture;
                        string avatarPath = Path.Combine(Application.temporaryCachePath, friendTargetList[pendingAvatarFriendIndex].facebookId);
                        // Caches the raw bytes under the Facebook id, so the same friend is read
                        // from disk on later runs within a day.
                        File.WriteAllBytes(avatarPath, avatarData);
                    }
                    else
                    {
                        Resources.UnloadAsset(avatarTexture);
                    }
                }

                avatarRequest = null;
                // Moves on after success or failure alike.
                pendingAvatarFriendIndex++;
            }
            return;
        }

        if (pendingAvatarFriendIndex < friendTargetList.Count)
        {
            bool useCache = false;

            string avatarPath = Path.Combine(Application.temporaryCachePath, friendTargetList[pendingAvatarFriendIndex].facebookId);
            if (File.Exists(avatarPath))
            {
                // Age of the cached file in days since its last write; e.g. a file written 12
                // hours ago gives 0.5 and is used.
                float deltaTime = (float)(System.DateTime.UtcNow - File.GetLastWriteTimeUtc(avatarPath)).TotalDays;
                if (deltaTime < 1)
                {
                    useCache = true;
                }
            }

            if (useCache)
            {
                byte[] avatarData = File.ReadAllBytes(avatarPath);
                var avatarTexture = new Texture2D(4, 4);
                bool success = avatarTexture.LoadImage(avatarData);
                if (success)
                {
                    Utility.Log("Load avatar successful for friend at " + pendingAvatarFriendIndex);

                    friendTargetList[pendingAvatarFriendIndex].avatar = avatarTexture;
                }
                else
                {
                    Utility.Log("Fail to load avatar for friend at " + pendingAvatarFriendIndex);
                    Resources.UnloadAsset(avatarTexture);
                }
                // A cached load finishes within this call, so the next Run moves straight to the
                // following friend.
                pendingAvatarFriendIndex++;
            }
            else
            {
                string url = string.Format(FACEBOOK_GRAPH_AVATAR_URL, friendTargetList[pendingAvatarFriendIndex].facebookId);

                Utility.Log("Load avatar url : " + url + " for friend at " + pendingAvatarFriendIndex);

                avatarRequest = UnityWebRequest.Get(url);

                // Only starts the request; completion is polled by later Run calls.
                avatarRequest.Send();
            }
        }
    }

    public void ResetFriendIndex()
    {
        currentFriendIndex = 0;
    }

    /// <summary>
    /// A startId of -1 continues from currentFriendIndex. Entries with score at or below the given
    /// score are skipped and the stop index is stored; e.g. with scores 100, 200, 300 and score 150
    /// it stops at 1. Null is returned past the end or while that friend's avatar is not yet
    /// loaded, leaving the index there so a later call can return the friend once Run has loaded
    /// it.
    /// </summary>
    public FacebookFriendTargetInfo GetFriendTargetInfo(float score, int startId = -1)
    {
        if (startId == -1)
		{
			startId = currentFriendIndex;
		}

        int listSize = friendTargetList.Count;

        for (; startId < listSize && friendTargetList[startId].score <= score; ++startId){}

        currentFriendIndex = startId;

        if (startId >= listSize)
        {
            return null;
        }

        if (friendTargetList[startId].avatar == null)
            return null;

        return friendTargetList[startId];
    }
}
