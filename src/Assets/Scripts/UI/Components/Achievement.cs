/*
 * One achievement cell that switches between locked and unlocked text sets, an icon and a 0–100
 * progress slider. It reloads the text and icon only when the id or state changes.
 */
using System;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
	/// <summary>
	/// Ячейка достижения.
	/// </summary>
	public class Achievement : MonoBehaviour
	{
		[Serializable]
		private class Setup
		{
			public Text _Name;
			public Text _Description;

			public void Set(string id)
			{
				_Name.text = Localization.GetUIText(id);
				// The description key is the id followed by "_desc".
				_Description.text = Localization.GetUIText(id + "_desc");

				_Name.gameObject.SetActive(true);
				_Description.gameObject.SetActive(true);
			}

			public void Clear()
			{
				_Name.gameObject.SetActive(false);
				_Description.gameObject.SetActive(false);

				_Name.text = null;
				_Description.text = null;
			}
		}

		[SerializeField]
		private Image _Icon;

		[SerializeField]
		private Setup _Locked;

		[SerializeField]
		private Setup _Unlocked;

		[SerializeField]
		private Slider _Progress;

		private string m_id;
		private bool m_unlocked;

		/// <summary>
		/// Обновить данные достижения.
		/// </summary>
		/// <param name="id">ID игрового достижения.</param>
		/// <param name="unlocked">Завершено ли достижение.</param>
		/// <param name="progress">Прогресс в процентах.</param>
		public void UpdateAchievement(string id, bool unlocked, float progress)
		{
			if (string.IsNullOrEmpty(id)) return;

			// Same id and state: only the slider moves, and the icon and text are kept.
			if (id == m_id && unlocked == m_unlocked)
			{
				SetProgress(progress);
				return;
			}

			m_id = id;
			m_unlocked = unlocked;

			var param = unlocked ? "on" : "off";

			// For an id "x", the unlocked icon path is "Icons/Achievements/x_on" and the locked
			// one is "Icons/Achievements/x_off".
			_Icon.sprite = ResourceHelper.Load<Sprite>("Icons/Achievements/" + id + "_" + param);
			if (unlocked)
			{
				_Unlocked.Set(id);
				_Locked.Clear();
				// Unlocked cells always show a full bar, whatever progress was passed.
				SetProgress(100);
            } else
			{
				_Locked.Set(id);
				_Unlocked.Clear();
				SetProgress(progress);
			}
			
        }

		private void SetProgress(float progress)
		{
			_Progress.minValue = 0;
			_Progress.maxValue = 100;
			_Progress.value = progress;
		}
    }
}
