/*
 * Shows the final survival score and opens the survival leaderboard for the current location.
 */
using UnityEngine;
using UnityEngine.UI;
using rpg.game;

namespace rpg.ui {
	public class SurvivalDeathWindow : Window {
		[SerializeField] Text							_ScoreText				= null;
		[SerializeField] Button							_ButtonRatings			= null;

		protected override void Awake () {
			base.Awake();
		}

		public void SetScore(int score) {
			_ScoreText.text = score.ToString();
		}

		public void UI_OpenScores() {
			GameHelpers.OpenSurvivalLeaderboard(App.game.currentLocationID);
		}
	}
}
