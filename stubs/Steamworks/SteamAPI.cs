// Stand-in for Steamworks.NET's API (Steamworks): a running Steam client with a signed-in local user (the machine's user).
// Stats, achievements, leaderboards, rich presence and tickets are kept in memory from the calls; callbacks and call results
// come on the next SteamAPI.RunCallbacks (SteamManager's Update). No friends, no overlay, no Big Picture text input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
	public static class SteamAPI
	{
		internal static readonly AppId_t appID = new AppId_t(1);
		internal static string personaName;
		internal static CSteamID user;
		internal static uint lastTicket;
		internal static Dictionary<string, string> richPresence;
		internal static Dictionary<string, int> intStats;
		internal static Dictionary<string, float> floatStats;
		internal static HashSet<string> achieved;
		internal static List<string> unstored;
		internal static List<string> leaderboards;
		internal static List<Dictionary<ulong, int>> scores;
		internal static List<LeaderboardEntry_t[]> downloads;
		internal static List<object> callbacks;
		internal static Dictionary<ulong, Action<object>> calls;
		static Queue<Action> s_pending;
		static ulong s_lastCall;

		internal static bool Init()
		{
			personaName = Environment.UserName;
			user = new CSteamID((ulong)personaName.Aggregate(17L, (h, c) => h * 31 + c) & 0xFFFFFFFF);
			richPresence = new Dictionary<string, string>();
			intStats = new Dictionary<string, int>();
			floatStats = new Dictionary<string, float>();
			achieved = new HashSet<string>();
			unstored = new List<string>();
			leaderboards = new List<string>();
			scores = new List<Dictionary<ulong, int>>();
			downloads = new List<LeaderboardEntry_t[]>();
			callbacks = new List<object>();
			calls = new Dictionary<ulong, Action<object>>();
			s_pending = new Queue<Action>();
			return true;
		}

		// what came since the last run goes to its callbacks and call results
		internal static void RunCallbacks()
		{
			for (int n = s_pending.Count; n > 0; --n)
				s_pending.Dequeue()();
		}

		internal static void Post<T>(T data)
		{
			s_pending.Enqueue(() => { foreach (var c in callbacks.OfType<Callback<T>>().ToArray()) c.Dispatch(data); });
		}

		internal static SteamAPICall_t Call<T>(T result)
		{
			var call = new SteamAPICall_t(++s_lastCall);
			s_pending.Enqueue(() =>
			{
				if (calls.TryGetValue(call.m_SteamAPICall, out Action<object> done) && calls.Remove(call.m_SteamAPICall))
					done(result);
			});
			return call;
		}
	}

	public static class SteamApps
	{
		/// <summary>
		/// The language is always empty here, while Steamworks returns the game language's API
		/// name, such as "english".
		/// </summary>
		public static string GetCurrentGameLanguage() { return ""; }
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() { return SteamAPI.user; }

		// the ticket names the user and the ticket; its response comes as a callback
		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			var ticket = new HAuthTicket(++SteamAPI.lastTicket);
			var bytes = BitConverter.GetBytes(SteamAPI.user.m_SteamID).Concat(BitConverter.GetBytes(ticket.m_HAuthTicket)).ToArray();
			pcbTicket = (uint)Math.Min(bytes.Length, cbMaxTicket);
			System.Array.Copy(bytes, pTicket, pcbTicket);
			SteamAPI.Post(new GetAuthSessionTicketResponse_t { m_eResult = EResult.k_EResultOK });
			return ticket;
		}

		/// <summary>
		/// This does nothing, while Steamworks invalidates the ticket.
		/// </summary>
		public static void CancelAuthTicket(HAuthTicket hAuthTicket) { }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { return SteamAPI.personaName; }

		public static bool SetRichPresence(string pchKey, string pchValue)
		{
			if (string.IsNullOrEmpty(pchValue)) SteamAPI.richPresence.Remove(pchKey);
			else SteamAPI.richPresence[pchKey] = pchValue;
			return true;
		}

		/// <summary>
		/// This does nothing, while Steamworks opens the overlay at the page.
		/// </summary>
		public static void ActivateGameOverlayToWebPage(string pchURL, EActivateGameOverlayToWebPageMode eMode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default) { }
		/// <summary>
		/// There are never any friends here; Steamworks counts the user's friends that match the
		/// flags.
		/// </summary>
		public static int GetFriendCount(EFriendFlags iFriendFlags) { return 0; }
		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) { return CSteamID.Nil; }
		public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend) { return EPersonaState.k_EPersonaStateOffline; }
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID() { return SteamAPI.appID; }

		/// <summary>
		/// This never shows anything and always returns false; Steamworks returns true once it
		/// shows the text input.
		/// </summary>
		public static bool ShowGamepadTextInput(EGamepadTextInputMode eInputMode, EGamepadTextInputLineMode eLineInputMode, string pchDescription, uint unCharMax, string pchExistingText) { return false; }

		public static bool GetEnteredGamepadTextInput(out string pchText, uint cchText)
		{
			pchText = "";
			return false;
		}
	}

	// every stat and achievement the game names is there, at 0 and locked until set
	public static class SteamUserStats
	{
		static ulong GameID { get { return (ulong)new CGameID(SteamAPI.appID); } }

		public static bool RequestCurrentStats()
		{
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool StoreStats()
		{
			foreach (var name in SteamAPI.unstored)
				SteamAPI.Post(new UserAchievementStored_t { m_nGameID = GameID, m_rgchAchievementName = name });
			SteamAPI.unstored.Clear();
			SteamAPI.Post(new UserStatsStored_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		/// <summary>
		/// These return true for any name, while Steamworks returns false for a stat the game does
		/// not define.
		/// </summary>
		public static bool GetStat(string pchName, out int pData) { SteamAPI.intStats.TryGetValue(pchName, out pData); return true; }
		public static bool GetStat(string pchName, out float pData) { SteamAPI.floatStats.TryGetValue(pchName, out pData); return true; }
		public static bool SetStat(string pchName, int nData) { SteamAPI.intStats[pchName] = nData; return true; }
		public static bool SetStat(string pchName, float fData) { SteamAPI.floatStats[pchName] = fData; return true; }
		public static bool GetAchievement(string pchName, out bool pbAchieved) { pbAchieved = SteamAPI.achieved.Contains(pchName); return true; }

		public static bool SetAchievement(string pchName)
		{
			if (SteamAPI.achieved.Add(pchName)) SteamAPI.unstored.Add(pchName);
			return true;
		}

		/// <summary>
		/// The attribute is always empty here, while Steamworks returns the achievement's name,
		/// description or hidden flag.
		/// </summary>
		public static string GetAchievementDisplayAttribute(string pchName, string pchKey) { return ""; }

		/// <summary>
		/// Any name makes a new board here and is reported found, while Steamworks reports a board
		/// that does not exist as not found.
		/// </summary>
		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			if (!SteamAPI.leaderboards.Contains(pchLeaderboardName))
			{
				SteamAPI.leaderboards.Add(pchLeaderboardName);
				SteamAPI.scores.Add(new Dictionary<ulong, int>());
			}
			var board = new SteamLeaderboard_t { m_SteamLeaderboard = (ulong)SteamAPI.leaderboards.IndexOf(pchLeaderboardName) + 1 };
			return SteamAPI.Call(new LeaderboardFindResult_t { m_hSteamLeaderboard = board, m_bLeaderboardFound = 1 });
		}

		public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard)
		{
			var i = (int)hSteamLeaderboard.m_SteamLeaderboard - 1;
			return i >= 0 && i < SteamAPI.leaderboards.Count ? SteamAPI.leaderboards[i] : "";
		}

		// the one method the game asks for keeps the best score
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			var board = SteamAPI.scores[(int)hSteamLeaderboard.m_SteamLeaderboard - 1];
			if (!board.TryGetValue(SteamAPI.user.m_SteamID, out int best) || nScore > best)
				board[SteamAPI.user.m_SteamID] = nScore;
			return SteamAPI.Call(new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard });
		}

		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			var board = SteamAPI.scores[(int)hSteamLeaderboard.m_SteamLeaderboard - 1];
			var entries = prgUsers.Take(cUsers).Where(u => board.ContainsKey(u.m_SteamID)).Select(u => new LeaderboardEntry_t
			{
				m_nScore = board[u.m_SteamID],
			}).ToArray();
			SteamAPI.downloads.Add(entries);
			return SteamAPI.Call(new LeaderboardScoresDownloaded_t
			{
				m_hSteamLeaderboard = hSteamLeaderboard,
				m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = (ulong)SteamAPI.downloads.Count },
				m_cEntryCount = entries.Length,
			});
		}

		/// <summary>
		/// The details array is never filled here, while Steamworks copies up to cDetailsMax
		/// details into it.
		/// </summary>
		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			var entries = SteamAPI.downloads[(int)hSteamLeaderboardEntries.m_SteamLeaderboardEntries - 1];
			pLeaderboardEntry = index >= 0 && index < entries.Length ? entries[index] : default(LeaderboardEntry_t);
			return index >= 0 && index < entries.Length;
		}
	}
}
