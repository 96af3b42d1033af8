/*
 * Runs the map-screen HUD. Each frame it first handles a dropped controller or a lost server game,
 * and either one stops the rest of the frame. Otherwise it passes the frame and cancel/pause input
 * to whichever of its windows is open, or checks a mouse click on the pause button when none is.
 * Window open/close events switch the canvas group's interactivity and restore the map control
 * hints. In coop, slot panels are refreshed every frame. Awake must run first, since it fetches
 * the raycaster, creates the optional windows and subscribes to their events.
 */
using System.Collections.Generic;
using System.Linq;
using pellavel;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;

namespace rpg.ui
{

// ##################################################################################################################
// #                                                                                                                #
// #     Outside of the game, On Mission with map before and after mission                                          #
// #                                                                                                                #
// ##################################################################################################################
public class HUDMap:MonoBehaviour
{
	/// <summary>
	/// Widgets for one coop slot, filled by SetupPlayer.
	/// </summary>
	[System.Serializable]
	private class Player
	{
		public GameObject		_Object;
		public Image			_Icon;
		public Image			_CoopIndicator;
		public Text				_Name;
		public Text				_Health;
		public Slider			_HealthBar;
		public Text             _HeroLevel;
	}

	[SerializeField] private Window					_DisconnectedWindow;
	[SerializeField] private Button					_ButtonPause;
	[SerializeField] private PauseWindow			_PauseWindow;
	[SerializeField] private GameObject				_CoopObject;
	/// <summary>
	/// UpdateCoop hides slots from heroCount up to index 3, so at least four entries are needed.
	/// </summary>
	[SerializeField] private Player[]				_CoopPlayers;
	/// <summary>
	/// Indexed directly by a player's coopID, so there must be an entry for every coopID in use.
	/// </summary>
	[SerializeField] private Sprite[]				_CoopIndicators;
    [SerializeField] private Canvas                 _Canvas;
    [SerializeField] private CanvasGroup            _CanvasGroup;
	[SerializeField] private Transform				_BuyFullVersionParent;

	private ControlInfoPanel						m_controlInfoPanel;
	private GraphicRaycaster						m_raycaster = null;
	/// <summary>
	/// Reused by CheckPosition and cleared before each raycast, so a click does not allocate a new
	/// list.
	/// </summary>
	private List<UnityEngine.EventSystems.RaycastResult>	m_raycastResults = new List<UnityEngine.EventSystems.RaycastResult>();

	private BuyFullVersionWindow					m_buyFullGameWindow;
	private BuyStrangeWoodWindow					m_buyStrangeWoodWindow;

	/// <summary>
	/// The two purchase windows are tested for existence before use because they may never be
	/// created.
	/// </summary>
	public  bool									paused { get { return _PauseWindow.open || _DisconnectedWindow.open || (m_buyFullGameWindow && m_buyFullGameWindow.open) || (m_buyStrangeWoodWindow && m_buyStrangeWoodWindow.open); } }

	private void Awake()
	{
		m_raycaster = _Canvas.GetComponent<GraphicRaycaster>();

		// The StrangeWood offer is only built when it is not yet bought, which is why later code
		// null-checks m_buyStrangeWoodWindow.
		if (!App.isStrangeWoodBought)
		{
			m_buyStrangeWoodWindow = ObjectCreator.CreateBuyStrangeWood();
			m_buyStrangeWoodWindow.transform.SetParent(_BuyFullVersionParent, false);
			m_buyStrangeWoodWindow.onOpen += OnOpenWindow;
			m_buyStrangeWoodWindow.onClose += OnCloseWindow;
		}

		GameInput.SetInputToFirstAssigned();
		// Control hints are shown only on consoles with a gamepad, so m_controlInfoPanel may stay
		// null.
		if (GameInput.isGamepadPresent && Platform.console)
		{
			m_controlInfoPanel = ObjectCreator.CreateControlInfoPanel();
			if (m_controlInfoPanel)
			{
				m_controlInfoPanel.transform.SetParent(_Canvas.transform, false);
				_PauseWindow.SetControlInfoPanel(m_controlInfoPanel);

				if (m_buyFullGameWindow)
				{
					m_buyFullGameWindow.SetControlInfoPanel(m_controlInfoPanel);
				}

				_DisconnectedWindow.SetControlInfoPanel(m_controlInfoPanel);
				UpdateMapControlInfoPanel();
			}
		}
		Localization.LocalizeUI(gameObject);
		_PauseWindow.onOpen += OnOpenWindow;
		_PauseWindow.onClose += OnCloseWindow;
		_DisconnectedWindow.onOpen += OnOpenWindow;
		// Stays non-interactive until a window opens; OnOpenWindow and OnCloseWindow switch it.
		_CanvasGroup.interactable = false;
		_CoopObject.SetActive(App.isCoop);
	}

