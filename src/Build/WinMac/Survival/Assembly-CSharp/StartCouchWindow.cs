/*
 * Local couch lobby for up to four players. ManualUpdate moves through Init, Default,
 * SelectingHero, WaintForStart and Started. Deferred steps run from m_actions, one per
 * ManualUpdate. A controller's submit claims the lowest empty slot and opens hero selection
 * through selectHero, and the external picker reports back through onHeroSelected and
 * onHeroSelectionDone. Each joined player then toggles between Set and Ready. Once at least two
 * are Ready and none is Set, a three-second countdown runs, after which startGame receives the
 * Ready players' hero index, input actions and customisation.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using pellavel;
using rpg.game;
using rpg.gameitem;

namespace rpg.ui {
	public class StartCouchWindow : Window {
		/// <summary>
		/// Set by the owner. It receives every player's hero index, with -1 for a slot without a
		/// hero.
		/// </summary>
		public Action<int[]>																selectHero				{ private get; set; }
		public Action<Tuple<int, IInputActions, Hero.Customisation?>[]>															startGame				{ private get; set; }

		/// <summary>
		/// Replaced on every SelectHero so the picker reports into the player being edited.
		/// </summary>
		public Action<int, Hero.Customisation?>												onHeroSelected				{ get; private set; }
		public Action																		onHeroSelectionDone				{ get; private set; }

		/// <summary>
		/// Awake reads the first four entries, so at least four must be assigned.
		/// </summary>
		[SerializeField] UIPlayer[]															_Players				= null;
		[SerializeField] GameObject															_CountDownObject;

		Player[]																m_players;
		State																	m_state;
		/// <summary>
		/// ManualUpdate dequeues and runs at most one action per call, which spreads queued steps
		/// over successive updates.
		/// </summary>
		Queue<Action>															m_actions				= new Queue<Action>();

		float																	m_onStartTime;
		bool																	m_survivalMode;

		int																		m_playerCount;
		HeroCustomisationRender													m_render;

		enum PlayerState {
			Empty,
			Set,
			Ready
		}

		enum State {
			None,
			Init,
			Default,
			SelectingHero,
			WaintForStart,
			Started,
		}
		
		/// <summary>
		/// The inspector-side widgets of one slot. SetState only toggles which of them are visible,
		/// and Empty and PressToSelect show the same objects.
		/// </summary>
		[Serializable]
		class UIPlayer {
			public enum State {
				Empty,
				PressToSelect,
				Selected,
				Ready
			}

			public GameObject													_PlayerObject;
			public GameObject													_PressToSelectObject;
			public GameObject													_SelectedObject;
			public GameObject													_ReadyObject;
			public Text															_TextHero;
			public Image														_HeroImage;

			public void SetState(State state) {
				switch(state) {
				case State.Empty:
					_PressToSelectObject.SetActive(true);
					_SelectedObject.SetActive(false);
					_TextHero.gameObject.SetActive(false);
					_HeroImage.gameObject.SetActive(false);
					_ReadyObject.SetActive(false);
					break;
				case State.PressToSelect:
					_PressToSelectObject.SetActive(true);
					_SelectedObject.SetActive(false);
					_TextHero.gameObject.SetActive(false);
					_HeroImage.gameObject.SetActive(false);
					_ReadyObject.SetActive(false);
					break;
				case State.Selected:
					_PressToSelectObject.SetActive(false);
					_SelectedObject.SetActive(true);
					_TextHero.gameObject.SetActive(true);
					_HeroImage.gameObject.SetActive(true);
					_ReadyObject.SetActive(false);
					break;
				case State.Ready:
					_PressToSelectObject.SetActive(false);
					_SelectedObject.SetActive(true);
					_TextHero.gameObject.SetActive(true);
					_HeroImage.gameObject.SetActive(true);
					_ReadyObject.SetActive(true);
					break;
				}
			}
		}

		/// <summary>
		/// Lobby state for one slot, tied to its UIPlayer for the lifetime of the window.
		/// </summary>
		class Player {
			public  PlayerState												state;
			public  Hero.Customisation?										customisation;
			public  int														heroIndex;
			public  string													text;
			public  IInputActions											actions;
			public  UIPlayer												uiPlayer { get; private set; }
			
			public Player(UIPlayer p) {
				uiPlayer											= p;
				Reset();
			}

			public void Reset() {
				state												= PlayerState.Empty;
				text												= null;
				actions												= null;
				customisation										= null;
				// -1 means no saved hero is chosen. onHeroSelected treats it as a new hero at
				// level 1.
				heroIndex											= -1;
				uiPlayer.SetState									(UIPlayer.State.Empty);
			}
		}

		protected override void Awake () {
			base.Awake();
			m_players = new Player[] { 
				new Player(_Players[0]), 
				new Player(_Players[1]), 
				new Player(_Players[2]), 
				new Player(_Players[3]) 
			};
		}

		void OnDestroy() {
			pellavel.unity.ObjectHelper.Destroy(m_render);
			Clear();
		}

		public void SetSurvivalMode(bool survival) {
			m_survivalMode										= survival;
		}

		void SetPlayerCount(int playerCount) {
			// Keeps between two and the number of slots active, and hides the rest.
			m_playerCount										= Mathf.Clamp(playerCount, 2, m_players.Length);

			for(int i = 0; i < m_players.Length; ++i) {
				m_players[i].uiPlayer._PlayerObject.SetActive(i < m_playerCount);
			}
		}

		protected override void OnOpenWindow () {
			Clear();

			UI.ClearSelection();		

			SetPlayerCount(m_players.Length);

			for(int i = 0; i < m_players.Length; ++i) {
				// Only slot 0 prompts to join, except on the Switch platform where every slot
				// prompts.
				m_players[i].uiPlayer.SetState					((i == 0 || pellavel.unity.Platform.@switch) ? UIPlayer.State.PressToSelect : UIPlayer.State.Empty);
			}

			// After Clear this passes null, because no player has actions yet.
			GameInput.SetInputTo								(m_players[0].actions);
			// Survival mode omits the ChangeCharacter hint.
			SetControlInfos										(m_survivalMode ? new [] { ControlInfo.ControlType.Apply, ControlInfo.ControlType.Close } : new [] { ControlInfo.ControlType.ChangeCharacter, ControlInfo.ControlType.Apply, ControlInfo.ControlType.Close });
			UpdateControlInfoPanel(); 
		
			// Init lasts one update, whose queued action switches to Default at the start of the
			// next.
			m_state												= State.Init;
		}

		protected override void OnCloseWindow () {
			Clear();
		}

		void Clear() {
			m_players.ForEach(p => p.Reset());
			m_actions.Clear();
		}

		/// <summary>
		/// During the countdown and after the start this returns true without calling the base
		/// handler.
		/// </summary>
		public override bool OnCancel () {
			return m_state == State.WaintForStart ||
					m_state == State.Started ||
					base.OnCancel ();
		}

		public override void ManualUpdate (float dt) {
			base.ManualUpdate (dt);

			if(m_actions.Count > 0) {
				m_actions.Dequeue()();
			}

			switch(m_state) {
			case State.Init:
				m_actions.Enqueue(() => {
					m_state												= State.Default;	
				});
				break;
			case State.Default:
				// Only active slots are polled, in slot order.
				for(int i = 0; i < m_playerCount; ++i) {
					var p											= m_players[i];
					switch(p.state) {
					case PlayerState.Empty:
						// A join takes the submit from the shared single-player input and finds
						// which controllers pressed it.
						if(m_state == State.Default && GameInput.singlePlayerInput.submit.down) {
							var controllers							= GameInput.singlePlayerInput.submit.GetInputControllers();
							if(controllers == null)
								continue;
							
							foreach(var controller in controllers) {
								// Controllers already bound to any player are skipped, so one
								// controller cannot join twice.
								if(m_players.Any(pp => pp.actions != null && pp.actions.HasController(controller)))
									continue;
								
								IInputActions actions				= null;
								switch(controller.inputType) {
								case InputType.Keyboard:
									actions								= GameInput.counchPlayerKNMInput;
									break;
								case InputType.Joystick:
									// A joystick gets the first couch input set that has no
									// joystick and belongs to no player. If none is free, that
									// controller cannot join.
									actions								= GameInput.counchPlayerInputs.FirstOrDefault(a => !a.hasJoystick && !m_players.Any(pp => pp.actions == a));
									if(actions != null) {
										actions.AddJoystic(controller);
									}
									break;
								}

								if(actions != null) {
									p.actions							= actions;
									SelectHero							(p);
									// Stops the update after one join, so at most one player joins
									// per update and takes the first empty slot.
									return;
								}
							}
						}
						break;
					case PlayerState.Set:
					case PlayerState.Ready:
						if(p.actions.submit.down) {
							// Submit toggles Set and Ready, and the slot's widgets follow.
							p.state										= p.state == PlayerState.Set ? PlayerState.Ready : PlayerState.Set;
							p.uiPlayer.SetState							(p.state == PlayerState.Ready ? UIPlayer.State.Ready : UIPlayer.State.Selected);

							if(startGame != null) {
								// The countdown starts only when an owner has set startGame, at
								// least two players are Ready and nobody is still Set.
								if(m_players.Count(pp => pp.state == PlayerState.Ready) >= 2) {
									if(m_players.Count(pp => pp.state == PlayerState.Set) == 0) {
										_CountDownObject.SetActive(true);
										m_onStartTime					= 0;
										m_state							= State.WaintForStart;
										continue;
									}
								}
							}
						}
						// Only a player in Set can reopen hero selection.
						if(p.actions.uiAction1.down && p.state == PlayerState.Set) {
							SelectHero									(p);
						}
						break;
					}
				}
				break;
			case State.WaintForStart:
				m_onStartTime											+= dt;
				// Counts three seconds of dt before starting. Until then the update returns early.
				if(m_onStartTime < 3.0f)
					return;
				var heroes												= new List<Tuple<int, IInputActions, Hero.Customisation?>>();
				foreach(var p in m_players) {
					if(p.state == PlayerState.Ready) {
						// Ready players are gathered in slot order.
						heroes.Add(new Tuple<int, IInputActions, Hero.Customisation?>(p.heroIndex, p.actions, p.customisation));
					}
				}
				// Clear runs before startGame, so player state is reset when the owner gets the
				// array.
				Clear();
				m_state													= State.Started;
				startGame												(heroes.ToArray());
				break;
			case State.Started:
				break;
			}

			CheckDisconnectedJoystics();
		}

		void SelectHero(Player player) {
			// Hero selection can only begin from Default, so one player selects at a time.
			if(m_state != State.Default)
				return;

			m_state												= State.SelectingHero;

			onHeroSelectionDone									= delegate() {
				GameInput.SetInputTo							(null);
				// The empty action delays the return to Default by one more update after selection
				// ends.
				m_actions.Enqueue(() => {
				});
				m_actions.Enqueue(() => {
					m_state										= State.Default;
				});
				UpdateControlInfoPanel();
			};

			onHeroSelected										= delegate(int heroIndex, Hero.Customisation? customisation) {
				player.heroIndex								= heroIndex;
				int level										= 1;
				// For a saved hero, the level and customisation come from the save and replace the
				// passed customisation.
				if(heroIndex != -1) {
					var h										= App.LoadHeroFromSave(heroIndex);
					level										= h.level;
					customisation								= h.customisation;
				}
				player.text										= string.Format("{0}{1}", Localization.GetUIText("Lv."), level);
				player.customisation							= customisation;
				player.state									= PlayerState.Set;
				player.uiPlayer._TextHero.text					= player.text;
				player.uiPlayer.SetState						(UIPlayer.State.Selected);
				RenderHeroImage									(customisation.Value, player.uiPlayer._HeroImage);
			};

			// Input routing to this player and the picker call are deferred to the next update.
			m_actions.Enqueue(() => {
				GameInput.SetInputTo							(player.actions);
				selectHero										(m_players.Select(p => p.heroIndex).ToArray());
			});
		}

		void RenderHeroImage(Hero.Customisation c, Image image) {
			// The renderer is created once at size 1024 and reused for every slot.
			if(m_render == null) {
				m_render										= ObjectCreator.CreateHeroCustomisationRender();
				m_render.Init									(1024);
			}
			var tex												= m_render.Render(c);
			// The previous sprite's texture is destroyed before it is replaced.
			if(image.sprite) {
				Destroy(image.sprite.texture);
			}
			image.sprite										= Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
		}

		/// <summary>
		/// Leaves selection, countdown and start alone. In other states it resets any player whose
		/// ControllerOnly actions have no joystick left.
		/// </summary>
		void CheckDisconnectedJoystics() {
			switch(m_state) {
			case State.SelectingHero:
			case State.WaintForStart:
			case State.Started:
				return;
			}
			for(int i = 0; i < m_playerCount; ++i) {
				var p												= m_players[i];
				if(p.actions != null && !p.actions.hasJoystick && p.actions.mode == InputActionsMode.ControllerOnly) {
					p.Reset();
				}
			}
		}
	}
}
