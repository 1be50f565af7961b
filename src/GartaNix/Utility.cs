/*
 * Static logging entry points for normal, warning and error messages, each paired with a
 * StringBuilder buffer and a has-data flag. ShowCannotGoBack passes a tag to Log, then calls
 * atlas.Bridge.ATLAS_ShowCannotGoBack.
 */
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GartaNix
{
    public class Utility
    {
		const int androidSectionLength = 1023;

		static bool hasLogData = false;
		static StringBuilder logBuffer = new StringBuilder();

		static bool hasWranningData = false;
		static StringBuilder wranningBuffer = new StringBuilder();

		static bool hasErrorData = false;
		static StringBuilder errorBuffer = new StringBuilder();

		public static void Log(object message){
		}

		public static void LogWarning(object message){
		}

		public static void LogError(object message){
		}

		public static void FlushLog(){
		}

        public static void ShowCannotGoBack(){
            Utility.Log("[GartaNix.LoopWrapper] ShowCannotGoBack()");
            atlas.Bridge.ATLAS_ShowCannotGoBack();
        }
    }
}