	public void UI_RateUs() { GameHelpers.OpenRateUs("map_in_development"); }
	public void UI_Exit() { App.LoadMainMenu(); }

	public void ShowBuyFullVersionWindow()
	{
		if (m_buyFullGameWindow)
		{
			m_buyFullGameWindow.OpenWindow();
		}
	}

	public void ShowBuyStrangeWoodWindow()
	{
		if (m_buyStrangeWoodWindow)
		{
			m_buyStrangeWoodWindow.OpenWindow();
		}
	}

	public void Update()
	{
		UI.Update();

		// Time is frozen when a controller drops, and the callback given to the window sets
		// timeScale back to 1.
		if (!ControllerDisconnectedWindow.isActive)
		{
			if (ControllerDisconnectedWindow.IsAnyControllerDisconnected())
			{
				Time.timeScale = 0f;
				ControllerDisconnectedWindow.CreateWindow(_Canvas.transform, () => { Time.timeScale = 1f; });
			}
		}

		// While either disconnect window shows, nothing below runs, including the coop panel
		// refresh.
		if (ControllerDisconnectedWindow.isActive || _DisconnectedWindow.open)
		{
			return;
		}

		// Opening the window here makes the check above return on the following frames.
		if (!App.server.inGame && !_DisconnectedWindow.open)
		{
			_DisconnectedWindow.OpenWindow();
			return;
		}

		bool					pauseOpened = false;
		float					dt = GameTime.gameDeltaTime;
		Window					openWindow = null;

		// Only one window gets ManualUpdate, with pause taking priority over the buy windows.
		if (_PauseWindow.open)
		{
			openWindow = _PauseWindow;
		}
		else
		if (m_buyFullGameWindow && m_buyFullGameWindow.open)
		{
			openWindow = m_buyFullGameWindow;
		}
		else
		if (m_buyStrangeWoodWindow && m_buyStrangeWoodWindow.open)
		{
			openWindow = m_buyStrangeWoodWindow;
		}

		if (openWindow)
		{
			openWindow.ManualUpdate(dt);
		}
		else
		{
			// A click is only hit-tested when no window is open; a hit on the pause button opens
			// the pause window inside CheckPosition.
			if (Input.GetKeyDown(KeyCode.Mouse0))
			{
				if (CheckPosition(Input.mousePosition))
				{
					pauseOpened = true;
				}
			}
		}

		// Skipped on the frame the pause button was clicked, so the same frame's cancel or pause
		// input cannot act on the window that just opened.
		if (!pauseOpened && UI.input != null)
		{
			if (UI.input.cancel.down)
			{
				if (openWindow)
				{
					// OnCancel returning false means the window did not consume cancel, so it is
					// closed.
					if (!openWindow.OnCancel())
					{
						openWindow.CloseWindow();
					}
				}
				else _PauseWindow.OpenWindow();
			}
			else if (UI.input.pause.down)
			{
				if (!_PauseWindow.open)
				{
					_PauseWindow.OpenWindow();
				}
				else if (!_PauseWindow.OnCancel())
				{
					_PauseWindow.CloseWindow();
				}
			}
		}

		if (App.isCoop)
		{
			UpdateCoop();
		}
	}

