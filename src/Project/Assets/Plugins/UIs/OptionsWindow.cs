/*
 * Drives the options window: its Controls, Graphics, Audio, Game and Language tabs edit App
 * settings, GameInput and Sound directly through listeners. Init must run once before the window
 * is used. It builds the key-binding slots and the dropdown lists, copies the current settings
 * into the widgets, and only then attaches the write-back listeners. ManualUpdate, which the
 * owning window calls, cycles tabs from the tab-left and tab-right input and scrolls the controls
 * list. It also counts down a pending resolution change and reverts it unless the confirmation
 * window accepts it first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

using pellavel;
using pellavel.unity;
using pellavel.math;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace rpg.ui
{
	public class OptionsWindow : Window
	{
		#region Fields

		[Header("Tabs")]
		[SerializeField] private Toggle _ToggleControls;
		[SerializeField] private Toggle _ToggleGraphics;
		[SerializeField] private Toggle _ToggleAudio;
		[SerializeField] private Toggle _ToggleGame;
		[SerializeField] private Toggle _ToggleLanguage;

		[Header("Controls")]
		[SerializeField] private GameObject _ControlsObject;
		[SerializeField] private GameObject _ControlsObjectConsole;
		[SerializeField] private RectTransform _ControlsParent;
		[SerializeField] private ControlType[] _Controls;
		[SerializeField] private Slider _ControllerDeadZone;
		[SerializeField] private AudioSource _ButtonSound;
		[SerializeField] private RectTransform _BlockPanel;
		[SerializeField] private Button _SetDefaultControls;
		[SerializeField] private ScrollRect _ControlsScrollRect;

		[SerializeField] private Transform _GamepadMap1Point;
		[SerializeField] private Transform _GamepadMap1PointSwitch;
		[SerializeField] private Transform _GamepadMap2PointSwitch;
		[SerializeField] private Transform _GamepadMap3PointSwitch;

		[Header("Graphics")]
		[SerializeField] private Toggle _Bloom;
		[SerializeField] private Toggle _ColorGrading;
		[SerializeField] private Toggle _Fullscreen;
		[SerializeField] private ListControl _Antialiasing;
		[SerializeField] private Toggle _VSync;
		[SerializeField] private ListControl _Resolution;
		[SerializeField] private GameObject _FullscreenObject;
		[SerializeField] private GameObject _VSyncObject;
		[SerializeField] private GameObject _ResolutionObject;
		[SerializeField] private GameObject _ApplyGraphicsChangesObject;
		[SerializeField] private YesNoWindow _ConfirmGraphicsChangesWindow;

		[Header("Sound")]
		[SerializeField] private Slider _SoundVolume;
		[SerializeField] private Slider _MusicVolume;

		[Header("Game")]
		[SerializeField] private GameObject _GamePanelObject;
		[SerializeField] private InputField _PlayerName;
		[SerializeField] private GameObject _PlayerNameObject;
		[SerializeField] private Toggle _AutoAttack;
		[SerializeField] private Toggle _CoopIndicator;
		[SerializeField] private Toggle _FriendlyKick;
		[SerializeField] private Toggle _ShowMoveStick;
		[SerializeField] private GameObject _ShowMoveStickObject;
		[SerializeField] private Toggle _AllowCrossplay;
		[SerializeField] private GameObject _AllowCrossplayObject;
		[SerializeField] private GameObject _RestorePurchasesObject;
		[SerializeField] private Button _RestorePurchases;

		[Header("Language")]
		[SerializeField] private Language[] _Languages;
		[SerializeField] private ScrollRect _LanguagesScrollRect;

		private AutoScroll m_controlsAutoScroll;
		private Transform m_listenObjParent;
		/// <summary>
		/// Tabs that tab-left and tab-right cycle through, in this order. The Language tab is left
		/// out when Init runs in game mode.
		/// </summary>
		private Toggle[] m_toggles;
		/// <summary>
		/// These two are set together by UI_ApplyGraphicsChanges and cleared together on accept,
		/// reject or timeout. A non-null timer means a resolution change is still waiting for
		/// confirmation.
		/// </summary>
		private WaitTimer m_revertGraphicsTimer;
		private Action m_revertGraphicsAction;
		/// <summary>
		/// Base text of the confirmation window, captured once so the countdown suffix is rebuilt
		/// from it each frame instead of piling up.
		/// </summary>
		private string m_initialConfirmGraphicsChangesWindowText;

		#endregion

		#region Methods

		/// <summary>
		/// gameMode true (as PauseWindow passes) removes the Language tab from cycling and disables
		/// it. _Controls must hold at least one entry, because the first slot is selected and the
		/// last slot is wired to the dead-zone slider.
		/// </summary>
		public void Init(bool gameMode)
		{
			var toggles = new List<Toggle>(new Toggle[] { _ToggleControls, _ToggleGraphics, _ToggleAudio, _ToggleGame, _ToggleLanguage });

			m_controlSlots.Capacity = _Controls.Length;

			// Control
			_ToggleControls.gameObject.SetActive(!App.isTouchMode || GameInput.isGamepadPresent); // hide Controls tab if touch mode

			_ControlsObject.SetActive(true);
			_ControlsObjectConsole.SetActive(false);

			// Game
            NavigationBuilder.FixNavigationOnDelete(_AllowCrossplay);
			_AllowCrossplayObject.SetActive(false);
			// Restore Purchases stays only on iOS. Crossplay is hidden on every platform.
			if (!Platform.ios)
			{
                NavigationBuilder.FixNavigationOnDelete(_RestorePurchases);
                _RestorePurchasesObject.SetActive(false);
			}

			// lamguage
			if (gameMode)
			{
				toggles.Remove(_ToggleLanguage);
			}
			m_toggles = toggles.ToArray();

			// controls
			_ToggleControls.onValueChanged.AddListener((isOn) =>
			{
				if (isOn)
				{
					// Selecting the first slot and refreshing all slots shows current bindings
					// each time the tab opens.
					UI.Select(m_controlSlots[0].selectable);

					UpdateControlSlots();
				}
			});

			// graphics
			_ToggleGraphics.onValueChanged.AddListener((isOn) =>
			{
				if (isOn)
				{
					UI.Select(_Bloom);
				}
			});

			// sound
			_ToggleAudio.onValueChanged.AddListener((isOn) =>
			{
				if (isOn)
				{
					UI.Select(_MusicVolume);
				}
			});

			// game
			_ToggleGame.onValueChanged.AddListener((isOn) =>
			{
				if (isOn)
				{
					UI.Select(_AutoAttack);
				}
			});

			// lamguage
			if (!gameMode)
			{
				_ToggleLanguage.onValueChanged.AddListener((isOn) =>
				{
					if (isOn)
					{
						UI.Select(_Languages[0]._Toggle);
					}
				});
			}
			else
			{
				_ToggleLanguage.interactable = false;
			}

			// The name is stored both in local settings and on the server.
			_PlayerName.onEndEdit.AddListener((playerName) =>
			{
				App.settings.SetPlayerName(playerName);
				App.server.SetPlayerName(playerName);
			});

			var prevControl = (ControlSlot)null;
			foreach (var controlType in _Controls)
			{
				var controlSlot = ObjectCreator.CreateControlSlot();
				controlSlot.Init(controlType);
				// While a slot listens for a new binding, the block panel is shown and the
				// listening object is moved onto it, keeping its world position. When listening
				// ends, it goes back to its saved parent and every slot is refreshed, since a
				// rebind can affect other slots. The saved parent is a single field, so only one
				// slot can listen at a time.
				controlSlot.onListening = (listening, listObj) =>
				{
					_BlockPanel.gameObject.SetActive(listening);
					if (listening)
					{
						m_listenObjParent = listObj.parent;
						listObj.SetParent(_BlockPanel, true);
					}
					else
					{
						listObj.SetParent(m_listenObjParent, true);
						UpdateControlSlots();
					}
				};
				controlSlot.playButtonSound = () =>
				{
					_ButtonSound.Play();
				};

				// Chains gamepad navigation: each slot's three controls point up to the previous
				// slot's and down to the next one's.
				if (prevControl != null)
				{
					controlSlot.SetUpNeighbours(
						prevControl.control1,
						prevControl.control2,
						prevControl.control3);

					prevControl.SetDownNeighbours(
						controlSlot.control1,
						controlSlot.control2,
						controlSlot.control3);
				}

				controlSlot.transform.SetParent(_ControlsParent, false);

				m_controlSlots.Add(controlSlot);

				prevControl = controlSlot;
			}

			// The last slot leads down to the dead-zone slider from every column, and the slider
			// leads back to the slot's first control.
			prevControl.SetDownNeighbours(_ControllerDeadZone, _ControllerDeadZone, _ControllerDeadZone);

			NavigationBuilder.SetUp(_ControllerDeadZone, prevControl.control1);

			// graphics
			_ControlsScrollRect.verticalNormalizedPosition = 1;

			_ApplyGraphicsChangesObject.SetActive(false);

			// antialiasing
			var antialiasingModes = new List<string>();
			// One entry per mode from 0 up to the platform maximum inclusive, named by the
			// lower-cased enum name as localization key. List index therefore equals the enum
			// value, which the selection handler casts straight back.
			for (var i = 0; i <= (int)App.settings.graphics.maxPlatformSupportedAntialiazing; ++i)
			{
				antialiasingModes.Add(Localization.GetUIText(((App.AntiAlliazingMode)i).ToString().ToLower()));
			}
			_Antialiasing.SetValues(antialiasingModes.ToArray());

			// resolutions
			if (App.settings.graphics.resolutionChangesSupported)
			{
				var strResolutions = new List<string>(App.settings.graphics.availableResolutions.Length);
				// Entries follow availableResolutions order, so a selected index is the same index
				// App.SetResolution takes. For example, 1920 by 1080 shows as "1920x1080".
				foreach (var res in App.settings.graphics.availableResolutions)
				{
					var strRes = res.width.ToString() + "x" + res.height;
					strResolutions.Add(strRes);
				}

				_Resolution.SetValues(strResolutions.ToArray());

				m_initialConfirmGraphicsChangesWindowText = _ConfirmGraphicsChangesWindow.text;
			}
			else
			{
				_Resolution.gameObject.SetActive(false);
			}

			m_controlsAutoScroll = new AutoScroll();
			m_controlsAutoScroll.Init(_ControlsScrollRect, 0.2f, 0.8f, true);

			// settings
			UpdateControls();
			UpdateGraphics();
			UpdateSounds();
			UpdateGame();
			UpdateLanguages();

			// graphics
			_Bloom.onValueChanged.AddListener((isOn) =>
			{
				App.settings.graphics.bloom = isOn;
			});
			_ColorGrading.onValueChanged.AddListener((isOn) =>
			{
				App.settings.graphics.colorGrading = isOn;
			});

			// Fullscreen, antialiasing and vsync apply at once. Bloom and colour grading only
			// change the stored settings.
			_Fullscreen.onValueChanged.AddListener((isOn) =>
			{
				App.settings.graphics.fullscreen = isOn;
				App.ApplyGraphicsSettings();
			});
			_Antialiasing.onSelectedIndexChanged = (index) =>
			{
				App.settings.graphics.antiAliasingMode = (App.AntiAlliazingMode)index;
				App.ApplyGraphicsSettings();
			};
			_VSync.onValueChanged.AddListener((isOn) =>
			{
				App.settings.graphics.vsynk = isOn;
				App.ApplyGraphicsSettings();
			});
			// Picking a resolution applies nothing. It only shows the Apply button when the choice
			// differs from the current resolution.
			_Resolution.onSelectedIndexChanged = (index) =>
			{
				_ApplyGraphicsChangesObject.SetActive(index != App.settings.graphics.resolutionIndex);
			};

			// game
			_AutoAttack.onValueChanged.AddListener((isOn) =>
			{
				App.settings.game.autoAttack = isOn;
			});
			_CoopIndicator.onValueChanged.AddListener((isOn) =>
			{
				App.settings.game.showCoopIndicator = isOn;
			});
			_FriendlyKick.onValueChanged.AddListener((isOn) =>
			{
				// Friendly kick is also sent to the server. OnOpenWindow limits it to the master.
				App.settings.game.friendlyKick = isOn;
				App.server.SetFriendlyKick(isOn);
			});
			_ShowMoveStick.onValueChanged.AddListener((isOn) =>
			{
				App.settings.game.showMoveStick = isOn;
			});
			_AllowCrossplay.onValueChanged.AddListener((isOn) =>
			{
				App.settings.game.allowCrossplay = isOn;
			});

			_SoundVolume.onValueChanged.AddListener((volume) =>
			{
				Sound.soundVolume = volume;
			});

			_MusicVolume.onValueChanged.AddListener((volume) =>
			{
				Sound.musicVolume = volume;
			});

			_ControllerDeadZone.onValueChanged.AddListener((deadZone) =>
			{
				GameInput.SetLowerDeadZone(deadZone);
			});

			ObjectHelper.SetActiveWithChildren(_ShowMoveStickObject, App.isTouchMode);
		}

		/// <summary>
		/// The Game tab is refilled on selection because the player name is read from the server.
		/// </summary>
		public void UI_SelectTab(string tabName)
		{
			if (tabName == "game")
			{
				UpdateGame();
			}
		}

		/// <summary>
		/// Applies the chosen resolution and arms a revert back to the index captured first.
		/// Answering No, or reaching the ManualUpdate timeout, runs the revert. Yes keeps the
		/// change and clears both fields so nothing reverts later.
		/// </summary>
		public void UI_ApplyGraphicsChanges()
		{
			var currentIndex = App.settings.graphics.resolutionIndex;

			if (App.settings.graphics.resolutionChangesSupported) App.SetResolution(_Resolution.selectedIndex);
			App.ApplyGraphicsSettings();

			m_revertGraphicsAction = () =>
			{
				App.SetResolution(currentIndex);
				App.ApplyGraphicsSettings();
				_Resolution.selectedIndex = App.settings.graphics.resolutionIndex;

				_ApplyGraphicsChangesObject.SetActive(false);

				m_revertGraphicsAction = null;
				m_revertGraphicsTimer = null;

				if (_ConfirmGraphicsChangesWindow.open) _ConfirmGraphicsChangesWindow.CloseWindow();
			};

			// ManualUpdate shows timeLeft from this timer in the confirmation text and reverts
			// once the timer tests true.
			m_revertGraphicsTimer = new WaitTimer(10);

			_ConfirmGraphicsChangesWindow.onNo = () =>
			{
				m_revertGraphicsAction();
			};
			_ConfirmGraphicsChangesWindow.onYes = () =>
			{
				_ApplyGraphicsChangesObject.SetActive(false);

				m_revertGraphicsAction = null;
				m_revertGraphicsTimer = null;
			};
			_ConfirmGraphicsChangesWindow.onClose = (w) =>
			{
				UI.Select(_Resolution.selectable);
			};
			_ConfirmGraphicsChangesWindow.OpenWindow();
		}

		public void UI_RestorePurchases()
		{
		}

		public void UI_SetControlsToDefault()
		{
			GameInput.ResetToDefaults();

			_ControllerDeadZone.value = GameInput.GetLowerDeadZone();

			UpdateControlSlots();
		}

		/// <summary>
		/// Choosing the current language does nothing. Any other choice reloads the main menu after
		/// switching.
		/// </summary>
		public void UI_SetLanguage(string languageCode)
		{
			if (Localization.currentLanguage == languageCode)
			{
				return;
			}

			App.SetLanguage(languageCode);
			App.LoadMainMenu();
		}

		private IEnumerator OpenInFileBrowser(string filePath)
		{
			yield return new WaitForSecondsRealtime(5);

			NativeFileBrowser.Open(filePath);
		}

		protected override void OnOpenWindow()
		{
			// Switching off then on gives onValueChanged a change to report, so the Controls
			// listener selects the first slot and refreshes bindings even if that tab was already
			// on.
			_ToggleControls.isOn = false;
			_ToggleControls.isOn = true;

			_FriendlyKick.interactable = App.isMaster;

			NavigationBuilder.BuildNavigation(_GamePanelObject, NavigationBuilder.NavigationMode.Vertical, false);
		}

		public override void ManualUpdate(float dt)
		{
			base.ManualUpdate(dt);

			if (UI.input != null)
			{
				if (UI.input.tabLeft.down)
				{
					// First throws if no tab toggle is on, so one tab must always be on.
					// OnOpenWindow ensures this for Controls. The index is then stepped by one and
					// passed through Repeat with the tab count.
					var index = Array.IndexOf(m_toggles, m_toggles.First(t => t.isOn));
					index = pellavel.math.Math.Repeat(index - 1, m_toggles.Length);
					m_toggles[index].isOn = true;
				}

				if (UI.input.tabRight.down)
				{
					var index = Array.IndexOf(m_toggles, m_toggles.First(t => t.isOn));
					index = pellavel.math.Math.Repeat(index + 1, m_toggles.Length);
					m_toggles[index].isOn = true;
				}
			}

			if (_ToggleControls.isOn)
			{
				m_controlsAutoScroll.Update(dt);
			}

			// The timer's own boolean test triggers the revert. Both fields are then cleared so it
			// runs once.
			if (m_revertGraphicsTimer)
			{
				m_revertGraphicsAction?.Invoke();

				m_revertGraphicsAction = null;
				m_revertGraphicsTimer = null;
			}

			if (_ConfirmGraphicsChangesWindow.open && m_revertGraphicsTimer != null)
			{
				// Appends the remaining time rounded to a whole number, e.g. timeLeft 6.6 gives
				// the base text followed by "(7)".
				_ConfirmGraphicsChangesWindow.text = m_initialConfirmGraphicsChangesWindowText + "(" + m_revertGraphicsTimer.timeLeft.ToString("F0") + ")";
			}
		}

		private void AutoOnToggle(Toggle selected, Toggle toggle)
		{
			if ((selected == toggle) && !toggle.isOn)
			{
				toggle.isOn = true;
			}
		}

		private void UpdateControls()
		{
			_ControllerDeadZone.value = GameInput.GetLowerDeadZone();
		}

		private void UpdateGraphics()
		{
			var gfx = App.settings.graphics;

			_Bloom.isOn = gfx.bloom;
			_ColorGrading.isOn = gfx.colorGrading;

			_Fullscreen.isOn = gfx.fullscreen;
			_VSync.isOn = gfx.vsynk;

			// The stored mode is clamped to the platform maximum so the index stays inside the
			// list built in Init.
			_Antialiasing.selectedIndex = (int)gfx.ClampMaxAntialiazing(gfx.antiAliasingMode);

			if (App.settings.graphics.resolutionChangesSupported)
			{
				_Resolution.selectedIndex = App.settings.graphics.resolutionIndex;
			}
		}

		private void UpdateGame()
		{
			_PlayerName.text = App.server.playerName;
			_AutoAttack.isOn = App.settings.game.autoAttack;
			_CoopIndicator.isOn = App.settings.game.showCoopIndicator;
			_FriendlyKick.isOn = App.settings.game.friendlyKick;
			_ShowMoveStick.isOn = App.settings.game.showMoveStick;
			_AllowCrossplay.isOn = App.settings.game.allowCrossplay;
		}

		private void UpdateLanguages()
		{
			foreach (var language in _Languages)
			{
				// Only the first toggle whose code matches the current language is switched on.
				// With no match, no toggle changes.
				if (language._LanguageCode == Localization.currentLanguage)
				{
					language._Toggle.isOn = true;
					break;
				}
			}

			// A normalized position of 1 scrolls the list to its top.
			_LanguagesScrollRect.verticalNormalizedPosition = 1;
		}

		private void UpdateSounds()
		{
			_SoundVolume.value = Sound.soundVolume;
			_MusicVolume.value = Sound.musicVolume;
		}

		private void UpdateControlSlots()
		{
			m_controlSlots.ForEach(s => s.UpdateSlot());
		}

		private void CreateGamepadMap(string gamepadMapName, Transform point)
		{
			var gamepadMap = ObjectCreator.CreateGamepadMap(gamepadMapName);
			if (!gamepadMap)
			{
				return;
			}

			Localization.LocalizeUI(gamepadMap.gameObject);

			gamepadMap.transform.SetParent(point, false);
		}

		#endregion

		#region Nested Classes/Structs

		[Serializable]
		private class Language
		{
			/// <summary>
			/// Language code compared with Localization.currentLanguage; UI_SetLanguage receives
			/// these codes.
			/// </summary>
			public string _LanguageCode;
			public Toggle _Toggle;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Filled by Init in _Controls order. Index 0 is the slot the Controls tab selects.
		/// </summary>
		private List<ControlSlot> m_controlSlots = new List<ControlSlot>();

		#endregion
	}
}
