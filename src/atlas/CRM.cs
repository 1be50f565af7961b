/*
 * Exposes the native Atlas CRM functions to managed code, with each public method forwarding its
 * arguments unchanged to an imported native function and returning its result. Two register
 * methods turn a managed delegate into a native function pointer. Each first stores the delegate
 * in a static field so it stays reachable while native code can call it.
 */
using System.Runtime.InteropServices;

namespace atlas
{
	public class CRM
	{
		/// <summary>
		/// Members carry explicit values from 5 to 27, and CRM_ACTION_COUNT takes the next one, 28.
		/// These numbers are what the pointcut callback receives from native code, so changing them
		/// changes which member a native value maps to.
		/// </summary>
		public enum ActionType
		{
			LOG = 5,
			CRM_ACTION_POPUP = 6,
			CRM_ACTION_GIFT = 7,
			CRM_ACTION_GIFT_SECURED = 8,
			CRM_ACTION_GIVE_BUNDLE = 9,
			CRM_ACTION_GIVE_BUNDLE_SECURED = 10,
			CRM_ACTION_LAUNCH_URL = 11,
			CRM_ACTION_LAUNCH_STORE_ITEM = 12,
			CRM_ACTION_LOG = 13,
			CRM_ACTION_LOG_NAME = 14,
			CRM_ACTION_LOG_STATS = 15,
			CRM_ACTION_NOTIFICATION_ICON = 16,
			CRM_ACTION_NATIVE_POPUP = 17,
			CRM_ACTION_LOCAL_NOTIFICATION = 18,
			CRM_LISTNER_INITIALIZE_CRM = 19,
			CRM_ACTION_GLADS_BANNER = 20,
			CRM_ACTION_GLADS_INTERSTITIAL = 21,
			CRM_ACTION_GLADS_INCENTIVIZED_VIDEO = 22,
			CRM_ACTION_NATIVE_AD = 23,
			CRM_LISTNER_DISPLAY_ADS_FAILED = 24,
			CRM_LISTNER_DISPLAY_BANNER_FAILED = 25,
			CRM_LISTNER_BANNER_STATE_CHANGE = 26,
			CRM_LISTNER_FULLSCREEN_STATE_CHANGE = 27,
			CRM_ACTION_COUNT,
		}

		/// <summary>
		/// Signature that native code invokes through the pointer registered by
		/// RegisterTriggerPointcutCallback; the action type arrives as its underlying int value.
		/// </summary>
		public delegate int CallbackDelegate_TriggerPointcut(ActionType actionType, bool result, string jsondata);

		public delegate void CallbackDelegate_ConfigRefreshed();

		/// <summary>
		/// These hold the last registered delegates; without these references the garbage collector
		/// could reclaim a delegate whose function pointer native code still holds.
		/// </summary>
		internal static CallbackDelegate_TriggerPointcut s_triggerPointcutCallback = null;
		internal static CallbackDelegate_ConfigRefreshed s_crmConfigRefreshedCallback = null;

		[DllImport("Atlas")]
		private extern static int ATLAS_CrmRefreshConfigs();

		/// <summary>
		/// A pointcut takes a location plus up to three name and value string pairs, all passed
		/// straight through.
		/// </summary>
		[DllImport("Atlas")]
		private extern static ResponseValue ATLAS_CrmTriggerPointcut(string location, string param1Name, string param1Value, string param2Name, string param2Value, string param3Name, string param3Value);

		[DllImport("Atlas")]
		private extern static bool ATLAS_CrmCheckActionAvailable(string location, string param1Name, string param1Value, string param2Name, string param2Value, string param3Name, string param3Value);

		[DllImport("Atlas")]
		private extern static int ATLAS_CrmLaunchPopUp(string popup);

		public static int CrmRefreshConfigs()
		{
			return ATLAS_CrmRefreshConfigs();
		}
		
		public static ResponseValue CrmTriggerPointcut(string location, string param1Name, string param1Value, string param2Name, string param2Value, string param3Name, string param3Value)
		{
			return ATLAS_CrmTriggerPointcut(location, param1Name, param1Value, param2Name, param2Value, param3Name, param3Value);
		}

		public static bool CheckActionAvailable(string location, string param1Name, string param1Value, string param2Name, string param2Value, string param3Name, string param3Value)
		{
			return ATLAS_CrmCheckActionAvailable(location, param1Name, param1Value, param2Name, param2Value, param3Name, param3Value);
		}

		public static int LaunchPopUp(string data)
		{
			return ATLAS_CrmLaunchPopUp(data);
		}

		/// <summary>
		/// Same native call as LaunchPopUp.
		/// </summary>
		public static int CrmLaunchPopUp(string popup)
		{
			return ATLAS_CrmLaunchPopUp(popup);
		}

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static ResponseValue ATLAS_RegisterTriggerPointcutCallback(System.IntPtr fp);

		public static ResponseValue RegisterTriggerPointcutCallback(CallbackDelegate_TriggerPointcut deleg)
		{
			// A null delegate is rejected before anything is stored, so an earlier registration
			// stays in the static field.
			if (deleg == null)
			{
				return ResponseValue.CALLBACK_IS_NULL;
			}
			s_triggerPointcutCallback = deleg;
			ResponseValue ret = ATLAS_RegisterTriggerPointcutCallback(System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(s_triggerPointcutCallback));
			// BRIDGE_NOT_CREATED is reported to callers as CALLBACK_SAVED, because the delegate
			// has already been kept in the static field.
			if (ret == ResponseValue.BRIDGE_NOT_CREATED)
			{
				return ResponseValue.CALLBACK_SAVED;
			}
			return ret;
		}

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static ResponseValue ATLAS_RegisterConfigRefreshedCallback(System.IntPtr fp);

		public static ResponseValue RegisterCrmConfigRefreshedCallback(CallbackDelegate_ConfigRefreshed deleg)
		{
			if (deleg == null)
			{
				return ResponseValue.CALLBACK_IS_NULL;
			}
			s_crmConfigRefreshedCallback = deleg;
			ResponseValue ret = ATLAS_RegisterConfigRefreshedCallback(System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(s_crmConfigRefreshedCallback));
			if (ret == ResponseValue.BRIDGE_NOT_CREATED)
			{
				return ResponseValue.CALLBACK_SAVED;
			}
			return ret;
		}
	}
}
