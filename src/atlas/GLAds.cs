/*
 * Bridges the native Atlas ad layer and managed code in both directions. Outgoing calls convert
 * enums to uint, and native int flags to bool. Incoming calls arrive through LockOrientation and
 * RestoreOrientation, which RegisterCallbacks hands to native code. Both reach SetOrientation,
 * which creates one shared helper on first use and reuses it afterwards.
 */
namespace atlas
{
	using System.Runtime.InteropServices;
	using AOT;

	public class GLAds
	{
		/// <summary>
		/// Backed by uint so the cast in GetQueryTimeout passes the value unchanged: BANNER is 0,
		/// FULLSCREEN 1, NATIVEAD 2.
		/// </summary>
		public enum AdType : uint
		{
			BANNER,
			FULLSCREEN,
			NATIVEAD
		}

		public enum ControllerEvent : uint
		{
			UNDEFINED,
			LEFT_TRIGGER,
			RIGHT_TRIGGER,
			LEFT_STICK_X,
			LEFT_STICK_Y,
			RIGHT_STICK_X,
			RIGHT_STICK_Y,
			DPAD_UP,
			DPAD_DOWN,
			DPAD_LEFT,
			DPAD_RIGHT,
			LEFT_BUMPER,
			RIGHT_BUMPER,
			BUTTON_Y,
			BUTTON_A,
			BUTTON_X,
			BUTTON_B,
			BUTTON_START,
			BUTTON_SELECT,
			BUTTON_BACK,
			BUTTON_LEFT_STICK,
			BUTTON_RIGHT_STICK,
		}

		public static bool OnBackPressed()
		{
			// Any nonzero native result counts as true, so 1 and -1 both give true and only 0
			// gives false.
			return ATLAS_GLAds_OnBackPressed() != 0 ? true : false;
		}

		public static bool IsBannerMRAIDExpanded()
		{
			return ATLAS_GLAds_IsBannerMRAIDExpanded() != 0 ? true : false;
		}

		public static ResponseValue OnControllerEvent(ControllerEvent controllerEvent, double value)
		{
			return ATLAS_GLAds_OnControllerEvent((uint)controllerEvent, value);
		}

		/// <summary>
		/// width and height are passed by reference, so native code writes the banner size straight
		/// into the caller's variables.
		/// </summary>
		public static ResponseValue GetBannerSize(ref int width, ref int height, int renderWidth, int renderHeight)
		{
			return ATLAS_GLAds_GetBannerSize(ref width, ref height, renderWidth, renderHeight);
		}

		public static int GetQueryTimeout(AdType adType)
		{
			return ATLAS_GLAds_GetQueryTimeout((uint)adType);
		}

		/// <summary>
		/// Helper used to lock the orientation of the device to a specific value.
		/// </summary>
		private static OnlineLibsOrientationHelper m_orientationHelper = null;

		// Define Delegates for native to managed callback.
		private delegate void CB_GLAds_int(int p0);
		private delegate void CB_GLAds_void();

		/// <summary>
		/// Locks the orientation to the value requested by native code.
		/// </summary>
		/// <param name="value">Value.</param>
		[MonoPInvokeCallback(typeof(CB_GLAds_int))]
		public static void LockOrientation(int value)
		{
			OnlineLibsOrientationHelper.Orientation orientation;

			// Native value 0 gives None, 1 Portrait and 2 Landscape; anything else, such as 5 or
			// -1, also falls back to None.
			switch (value)
			{
				case 0:
					orientation = OnlineLibsOrientationHelper.Orientation.None;
					break;
				case 1:
					orientation = OnlineLibsOrientationHelper.Orientation.Portrait;
					break;
				case 2:
					orientation = OnlineLibsOrientationHelper.Orientation.Landscape;
					break;
				default:
					orientation = OnlineLibsOrientationHelper.Orientation.None;
					break;
			}
			SetOrientation(orientation);
		}

		/// <summary>
		/// Restores the default orientation.
		/// </summary>
		[MonoPInvokeCallback(typeof(CB_GLAds_void))]
		public static void RestoreOrientation()
		{
			// Same effect as LockOrientation(0).
			SetOrientation(OnlineLibsOrientationHelper.Orientation.None);
		}

		// Callbacks kept alive while registered with native code
		private static CB_GLAds_int s_lockOrientationCallback;
		private static CB_GLAds_void s_restoreOrientationCallback;

		// Function Definitions
		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int ATLAS_GLAds_OnBackPressed();

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int ATLAS_GLAds_IsBannerMRAIDExpanded();

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static ResponseValue ATLAS_GLAds_OnControllerEvent(uint controllerEvent, double value);

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static ResponseValue ATLAS_GLAds_GetBannerSize(ref int width, ref int height, int renderWidth, int renderHeight);

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int ATLAS_GLAds_GetQueryTimeout(uint adType);

		/// <summary>
		/// The delegate argument is marshalled to a native function pointer at the call; the
		/// MonoPInvokeCallback attributes on the target methods let AOT runtimes produce that entry
		/// point.
		/// </summary>
		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int GLAds_Unity_Set_Callback_LockOrientation(CB_GLAds_int callback);
		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int GLAds_Unity_Set_Callback_RestoreOrientation(CB_GLAds_void callback);

		/// <summary>
		/// Sets the orientation.
		/// </summary>
		/// <param name="orientation">Orientation.</param>
		private static void SetOrientation(OnlineLibsOrientationHelper.Orientation orientation)
		{
			// The helper is built on the first orientation request, and the same instance handles
			// every later one.
			if (m_orientationHelper == null)
			{
				m_orientationHelper = new OnlineLibsOrientationHelper();
			}

			m_orientationHelper.LockOrientation(orientation);
		}

		internal static void RegisterCallbacks()
		{
			// register the callbacks with the native code
			s_lockOrientationCallback = LockOrientation;
			s_restoreOrientationCallback = RestoreOrientation;
			// Both delegates are held in static fields before being passed, so the function
			// pointers native code receives stay backed by live delegates.
			GLAds_Unity_Set_Callback_LockOrientation(s_lockOrientationCallback);
			GLAds_Unity_Set_Callback_RestoreOrientation(s_restoreOrientationCallback);
		}
	}
}
