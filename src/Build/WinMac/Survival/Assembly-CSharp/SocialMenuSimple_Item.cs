/*
 * One radial menu entry, exposing its button for selection and letting the menu fire the button's
 * onClick.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
	public class SocialMenuSimple_Item : MonoBehaviour {
		[SerializeField] Button						_Button;
		public Selectable							selectable				{ get { return _Button; } }

		public void Invoke() {
			_Button.onClick.Invoke();
		}
	}
}
