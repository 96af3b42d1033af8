/*
 * Drives the in-game pause menu: it sets up the difficulty list and social buttons on Awake and
 * refreshes travel buttons each time it opens. It creates the options and achievements windows on
 * first use as its own children, with options started in game mode. Cancel, close and the
 * per-frame update go to whichever child is open before the pause window handles them itself.
 * Closing the options window applies and saves settings.
 */
using pellavel;
using pellavel.unity;

using UnityEngine;
using UnityEngine.UI;

using rpg.game;

namespace rpg.ui
{
	public class PauseWindow : Window
	{
		#region Fields

		[SerializeField] private Button _GoCamp;
		[SerializeField] private Button _GoTavern;
		[SerializeField] private Button _GoSwamp;
		[SerializeField] private Button _Achievements;
		[SerializeField] private Button _InviteToGame;
		[SerializeField] private ListControl _Difficulty;
		[SerializeField] private GameObject _SocialPanel;
		[SerializeField] private Button _ButtonReview;
		[SerializeField] private Button _ButtonReviewiOS;
		[SerializeField] private Button _ButtonReport;
		[SerializeField] private Button _ButtonNews;
		[SerializeField] private Transform _GamepadMapParent;

		[SerializeField] private GameObject _BlockPanel;

		private OptionsWindow m_optionsWindow;
		private AchievementsWindow m_achievementsWindow;

		#endregion

		#region Methods

		protected override void Awake()
		{
			if (_Difficulty)
			{
				// List index 0 maps to GameDifficulty.Normal and each further index to the next
				// enum value, e.g. index 2 gives Normal + 2.
				ListControl.InitAsDifficulty(_Difficulty, App.game.difficulty);
				_Difficulty.onSelectedIndexChanged = (index) =>
				{
					App.game.SetDifficulty(GameDifficulty.Normal + index);
				};
			}

			var showSocialPanel = true;
			var allowReview = true;
			var allowNews = true;
			var allowReport = true;

			if (_SocialPanel)
			{
				_SocialPanel.SetActive(showSocialPanel);
			}

			if (_ButtonNews)
			{
				_ButtonNews.gameObject.SetActive(allowNews);
			}
				
			if (_ButtonReport)
			{
				_ButtonReport.gameObject.SetActive(allowReport);
			}

			// The iOS review button and the regular one are mutually exclusive, chosen by
			// App.giveUs5Stars.
			if (_ButtonReviewiOS)
			{
				_ButtonReviewiOS.gameObject.SetActive(allowReview && App.giveUs5Stars);
			}

			if (_ButtonReview)
			{
				_ButtonReview.gameObject.SetActive(allowReview && !App.giveUs5Stars);
			}

			if (_InviteToGame)
			{
                _InviteToGame.gameObject.SetActive(false);
			}

			// The gamepad map is added only on consoles with a gamepad present.
			if (_GamepadMapParent && GameInput.isGamepadPresent && Platform.console)
			{
				var gamepadMap = ObjectCreator.CreateGamepadMap();
				if (gamepadMap)
				{
					gamepadMap.transform.SetParent(_GamepadMapParent, false);
				}
			}

			base.Awake();
		}

		public void UI_RateUs()
		{
			// The rate-us source tag tells the world map apart from a level.
			GameHelpers.OpenRateUs(App.game.currentLocationID == "level_map" ? "map_pause" : "game_pause");
		}

		public void UI_RebuildNavigation()
		{
			RebuildNavigation(false);
		}

		public void UI_OpenOptions()
		{
			if (!m_optionsWindow)
			{
				m_optionsWindow = ObjectCreator.CreateOptions();
				Localization.LocalizeUI(m_optionsWindow.gameObject);
				m_optionsWindow.transform.SetParent(transform, false);
				// Settings edited in the options window are applied and saved when it closes.
				m_optionsWindow.onClose += (w) =>
				{
					App.UpdateSettings();
					App.SaveSettings();
				};
				m_optionsWindow.SetControlInfoPanel(controlInfoPanel);
				// Game mode hides the Language tab from the pause menu.
				m_optionsWindow.Init(true);
			}
			m_optionsWindow.OpenWindow();
		}

