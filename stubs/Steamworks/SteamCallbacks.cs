// Stand-in for Steamworks.NET's callbacks and call results (Steamworks): handlers are kept, but with Steam not running none is ever called.
namespace Steamworks
{
	public struct GetAuthSessionTicketResponse_t
	{
		public EResult m_eResult;
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}

	public struct LeaderboardScoreUploaded_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
	}

	public struct LeaderboardEntry_t
	{
		public int m_nScore;
	}

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		readonly DispatchDelegate m_func;

		Callback(DispatchDelegate func) { m_func = func; }

		public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }
	}

	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		APIDispatchDelegate m_func;

		CallResult(APIDispatchDelegate func) { m_func = func; }

		public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }

		SteamAPICall_t m_handle;

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null) m_func = func;
			m_handle = hAPICall;
		}
	}
}
