/*
 * An asset that exposes a leaderboard id through ILeaderboardParams, using it as both the game id
 * and the platform id. Title and description are null.
 */
using UnityEngine;

namespace pellavel.social.unity {

	public class Leaderboard : ScriptableObject, ILeaderboardParams {

		public string _LeaderboardID;
		
		#region ILeaderboardParams implementation
		
		public string title {
			get {
				return null;
			}
		}
		public string description {
			get {
				return null;
			}
		}
		public string gameID {
			get {
				return _LeaderboardID;
			}
		}
		public string platformID {
			get {
				return _LeaderboardID;
			}
		}
		
		#endregion
	}
}
