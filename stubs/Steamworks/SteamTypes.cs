// Stand-in for Steamworks.NET's handles, ids and enums (Steamworks): plain values; an invalid one (0) stands for none.
namespace Steamworks
{
	/// <summary>
	/// Only the members the scripts use are declared, with the same values that Steamworks.NET
	/// gives them.
	/// </summary>
	public enum EResult { k_EResultOK = 1 }
	public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodKeepBest = 1 }
	public enum EActivateGameOverlayToWebPageMode { k_EActivateGameOverlayToWebPageMode_Default = 0 }
	public enum EGamepadTextInputMode { k_EGamepadTextInputModeNormal = 0 }
	public enum EGamepadTextInputLineMode { k_EGamepadTextInputLineModeSingleLine = 0 }
	public enum EPersonaState { k_EPersonaStateOffline = 0, k_EPersonaStateOnline = 1, k_EPersonaStateLookingToPlay = 6 }

	[System.Flags]
	public enum EFriendFlags { k_EFriendFlagNone = 0, k_EFriendFlagImmediate = 4 }

	public struct CSteamID
	{
		public ulong m_SteamID;

		internal CSteamID(ulong id) { m_SteamID = id; }

		internal static readonly CSteamID Nil = new CSteamID();
	}

	public struct AppId_t
	{
		internal uint m_AppId;

		internal AppId_t(uint value) { m_AppId = value; }
	}

	public struct CGameID
	{
		internal ulong m_GameID;

		public CGameID(AppId_t appId) { m_GameID = appId.m_AppId; }

		public static explicit operator ulong(CGameID id) { return id.m_GameID; }
	}

	public struct HAuthTicket
	{
		internal uint m_HAuthTicket;

		internal HAuthTicket(uint value) { m_HAuthTicket = value; }
	}

	public struct SteamAPICall_t
	{
		internal ulong m_SteamAPICall;

		internal SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
	}

	public struct SteamLeaderboardEntries_t
	{
		internal ulong m_SteamLeaderboardEntries;
	}
}
