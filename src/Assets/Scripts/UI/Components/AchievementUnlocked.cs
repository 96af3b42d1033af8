/*
 * Shows the unlocked icon of an achievement, loaded from "Icons/Achievements/<id>_on"; an empty id
 * leaves the icon unchanged.
 */
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
	public class AchievementUnlocked : MonoBehaviour
	{
		[SerializeField]
		private Image _Icon;

		public void Init(string id)
		{
			if (string.IsNullOrEmpty(id)) return;

			_Icon.sprite = ResourceHelper.Load<Sprite>("Icons/Achievements/" + id + "_on");
        }
    }
}
