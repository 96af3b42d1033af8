// Stand-in for Steamworks.NET's API (Steamworks): Steam is not running, so Init fails and every call answers false, 0, an invalid id or "".
namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool Init() { return false; }
	}

	public static class SteamApps
	{
		public static string GetCurrentGameLanguage() { return ""; }
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() { return CSteamID.Nil; }

		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			pcbTicket = 0;
			return HAuthTicket.Invalid;
		}

		public static void CancelAuthTicket(HAuthTicket hAuthTicket) { }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { return ""; }
		public static bool SetRichPresence(string pchKey, string pchValue) { return false; }
		public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default) { }
		public static int GetFriendCount(EFriendFlags iFriendFlags) { return 0; }
		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) { return CSteamID.Nil; }
		public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend) { return EPersonaState.k_EPersonaStateOffline; }
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID() { return AppId_t.Invalid; }

		public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText) { return false; }

		public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
		{
			pchText = "";
			return false;
		}
	}

	public static class SteamUserStats
	{
		public static bool RequestCurrentStats() { return false; }
		public static bool StoreStats() { return false; }
		public static bool GetStat(string pchName, out int pData) { pData = 0; return false; }
		public static bool GetStat(string pchName, out float pData) { pData = 0f; return false; }
		public static bool SetStat(string pchName, int nData) { return false; }
		public static bool SetStat(string pchName, float fData) { return false; }
		public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = false; return false; }
		public static bool SetAchievement(string pchName) { return false; }
		public static string GetAchievementDisplayAttribute(string pchName, string pchKey) { return ""; }

		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName) { return SteamAPICall_t.Invalid; }
		public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard) { return ""; }

		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			return SteamAPICall_t.Invalid;
		}

		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			return SteamAPICall_t.Invalid;
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = default(LeaderboardEntry_t);
			return false;
		}
	}
}
