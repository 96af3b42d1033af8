/*
 * Base for wave-survival levels, holding inspector leaderboard and achievement IDs and wave
 * counters that default to 0 unless a subclass overrides them.
 */
namespace rpg
{
	public class Level_Survival : Level
	{
		[UnityEngine.SerializeField] string _LeaderboardID = null;
		[UnityEngine.SerializeField] string _AchievementID = null;
		public string leaderboardID { get { return _LeaderboardID; } }
		public string achievementID { get { return _AchievementID; } }
		public virtual int currentWave { get { return 0; } }
		public virtual int completedWaveCount { get { return 0; } }
	}
}
