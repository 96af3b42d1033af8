// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): an offline platform whose local user is not signed in.
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine.SocialPlatforms
{
	public enum TimeScope
	{
		Today,
		Week,
		AllTime,
	}

	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
	}

	public interface IScore
	{
		long value { get; set; }
		string userID { get; }
	}

	public interface ILeaderboard
	{
		string id { get; set; }
		TimeScope timeScope { get; set; }
		IScore[] scores { get; }
		void SetUserFilter(string[] userIDs);
		void LoadScores(Action<bool> callback);
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	internal class UserProfile : IUserProfile
	{
		public string userName { get; protected set; } = "";
		public string id { get; protected set; } = "";
		public Texture2D image { get; protected set; }
	}

	internal class LocalUser : UserProfile, ILocalUser
	{
		public bool authenticated => false;

		public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
	}

	internal class Leaderboard : ILeaderboard
	{
		public string id { get; set; } = "";
		public TimeScope timeScope { get; set; } = TimeScope.AllTime;
		public IScore[] scores { get; } = new IScore[0];

		/// <summary>
		/// The user IDs are dropped here, while Unity's leaderboard keeps them as the filter for
		/// later score loads.
		/// </summary>
		public void SetUserFilter(string[] userIDs) { }

		public void LoadScores(Action<bool> callback) => callback?.Invoke(false);
	}
}

namespace UnityEngine
{
	// Nothing is reported or loaded: the player is not signed in to any platform.
	public static class Social
	{
		static readonly LocalUser s_localUser = new LocalUser();

		public static ILocalUser localUser => s_localUser;

		public static ILeaderboard CreateLeaderboard() => new Leaderboard();

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
		public static void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
		public static void LoadAchievements(Action<IAchievement[]> callback) => callback?.Invoke(new IAchievement[0]);

		public static void ShowAchievementsUI() { }
		public static void ShowLeaderboardUI() { }
	}
}
