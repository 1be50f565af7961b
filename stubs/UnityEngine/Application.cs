// Stand-in for UnityEngine.Application: data folders and a Quit that only asks the host to stop.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        // GAME_DATA, else ./save; created when asked for.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA");
                dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "save" : dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string temporaryCachePath { get { return persistentDataPath; } }
        public static string streamingAssetsPath { get { return Path.Combine(Resources.Root, "StreamingAssets"); } }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); } }

        public static void Quit() { UnityHost.QuitRequested = true; }
    }
}
