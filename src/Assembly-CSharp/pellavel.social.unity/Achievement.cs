/*
 * An asset that holds one achievement's settings and exposes them through IAchievementParams. The
 * same id serves as both the game id and the platform id. Title and description are always null.
 */
using UnityEngine;

namespace pellavel.social.unity {
	public class Achievement : ScriptableObject, IAchievementParams {

		public string _AchievementID;
		public double _AchievementValue;
		public AchievementStatType _StatType;
		public string _StatID;
		
		#region IAchievementParams implementation
		
		public string gameID {
			get {
				return _AchievementID;
			}
		}
		public string platformID {
			get {
				return _AchievementID;
			}
		}
		public double value {
			get {
				return _AchievementValue;
			}
		}
		public AchievementStatType statType {
			get {
				return _StatType;
			}
		}
		public string statID {
			get {
				return _StatID;
			}
		}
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
		
		#endregion
	}
}
