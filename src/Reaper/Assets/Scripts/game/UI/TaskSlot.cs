/*
 * One task row with a text label and a progress slider, whose check image is enabled once progress
 * reaches 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
	public class TaskSlot : MonoBehaviour {
		[SerializeField] Text					_Test;
		[SerializeField] Slider					_Progress;
		[SerializeField] Image					_Check;

		public void Clear() {
			_Test.text							= "";
			_Progress.value						= 0;
		}

		public void SetText(string text) {
			// Null text is shown as empty.
			_Test.text							= string.IsNullOrEmpty(text) ? "" : text;
		}

		public void SetProgress(float progress) {
			_Progress.value						= progress;
			_Check.enabled						= progress >= 1;
		}
	}
}
