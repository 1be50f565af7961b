// Stands in for the atlas SDK's online services (Gaia): sign-in as the one local player, its data center, the version check, the assets in the Iris folder beside this file, the game campaign config (GameCampaign.json in the data folder, else the one beside this file) and the leaderboards, kept in a file in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace atlas
{
    public class Gaia
    {
        public enum GaiaOperationCode
        {
            INIT,
        }

        public enum GaiaErrorCode
        {
            NO_ERROR,
        }

        public delegate void CallbackDelegate_GaiaInit(GaiaOperationCode operationCode, GaiaErrorCode errorCode, string credential);
        public delegate void CallbackDelegate_ListDatacenters(int errorCode, string datacenter);
        public delegate void CallbackDelegate_ImportFriends(int errorCode, string friends);
        public delegate void CallbackDelegate_Response(int errorCode, string response);

        public static CallbackDelegate_GaiaInit s_gaiaInitCallback;
        public static CallbackDelegate_ListDatacenters s_gaiaListDatacentersCallback;

        /// <summary>
        /// Leaderboard types, as LoopWrapper.LBType numbers them.
        /// </summary>
        public const int LEADERBOARD_TOP = 0;
        public const int LEADERBOARD_AROUND_ME = 1;

        private class LeaderboardEntry
        {
            public string credential;
            public string display_name;
            public double score;
        }

        private static readonly JsonSerializerOptions s_jsonOptions = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Gaia is up at once, signed in anonymously as the one local player.
        /// </summary>
        public static int RegisterGaiaInitCallback(CallbackDelegate_GaiaInit cb)
        {
            cb(GaiaOperationCode.INIT, GaiaErrorCode.NO_ERROR, "anonymous:" + SocialLib.GLSocialManager.LOCAL_USER_ID);
            return 0;
        }

        public static int RegisterGaiaListDatacentersCallback(CallbackDelegate_ListDatacenters cb)
        {
            cb(0, "local");
            return 0;
        }

        /// <summary>
        /// The local player has no friends to import.
        /// </summary>
        public static void OsirisImportFriends(string accessToken, CallbackDelegate_ImportFriends cb)
        {
            cb(0, "[]");
        }

        /// <summary>
        /// 0 no update, 1 optional, 2 required: the environment variable GAME_UPDATE_STATUS, else 0.
        /// </summary>
        public static int GetVersionUpdateStatus()
        {
            int status;
            int.TryParse(Environment.GetEnvironmentVariable("GAME_UPDATE_STATUS"), out status);
            return status;
        }

        /// <summary>
        /// The GameCampaign.json of the data folder when it holds one, else the one shipped beside the program.
        /// </summary>
        public static void GetGameCampaign(CallbackDelegate_Response cb)
        {
            string path = Path.Combine(Application.persistentDataPath, "GameCampaign.json");
            if (!File.Exists(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, "GameCampaign.json");
            }
            cb(0, File.ReadAllText(path));
        }

        /// <summary>
        /// An asset's URL is the file:// URL of the file of that name in the Iris folder beside the program; error 1
        /// for a name it doesn't hold.
        /// </summary>
        public static void IrisGetAssetURL(string assetName, CallbackDelegate_Response cb)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Iris", assetName);
            if (File.Exists(path))
            {
                cb(0, new Uri(path).AbsoluteUri);
            }
            else
            {
                cb(1, string.Empty);
            }
        }

        public static void IrisGetAsset(string url, CallbackDelegate_Response cb)
        {
            WWW download = new WWW(url);
            if (download.error == null)
            {
                cb(0, System.Text.Encoding.UTF8.GetString(download.bytes));
            }
            else
            {
                cb(1, string.Empty);
            }
        }

        /// <summary>
        /// Keeps the best score of each player. A player is the id after the credential's last ':', so the anonymous
        /// and the Facebook sign-in of the local player share one entry.
        /// </summary>
        public static void OsirisPostScore(string leaderboardId, string credential, string displayName, int score, CallbackDelegate_Response cb)
        {
            List<LeaderboardEntry> entries = LoadLeaderboard(leaderboardId);
            LeaderboardEntry entry = entries.Find(e => PlayerId(e.credential) == PlayerId(credential));
            if (entry == null)
            {
                entry = new LeaderboardEntry();
                entries.Add(entry);
            }
            entry.credential = credential;
            entry.display_name = displayName;
            entry.score = Math.Max(entry.score, score);
            File.WriteAllText(LeaderboardPath(leaderboardId), JsonSerializer.Serialize(entries, s_jsonOptions));
            cb(0, string.Empty);
        }

        /// <summary>
        /// Answers the ranked scores: the first limit of them, or for AROUND_ME the limit around the player. Every kept
        /// player counts as a friend of the local player, so FRIENDS answers as TOP does.
        /// </summary>
        public static void OsirisGetLeaderboard(string leaderboardId, int type, int limit, string credential, CallbackDelegate_Response cb)
        {
            List<LeaderboardEntry> ranked = LoadLeaderboard(leaderboardId).OrderByDescending(e => e.score).ToList();
            int mine = ranked.FindIndex(e => PlayerId(e.credential) == PlayerId(credential));
            int first = (type == LEADERBOARD_AROUND_ME && mine >= 0) ? Math.Max(0, mine - limit / 2) : 0;
            var data = ranked.Skip(first).Take(limit).Select((e, i) => Row(e, first + i, i)).ToArray();
            var myEntry = (mine >= 0) ? Row(ranked[mine], mine, mine - first) : Row(new LeaderboardEntry(), -1, 0);
            cb(0, JsonSerializer.Serialize(new { id = leaderboardId, total_entries = ranked.Count, my_entry = myEntry, data = data }));
        }

        private static object Row(LeaderboardEntry entry, int position, int index)
        {
            return new { index = index, rank = position + 1, display_name = entry.display_name, score = entry.score, credential = entry.credential };
        }

        private static string PlayerId(string credential)
        {
            return credential.Substring(credential.LastIndexOf(':') + 1);
        }

        private static string LeaderboardPath(string leaderboardId)
        {
            return Path.Combine(Application.persistentDataPath, "leaderboard_" + leaderboardId + ".json");
        }

        private static List<LeaderboardEntry> LoadLeaderboard(string leaderboardId)
        {
            string path = LeaderboardPath(leaderboardId);
            return File.Exists(path) ? JsonSerializer.Deserialize<List<LeaderboardEntry>>(File.ReadAllText(path), s_jsonOptions) : new List<LeaderboardEntry>();
        }
    }
}