		public void UI_OpenAchievements()
		{
			if (!m_achievementsWindow)
			{
				m_achievementsWindow = ObjectCreator.CreateAchievements();
				Localization.LocalizeUI(m_achievementsWindow.gameObject);
				m_achievementsWindow.transform.SetParent(transform, false);
				m_achievementsWindow.SetControlInfoPanel(controlInfoPanel);
			}
			m_achievementsWindow.OpenWindow();
		}

		public void UI_InviteToGame()
		{
		}

		public void UI_Report()
		{
			UserReportWindow.ShowReportWindow(UI.input,
				() => OnScreenshot(true),
				() => OnScreenshot(false),
				null);
		}

		protected override void OnOpenWindow()
		{
			UpdateWindow();
		}

		/// <summary>
		/// An open options window gets the cancel first. If it does not consume it, the window is
		/// closed. Either way the cancel counts as handled here.
		/// </summary>
		public override bool OnCancel()
		{
			if (m_optionsWindow && m_optionsWindow.open)
			{
				if (m_optionsWindow.OnCancel())
				{
					return true;
				}

				m_optionsWindow.CloseWindow();
				UpdateControlInfoPanel();

				return true;
			}

			if (m_achievementsWindow && m_achievementsWindow.open)
			{
				m_achievementsWindow.CloseWindow();
				UpdateControlInfoPanel();

				return true;
			}

			return base.OnCancel();
		}

		protected override void OnCloseWindow()
		{
			// At most one child is closed, options taking precedence.
			if (m_optionsWindow && m_optionsWindow.open)
			{
				m_optionsWindow.CloseWindow();
			}
			else if (m_achievementsWindow && m_achievementsWindow.open)
			{
				m_achievementsWindow.CloseWindow();
			}

			base.OnCloseWindow();
		}

		public override void ManualUpdate(float dt)
		{
			// Children are updated only while open, before the pause window itself.
			if (m_optionsWindow && m_optionsWindow.open)
			{
				m_optionsWindow.ManualUpdate(dt);
			}

			if (m_achievementsWindow && m_achievementsWindow.open)
			{
				m_achievementsWindow.ManualUpdate(dt);
			}

			base.ManualUpdate(dt);
		}

		private void UpdateWindow()
		{
			if (_Difficulty)
			{
				// Difficulty is editable only by the master, when the difficulty allows changes
				// and the location is neither survival nor citadel.
				_Difficulty.interactable = App.game.difficultyParams.canBeChanged && App.isMaster && !App.game.currentLocationSurvival && !App.game.currentLocationCitadel;
				_Difficulty.selectedIndex = _Difficulty.selectedIndex;
			}

			// Non-masters, and everyone at that one encounter location, cannot travel; buttons
			// stay visible but not interactable.
			var coopLimitationEvent = !App.isMaster || App.game.currentLocationID == "level_c2_road_encounter_first_warrior";

			UpdateButtonState(true, !coopLimitationEvent && App.game.gameVariables.IsLevelOpen("level_camp"), _GoCamp);
			UpdateButtonState(App.game.gameVariables.IsLevelOpen("level_c2_tavern_out"), !coopLimitationEvent && App.game.CanGoTavern(), _GoTavern);
			UpdateButtonState(App.game.gameVariables.IsLevelOpen("level_c3_bandits_camp"), !coopLimitationEvent && App.game.CanGoSwamp(), _GoSwamp);

			RebuildNavigation(true);
		}

		private void RebuildNavigation(bool selectFirst)
		{
			NavigationBuilder.BuildNavigation(gameObject, NavigationBuilder.NavigationMode.Vertical, selectFirst);
		}

		/// <summary>
		/// enabled controls visibility and interactable controls input. The animator trigger is set
		/// to match so the button looks enabled or disabled.
		/// </summary>
		private void UpdateButtonState(bool enabled, bool interactable, Button button)
		{
			if (!button)
			{
				return;
			}

			button.gameObject.SetActive(enabled);
			button.interactable = interactable;
			button.animator.SetTrigger(interactable ? "Normal" : "Disabled");
		}

		/// <summary>
		/// The report window calls this with true to hide the pause menu and its block panel during
		/// the screenshot, and with false to show them again.
		/// </summary>
		private void OnScreenshot(bool on)
		{
			gameObject.SetActive(!on);
			if (_BlockPanel)
			{
				_BlockPanel.SetActive(!on);
			}
		}

		#endregion
	}
}
