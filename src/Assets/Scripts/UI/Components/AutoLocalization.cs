/*
 * Localizes this object's UI when it awakes.
 */
using UnityEngine;

namespace rpg.ui
{
	public class AutoLocalization : MonoBehaviour
	{
		private void Awake()
		{
			Localization.LocalizeUI(this.gameObject);
		}
	}
}
