/*
 * Shows the current survival wave number. Without an assigned label nothing is shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
	public class SurvivalWaveWindow : Window {
		[SerializeField] Text								_TextWaveNumber;

		public void SetWaveNumber(int number) {
			if(_TextWaveNumber) {
				_TextWaveNumber.text							= number.ToString();
			}
		}
	}
}
