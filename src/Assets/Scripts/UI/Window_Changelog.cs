/*
 * Changelog window. Awake shows one of two review buttons, picked by App.giveUs5Stars. Each time
 * the window opens, it fills the text from the server changelog or the local one and rebuilds
 * navigation.
 */
using UnityEngine;
using UnityEngine.UI;

using pellavel.unity;

namespace rpg.ui
{
	/// <summary>
	/// Окно истории обновлений.
	/// </summary>
	public class ChangelogWindow : Window
	{
		[SerializeField]
		private Text _TextChangelog;

		[SerializeField]
		private Button _ButtonReview;

		[SerializeField]
		private Button _ButtonReviewiOS;

		protected override void Awake()
		{
			// Exactly one of the two review buttons is visible, set before the base Awake runs.
			if (_ButtonReviewiOS) _ButtonReviewiOS.gameObject.SetActive(App.giveUs5Stars);
			if (_ButtonReview) _ButtonReview.gameObject.SetActive(!App.giveUs5Stars);
			base.Awake();
		}

		public void UI_RateUs()
		{
			GameHelpers.OpenRateUs("changelog");
		}

		public void UI_RebuildNavigation()
		{
			NavigationBuilder.BuildNavigation(this.gameObject, NavigationBuilder.NavigationMode.Matrix, true);
		}

		protected override void AfterOpenWindow()
		{
			// Server text is preferred, and the local changelog is used when the server one is
			// null or empty.
			_TextChangelog.text = !string.IsNullOrEmpty(App.serverChangelog) ? App.serverChangelog : App.LoadChangelog();
			// Rebuilt after the text changes, since the layout may have changed.
			UI_RebuildNavigation();
		}
	}
}
