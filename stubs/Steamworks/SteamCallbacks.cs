// Stand-in for Steamworks.NET's callbacks and call results (Steamworks): a callback gets each result of its type, a call result
// the result of the call it was set to (a new call replaces the one before), when SteamAPI.RunCallbacks runs.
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

	/// <summary>
	/// Only the score is kept; Steamworks' entry also has the user, global rank, UGC handle and
	/// details count.
	/// </summary>
	public struct LeaderboardEntry_t
	{
		public int m_nScore;
	}

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		readonly DispatchDelegate m_func;

		Callback(DispatchDelegate func) { m_func = func; }

		public static Callback<T> Create(DispatchDelegate func)
		{
			var callback = new Callback<T>(func);
			SteamAPI.callbacks.Add(callback);
			return callback;
		}

		internal void Dispatch(T param) { m_func(param); }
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
			SteamAPI.calls.Remove(m_handle.m_SteamAPICall);
			m_handle = hAPICall;
			// The I/O failure flag is always false here, while Steamworks passes true when the
			// call fails.
			SteamAPI.calls[hAPICall.m_SteamAPICall] = result => m_func?.Invoke((T)result, false);
		}
	}
}
