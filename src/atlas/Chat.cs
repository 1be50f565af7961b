/*
 * Wraps the native Atlas chat functions for rooms, channels, nicknames, messages, reports, ignore
 * lists, invites and avatars. Each one forwards its arguments unchanged to an imported native
 * function and returns its int status. Native code reports back through one callback registered
 * with RegisterChatRequestCallback, which receives a single string. The nested classes and the
 * ignore-list classes are plain public-field containers for chat, report and ignore-list data.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;

namespace atlas
{

	public class Chat
	{

		// These enums must be the same as the values defined in ChatLib.h
		public enum ResponseType
		{
			/// <summary>
			/// Values are implicit, counting from MessageReceived = 0 up to InitializeSuccessfully
			/// = 21, so inserting or reordering a member shifts every later value.
			/// </summary>
			MessageReceived,
			MessageSent,      
			Motd,
			Invite,
			InviteFailed,      
			Report,
			ReportFailed,
			Muted,
			Leave,
			Join,
			ChannelDisconnected,
			MessageTooLong,
			TooManyMessages,
			InviteRequestFailed,
			ReportRequestFailed,
			JoinRequestFailed,
			SendMessageRequestFailed,
			ServiceUnavailable,
			ConnectionError,
			MessageFilter,
			InitializeFailed,
			InitializeSuccessfully
		}

		public enum ChannelType
		{
			UNDEFINED,
			ROOM,
			CHANNEL
		}

		/// <summary>
		/// NONE is 0 and the rest start at 2, so no member has the value 1; casting an arbitrary
		/// int can still yield an unnamed value.
		/// </summary>
		public enum ReportType
		{
			NONE,
			INDECENT_LANGUAGE = 2,
			FLAMING = 3,
			SPAMING = 4,
			INAPPROPRIATE_NAME = 5,
		}

		/// <summary>
		/// The response string is marshalled from an ANSI, null-terminated char pointer into a
		/// managed string before the delegate runs.
		/// </summary>
		public delegate void CallbackDelegate_ChatRequest([MarshalAs(UnmanagedType.LPStr)] string responseStr);

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		internal extern static ResponseValue ATLAS_RegisterChatRequestCallback(System.IntPtr fp);

		[DllImport("Atlas")]
		private extern static int ATLAS_ChatJoinRoom(string roomName);

		[DllImport("Atlas")]
		private extern static int ATLAS_ChatSetNickname(string nickname);

		[DllImport("Atlas")]
		private extern static int ATLAS_ChatSendMessageInRoom(string roomName, string message);

		[DllImport("Atlas")]
		private extern static int ATLAS_ChatLeaveRoom(string roomName);

		[DllImport("Atlas")]
		private extern static int ATLAS_ChatJoinChannel(string channelName);

		[DllImport("Atlas")]
		private extern static int ATLAS_ChatSendMessageInChannel(string channelName, string message);

		[DllImport("Atlas")]
		private extern static int ATLAS_ChatLeaveChannel(string channelName);

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int ATLAS_ChatReportUser(string json);

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int ATLAS_ChatIgnoreUser(string userCredential);

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int ATLAS_ChatComputeAndGetIgnoreListSize();

		/// <summary>
		/// A StringBuilder parameter is marshalled as a writable buffer that native code fills;
		/// size travels as a separate argument.
		/// </summary>
		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int ATLAS_ChatGetIgnoreList(System.Text.StringBuilder ignoredUsersList, int size);

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int ATLAS_ChatUnignoreUser(string userCredential);

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int ATLAS_ChatInviteFriend(string roomName, string userCredential);

		[DllImport("Atlas", CallingConvention = CallingConvention.Cdecl)]
		private extern static int ATLAS_ChatSetAvatar(string url);

		public static int ChatJoinRoom(string roomName)
		{
			return ATLAS_ChatJoinRoom(roomName);
		}

		public static int ChatJoinChannel(string channelName)
		{
			return ATLAS_ChatJoinChannel(channelName);
		}

		public static int ChatSetNickname(string nickname)
		{
			return ATLAS_ChatSetNickname(nickname);
		}

		public static int ChatSendMessageInRoom(string roomName, string message)
		{
			return ATLAS_ChatSendMessageInRoom(roomName, message);
		}

		public static int ChatSendMessageInChannel(string channelName, string message)
		{
			return ATLAS_ChatSendMessageInChannel(channelName, message);
		}

		public static int ChatLeaveRoom(string roomName)
		{
			return ATLAS_ChatLeaveRoom(roomName);
		}

		public static int ChatLeaveChannel(string channelName)
		{
			return ATLAS_ChatLeaveChannel(channelName);
		}

		public static int ChatReportUser(string json)
		{
			return ATLAS_ChatReportUser(json);
		}

		public static int ChatUnignoreUser(string userCredential)
		{
			return ATLAS_ChatUnignoreUser(userCredential);
		}

		public static int ChatComputeAndGetIgnoreListSize()
		{
			return ATLAS_ChatComputeAndGetIgnoreListSize();
		}

		/// <summary>
		/// The caller owns the builder and chooses both its capacity and the size argument; this
		/// method adds no check that they agree.
		/// </summary>
		public static int ChatGetIgnoreList(System.Text.StringBuilder ignoredUsersList, int size)
		{
			return ATLAS_ChatGetIgnoreList(ignoredUsersList, size);
		}

		public static int ChatIgnoreUser(string userCredential)
		{
			return ATLAS_ChatIgnoreUser(userCredential);
		}

		public static int ChatInviteFriend(string roomName, string userCredential)
		{
			return ATLAS_ChatInviteFriend(roomName, userCredential);
		}

		/// <summary>
		/// Sets the avatar.
		/// </summary>
		/// <param name="url">URL.</param>
		public static int ChatSetAvatar(string url)
		{
			return ATLAS_ChatSetAvatar(url);
		}

		private static CallbackDelegate_ChatRequest chatRequestCallback;

		/// <summary>
		/// Unlike the CRM registration methods, a null delegate is not rejected here, and the
		/// native status is returned without remapping.
		/// </summary>
		public static ResponseValue RegisterChatRequestCallback(CallbackDelegate_ChatRequest deleg)
		{
			// The delegate is kept in a field so that it is not collected while native code may
			// still call it through the pointer.
			chatRequestCallback = deleg;
			return ATLAS_RegisterChatRequestCallback(System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(deleg));
		}

		/// <summary>
		/// Public fields of a Serializable class are what field-based serializers read and write,
		/// so renaming or retyping a field changes which data it binds to.
		/// </summary>
		[System.Serializable]
		public class ClientResponse
		{
			public ResponseType type; // message sent or received, user muted...
			public string channelName; // global, local or a room name
			public string message;
			public string untranslatedMessage; // the message before any translation: rephrazor, language filter, etc...
			public string time;
			public string messageId;
			public string nickname;
			public string credential;
			public string avatarLink;
			public string customFields;
			public bool isModerator;
			public bool isCensored;
			public string userCustomFields;
			public ChannelType channelType;
		}

		/// <summary>
		/// The object that's sent to OnlineLib when there is a report.
		/// </summary>
		[System.Serializable]
		public class ReportInfo
		{
			/// <summary>
			/// reportType holds ReportType values, so the named ones are 0 and 2 through 5.
			/// </summary>
			public string channelName;
			public string reportedNickname;
			public string reportedCredential;
			public string description;
			public ChannelType channelType;
			public ReportType reportType;
		}

		/// <summary>
		/// Contains the nickname, message and credential of a sender.
		/// </summary>
		public class MessageEntry
		{
			/// <summary>
			/// Unlike the neighbouring classes, this one carries no Serializable attribute.
			/// </summary>
			public string nickname;
			public string message;
			public string credential;
		}
	}

	/// <summary>
	/// Contains the list of ignored users.
	/// </summary>
	[System.Serializable]
	public class IgnoredUsersData
	{
		/// <summary>
		/// The list starts null; nothing in this class creates it.
		/// </summary>
		public List<IgnoredUser> ignoredUsers;
	}

	/// <summary>
	/// Contains an ignored user and its time stamp.
	/// </summary>
	[System.Serializable]
	public class IgnoredUser
	{
		public string anonymous;
		/// <summary>
		/// timestamp is a 32-bit signed int, holding values up to 2,147,483,647.
		/// </summary>
		public int timestamp;
	}
}
