using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace atlas.AnubisLib
{
	/// <summary>
	/// Pass-through for automatic matchmaking and leaving a room.
	/// </summary>
	public class AnubisManager
	{
		/// <summary>
		/// Callback delegate.
		/// </summary>
		public delegate void CallbackDelegate_AnubisAutoMatch(bool roomOwner, string roomName, int capacity, int availableSlots);

		/// <summary>
		/// Callbacks.
		/// </summary>
		private static CallbackDelegate_AnubisAutoMatch s_autoMatchCallback;
		private static readonly List<CallbackDelegate_AnubisAutoMatch> s_autoMatchCallbacks = new List<CallbackDelegate_AnubisAutoMatch>();

		[DllImport("Atlas")]
		private static extern int ATLAS_AnubisAutoMatch(string filters, string userName, int timeout, System.IntPtr fp);
		[DllImport("Atlas")]
		private static extern ResponseValue ATLAS_AnubisLeaveRoom();

		/// <summary>
		/// Looks for a room available for auto matching.
		/// </summary>
		/// <param name="filters">Set the parameters to compare to the ones in the room info.</param>
		/// <param name="userName">Set the user name to find the other player.</param>
		/// <param name="timeout">Set the timeout for the call.</param>
		/// <param name="cb">Set the callback that receives the room found.</param>
		public static int AnubisAutoMatch(string filters, string userName, int timeout, CallbackDelegate_AnubisAutoMatch cb)
		{
			// The delegate is stored in a static field so it survives until native code calls it
			// back. Every delegate handed to native code is also kept in a static list, so an
			// earlier one stays alive while its pointer may still be held natively.
			s_autoMatchCallback = cb;
			if (cb != null && !s_autoMatchCallbacks.Exists(d => ReferenceEquals(d, cb)))
				s_autoMatchCallbacks.Add(cb);
			return ATLAS_AnubisAutoMatch(filters, userName, timeout, System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(s_autoMatchCallback));
		}

		public static ResponseValue AnubisLeaveRoom()
		{
			return ATLAS_AnubisLeaveRoom();
		}
	}
}