	private void OnOpenWindow(Window w)
	{
		_CanvasGroup.interactable = true;
	}

	private void OnCloseWindow(Window w)
	{
		_CanvasGroup.interactable = false;

		// Puts back the map hints the closed window may have replaced.
		UpdateMapControlInfoPanel();
	}

	private void UpdateMapControlInfoPanel()
	{
		if (m_controlInfoPanel)
		{
			m_controlInfoPanel.UpdateInfos(new [] {
				ControlInfo.ControlType.SelectLocation,
				ControlInfo.ControlType.ScrollMap,
				ControlInfo.ControlType.Apply,
				ControlInfo.ControlType.Pause
			});
		}
	}

	private void UpdateCoop()
	{
		// Remote players exclude local heroes and are ordered by ascending coopID. For example,
		// with 3 heroes and 1 local hero, slot 0 is the local hero, slots 1 and 2 are
		// remotePlayers[0] and [1], and slot 3 is hidden.
		List<Coop.IPlayer>			remotePlayers = App.coop.players.ToList();
		remotePlayers.RemoveAll(p => App.game.IsLocalHero(p.hero.instanceID));
		remotePlayers.Sort((p1, p2) => p1.coopID.CompareTo(p2.coopID));

		int							count = App.game.heroCount;
		int							localHeroCount = App.game.localHeroCount;
		for (int i = 0; i < localHeroCount; ++i)
		{
			Hero					hero = App.game.localHeroes[i];
			SetupPlayer(i, hero, App.coop.GetPlayer(hero.instanceID));
		}
		for (int i = localHeroCount; i < count; ++i)
		{
			Coop.IPlayer			remotePlayer = remotePlayers[i - localHeroCount];
			SetupPlayer(i, remotePlayer.hero, remotePlayer);
		}
		for (int i = count; i < 4; ++i)
		{
			_CoopPlayers[i]._Object.SetActive(false);
		}
	}

	private void SetupPlayer(int playerIndex, Hero hero, Coop.IPlayer player)
	{
		if (!hero)
		{
			return;
		}
		Player					playerObject = _CoopPlayers[playerIndex];
		playerObject._Icon.sprite = HeroCustomisationTextures.GetFullSprite(hero.instanceID);
		// A hero without a coop player hides its name and indicator, and its health comes from the
		// hero's own uiHealth and maxHealth.
		if (player == null)
		{
			playerObject._Name.gameObject.SetActive(false);
			playerObject._CoopIndicator.gameObject.SetActive(false);
		}
		else
		{
			playerObject._Name.text = player.name;
			playerObject._CoopIndicator.sprite = _CoopIndicators[player.coopID];
		}
		int						health = player != null ? player.health : hero.uiHealth;
		playerObject._Health.gameObject.SetActive(true);
		playerObject._Health.text = health.ToString();
		playerObject._HeroLevel.text = hero.level.ToString();
		playerObject._HealthBar.minValue = 0f;
		playerObject._HealthBar.maxValue = player != null ? player.maxHealth : hero.maxHealth;
		playerObject._HealthBar.value = health;
		if (playerObject._Object)
		{
			playerObject._Object.SetActive(true);
		}
	}

	/// <summary>
	/// Opens the pause window if any raycast hit at the position is the pause button, not only the
	/// topmost hit.
	/// </summary>
	private bool	CheckPosition(Vector2 position)
	{
		var		pointerData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
		pointerData.position = position;
		m_raycastResults.Clear();
		m_raycaster.Raycast(pointerData, m_raycastResults);
		foreach (UnityEngine.EventSystems.RaycastResult result in m_raycastResults)
		{
			if (result.gameObject == _ButtonPause.gameObject)
			{
				_PauseWindow.OpenWindow();
				return true;
			}
		}
		return false;
	}
}

} // namespace rpg.ui
