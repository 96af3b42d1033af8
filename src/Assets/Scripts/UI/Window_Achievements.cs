/*
 * Window that builds one cell for each configured achievement id the first time it opens, and
 * refreshes those cells each later time. The cell array runs parallel to _AchievementIDs. Ids the
 * social library does not know leave a null slot, and that slot is skipped on refresh.
 */
using rpg.ui;
using pellavel.social;
using UnityEngine;

namespace rpg.ui
{
	/// <summary>
	/// Окно показывающее список доступных достижений.
	/// </summary>
	public class AchievementsWindow : Window
	{
		[SerializeField]
		private string[] _AchievementIDs;

		[SerializeField]
		private Achievement _AchievementPrefab;

		[SerializeField]
		private Transform _AchievementsParent;

		private Achievement[] m_achievemens;

		private bool m_initialized;

		private void Init()
		{
			if (m_initialized) return;
			m_initialized = true;

			// Indexed like _AchievementIDs so UpdateAchievements can pair each cell with its id.
			m_achievemens = new Achievement[_AchievementIDs.Length];
			for (var i = 0; i < _AchievementIDs.Length; i++)
			{
				var t = _AchievementIDs[i];
				var achievement = App.social.social.GetAchivement(t);

				// Unknown ids get no cell and stay null.
				if (achievement != null)
				{
					var a = Instantiate(_AchievementPrefab, _AchievementsParent);
					a.UpdateAchievement(t, achievement.achieved, (float)achievement.percentCompleted);
					a.gameObject.SetActive(true);

					m_achievemens[i] = a;
				}
			}
		}

		private void UpdateAchievements()
		{
			for (var i = 0; i < _AchievementIDs.Length; i++)
			{
				var a = m_achievemens[i];
				// Skips ids that got no cell.
				if (!a) continue;

				var t = _AchievementIDs[i];
				var achievement = App.social.social.GetAchivement(t);

				if (achievement != null)
				{
					a.UpdateAchievement(t, achievement.achieved, (float)achievement.percentCompleted);
				}
			}
		}

		protected override void OnOpenWindow()
		{
			base.OnOpenWindow();

			// Cells are created once and then only updated.
			if (!m_initialized)
				Init();
			else
				UpdateAchievements();
		}
	}
}
