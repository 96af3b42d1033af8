/*
 * Wraps Rewired in a static layer that builds one action set per configured Rewired player: single
 * player, four couch players and a keyboard-and-mouse couch player. It hands those sets to the UI
 * and the input module, and lets players rebind controls and tune the stick dead zone. Init must
 * run first: it creates the Rewired manager, subscribes to controller and InputMapper events, and
 * builds the action sets and the input module. Rebinding runs through ListenForBinding and the
 * mapper events, which set m_hasNewBindings. CheckedSave turns the live Rewired maps and dead zone
 * into the shared m_currentState, which GetState returns and Reinit loads back. Update must be
 * called each frame for the post-listen countdown and the cursor auto-hide.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using pellavel;
using pellavel.unity;
using UnityEngine;
using Rewired;
using AxisRange = Rewired.AxisRange;
using ControllerMapSaveData = Rewired.ControllerMapSaveData;
using ControllerMapLayoutManager = Rewired.ControllerMapLayoutManager;
using Controller = Rewired.Controller;
using ControllerType = Rewired.ControllerType;
using ControllerElementType = Rewired.ControllerElementType;
using ControllerElementIdentifier = Rewired.ControllerElementIdentifier;
using InputMapper = Rewired.InputMapper;
using InputAction = Rewired.InputAction;
using CompoundControllerElementType = Rewired.CompoundControllerElementType;
using ControllerMap = Rewired.ControllerMap;
using ControllerTemplateElementTarget = Rewired.ControllerTemplateElementTarget;
using InputActionSourceData = Rewired.InputActionSourceData;
using InputCategory = Rewired.InputCategory;
using Playerr = Rewired.Player;
using Pole = Rewired.Pole;
using rpg.game;
using rpg.ui;
using CalibrationMap = Rewired.CalibrationMap;
using Array = pellavel.utils.Array;

namespace rpg
{
	public static class GameInput
	{
		/// <summary>
		/// Copies pending changes into m_currentState and creates it when needed. Bindings are
		/// copied only while m_hasNewBindings is set. For each controller type, the player's map
		/// save data replaces the stored array; a missing controller or empty save data keeps the
		/// earlier array. Dead-zone values are copied whenever an override is active or a state
		/// already exists. So with no rebinding and no override, m_currentState stays null.
		/// </summary>
		private static void	CheckedSave(ActionSet playerInput = null)
		{
			if (m_hasNewBindings)
			{
				if (m_currentState == null)
				{
					m_currentState	= new State();
				}
				// With no action set given, maps are read from the single-player player;
				// RW_OnEndListening passes the set that was listening instead.
				Rewired.Player		player		= (playerInput == null) ? m_singlePlayerInput.player : playerInput.player;
				List<State.RWData.ControllerMap>	cms	= new List<State.RWData.ControllerMap>(16);
				// The lambda reuses one list for all three calls; clearing it before filling and
				// returning ToArray gives each controller type its own array.
				Func<ControllerType, State.RWData.ControllerMap[], State.RWData.ControllerMap[]> savec = 
					(controllerType, current) =>
				{
					Controller	controller	= RW_GetController(controllerType, player);
					if (controller == null)
					{
						return current;
					}
					// Save data comes from the player's last active controller of this type, or
					// else the first controller of that type the player holds.
					ControllerMapSaveData[]	cmsds = player.controllers.maps.GetMapSaveData(controllerType, controller.id, true);
					if (cmsds == null || cmsds.Length == 0)
					{
						return current;
					}
					cms.Clear();
					cmsds.ForEach(sd => cms.Add(new State.RWData.ControllerMap(sd)));
					return cms.ToArray();
				};
				if (m_currentState.rwData == null)
				{
					m_currentState.rwData = new State.RWData();
				}
				m_currentState.rwData.keyboardMaps	= savec(ControllerType.Keyboard, m_currentState?.rwData?.keyboardMaps);
				m_currentState.rwData.mouseMaps		= savec(ControllerType.Mouse, m_currentState?.rwData?.mouseMaps);
				m_currentState.rwData.joystickMaps	= savec(ControllerType.Joystick, m_currentState?.rwData?.joystickMaps);
			}
			if (m_overrideDeadZone || m_currentState != null)
			{
				if (m_currentState == null)
				{
					m_currentState					= new State();
				}
				m_currentState.overrideDeadZone		= m_overrideDeadZone;
				m_currentState.lowerDeadZone		= m_lowerDeadZone;
			}
		}

		/// <summary>
		/// Set by RW_OnInputMapped when the mapper assigns an element; cleared by RW_OnEndListening
		/// after saving and reloading.
		/// </summary>
		private static bool	m_hasNewBindings				= false;
		/// <summary>
		/// Counts the Update calls left during which IsListeningForBindings still reports true
		/// after a session ends; RW_OnEndListening sets it to 2.
		/// </summary>
		private static int m_listeningFrameCoundDown		= 0;
		private static IDataProvider m_dataProvider;
		//
		private static bool m_initialized				= false;
		public static bool isGamepadPresent				{ get { return ReInput.controllers.joystickCount > 0; } }
		/// <summary>
		/// Holds every created action set in creation order: single player, the four couch players,
		/// then keyboard-and-mouse. A set whose Rewired player name isn't found is not in the list.
		/// </summary>
		public static IReadOnlyCollection<IInputActions> inputActions
		{
			get
			{
				return m_actionSets;
			}
		}
		/// <summary>
		/// Last saved or loaded bindings and dead zone; ResetToDefaults sets it to null until
		/// CheckedSave or Reinit fills it again.
		/// </summary>
		private static State m_currentState;
		/// <summary>
		/// One slot per player index, filled by ResetInput and read by GetPlayerInput and
		/// SetInputToFirstAssigned.
		/// </summary>
		private static ActionSet[]	m_assignedPlayerInputs		= new ActionSet[4];
		private static ActionSet[]	m_couchPlayerInputs			= new ActionSet[4];
		private static ActionSet	m_singlePlayerInput;
		/// <summary>
		/// Set for the duration of a ListenForBinding session, so RW_OnEndListening knows whose
		/// bindings to save and whose UI maps to re-enable.
		/// </summary>
		private static ActionSet	m_listeningPlayerInput;
		private static List<ActionSet>	m_actionSets			= new List<ActionSet>(6); // single + 4 couch + k&m couch
		public static ReadOnlyCollection<IInputActions> counchPlayerInputs { get; private set; }
		public static IInputActions	counchPlayerKNMInput		{ get; private set; }
		public static ReadOnlyCollection<IInputActions> assignedPlayerInputs { get; private set; }
		public static IInputActions	singlePlayerInput			{ get { return m_singlePlayerInput; } }

		/// <summary>
		/// ReadOnlyCollection wraps the arrays instead of copying them, so later writes by Init and
		/// ResetInput show through these views.
		/// </summary>
		static GameInput()
		{
			counchPlayerInputs	= new ReadOnlyCollection<IInputActions>(m_couchPlayerInputs);
			assignedPlayerInputs = new ReadOnlyCollection<IInputActions>(m_assignedPlayerInputs);
		}

		//
		public static void Init(IDataProvider dataProvider)
		{
			// Repeated calls return at once, so events are subscribed and action sets are built a
			// single time.
			if (m_initialized)
				return;
			AotHelper.EnsureList<BindingOverride>();
			//
			m_dataProvider					= dataProvider;
			// rewired
			ResourceHelper.Create<InputManager>("Core/RewiredInputManager");

			ReInput.ControllerConnectedEvent		+= RW_OnControllerConnected;
			ReInput.ControllerPreDisconnectEvent	+= RW_OnControllerPreDisconnected;
			InputMapper.Default.InputMappedEvent	+= RW_OnInputMapped;
			InputMapper.Default.CanceledEvent		+= RW_OnCanceled;
			InputMapper.Default.ConflictFoundEvent	+= RW_OnConflictFound;
			InputMapper.Default.ErrorEvent			+= RW_OnError;
			InputMapper.Default.TimedOutEvent		+= RW_OnTimedOut;
			InputMapper.Default.StoppedEvent		+= RW_OnStopped;
			//
			m_singlePlayerInput = CreateActionSet("SinglePlayer", InputActionsMode.Default);
			// Four couch sets are built for the Rewired players CouchPlayer0 to CouchPlayer3.
			for (int i = 0; i < 4; i++)
			{
				m_couchPlayerInputs[i] = CreateActionSet("CouchPlayer" + i, InputActionsMode.ControllerOnly);
			}
			counchPlayerKNMInput	= CreateActionSet("CouchPlayerK&M", InputActionsMode.NoController);
			//
			CreateInputModule();

			//
			UpdateDeadZone();
			// log
			ReInput.controllers.Controllers.ForEach(c => RW_LogController(c, "Controller detected"));
			// Every joystick present at start goes to the single-player set; the couch sets get
			// none here.
			Controller[] cs = ReInput.controllers.GetControllers(ControllerType.Joystick);
			if (cs != null)
				cs.ForEach(c => m_singlePlayerInput.AddJoystic(RWController.Create(c)));
			//
			m_initialized					= true;
		}

		/// <summary>
		/// Loads a saved State. It first goes back to default maps and reset calibration. Then, for
		/// a non-null state, it loads the stored maps for every Rewired player and takes the stored
		/// dead zone. Passing null leaves plain defaults and no saved state.
		/// </summary>
		public static void Reinit(State state)
		{
			ResetToDefaults();
			ResetLowerDeadZoneToDefault();
			m_currentState					= state;
			if (state != null)
			{
				ReInput.players.AllPlayers.ForEach(RW_LoadMaps);
				m_overrideDeadZone			= state.overrideDeadZone;
				m_lowerDeadZone				= state.lowerDeadZone;
				// Without an override, the calibration just reset by ResetLowerDeadZoneToDefault
				// is kept as it is.
				if (m_overrideDeadZone)
				{
					UpdateDeadZone();
				}
			}
		}

		/// <summary>
		/// Switches between single and couch play. With a non-empty array, the couch players play,
		/// the single player stops and the slots take the given inputs in order. With null or an
		/// empty array it is the reverse, and the couch sets also lose their joysticks. Example:
		/// two couch inputs fill slots 0 and 1 and leave 2 and 3 null; six inputs fill only the
		/// four slots.
		/// </summary>
		public static void		ResetInput(IInputActions[] couchInputs = null)
		{
			bool		couchMode	= couchInputs != null && couchInputs.Length != 0;
			// reset couch players
			m_couchPlayerInputs.ForEach(p => p.player.isPlaying = couchMode);
			// reset single player
			m_singlePlayerInput.player.isPlaying = !couchMode;
			if (!couchMode)
			{
				m_couchPlayerInputs.ForEach(p => p.RemoveAllJoystics());
			}
			// assing
			Array.Fill(m_assignedPlayerInputs, null);
			if (!couchMode)
			{
				m_assignedPlayerInputs[0]	= m_singlePlayerInput;
			}
			else
			{
				// System.Array is named in full because Array is aliased to pellavel.utils.Array
				// in this file.
				System.Array.Copy(couchInputs, m_assignedPlayerInputs, Mathf.Min(couchInputs.Length, m_assignedPlayerInputs.Length));
			}
		}

		/// <summary>
		/// Both an out-of-range index and an unfilled slot give null.
		/// </summary>
		public static IInputActions		GetPlayerInput(int playerIndex)
		{
			if (playerIndex < 0 || playerIndex >= m_assignedPlayerInputs.Length)
			{
				return null;
			}
			return m_assignedPlayerInputs[playerIndex];
		}

		/// <summary>
		/// Slot 0 holds the single-player set after a non-couch ResetInput and the first couch
		/// input after a couch one; before any ResetInput it is null.
		/// </summary>
		public static void SetInputToFirstAssigned()
		{
			SetInputTo(m_assignedPlayerInputs[0]);
		}

		/// <summary>
		/// Points both the input module and the UI at the same action set; m_inputModule must
		/// already exist, which Init ensures.
		/// </summary>
		public static void			SetInputTo(IInputActions inputActions)
		{
			m_inputModule.SetInputActions(inputActions);
			UI.SetInput(inputActions);
		}

		/// <summary>
		/// Flushes pending bindings and dead zone into the state before returning it. The result is
		/// null when nothing has been saved or loaded and no override is set.
		/// </summary>
		public static State		GetState()
		{
			CheckedSave();
			return m_currentState;
		}

		public static void		ClearInputState()
		{
			m_actionSets.ForEach(a => a.ClearInputState());
			m_inputModule?.ClearInputState();
		}

		/// <summary>
		/// Does nothing before Init. Otherwise it drops the saved state, resets dead zone and
		/// calibration, and reloads Rewired's default keyboard, mouse and joystick maps for every
		/// Rewired player, not only those behind action sets.
		/// </summary>
		public static void		ResetToDefaults()
		{
			if (!m_initialized)
				return;
			ResetLowerDeadZoneToDefault();
			m_currentState					= null;
			foreach (Playerr p in ReInput.players.AllPlayers)
			{
				p.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
				p.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
				p.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
			}
		}

		/// <summary>
		/// Returns the first joystick that no Rewired player holds and whose button went down this
		/// frame, wrapped as an RWController; null when none qualifies. It looks at the current
		/// frame only, so callers poll it.
		/// </summary>
		public static IController GetNotAssignedJoysticReadyToAssign()
		{
			foreach (Rewired.Joystick j in ReInput.controllers.Joysticks)
			{
				if (!ReInput.controllers.IsControllerAssigned(ControllerType.Joystick, j) && j.GetAnyButtonDown())
				{
					return RWController.Create(j);
				}
			}
			return null;
		}

		/// <summary>
		/// Keyboard and joystick accept every control. The mouse accepts only controls in the
		/// Default category, minus a few excluded below.
		/// </summary>
		public static bool IsAssignableForInputType(ControlType controlType, InputType inputType)
		{
			if (inputType == InputType.Mouse)
			{
				if (RW_GetCategory(controlType) != RWCategories.Default)
				{
					return false;
				}
				// The range checks rely on ControlType declaration order: every value from Up to
				// Right and from SellAll to MoveToChestBackpack is excluded, as is Map.
				if ((controlType >= ControlType.Up && controlType <= ControlType.Right)
					|| controlType == ControlType.Map
					|| (controlType >= ControlType.SellAll && controlType <= ControlType.MoveToChestBackpack))
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// True while the mapper is running and for two Update calls after a session ends.
		/// </summary>
		public static bool		IsListeningForBindings()
		{
			return InputMapper.Default.status != InputMapper.Status.Idle || m_listeningFrameCoundDown > 0;
		}

		/// <summary>
		/// Starts a Rewired InputMapper session that binds the next input of inputType to
		/// controlType for the set's player. It returns false when the control can't take that
		/// input type, a session or countdown is active, or the inputs aren't an ActionSet. It also
		/// returns false when no action, category, controller or map is found. Otherwise it returns
		/// InputMapper's own Start result.
		/// </summary>
		public static bool		ListenForBinding(IInputActions inputActions, ControlType controlType, InputType inputType)
		{
			if (!IsAssignableForInputType(controlType, inputType))
			{
				return false;
			}
			ActionSet	ad			= inputActions as ActionSet;
			if (IsListeningForBindings() || ad == null)
			{
				return false;
			}
			InputMapper.Context	imr;
			// An existing binding is replaced in place; its axis contribution decides which half
			// of the action the new input fills.
			ActionElementMap	aem = RW_GetElement(controlType, inputType, ad.player);
			if (aem != null)
			{
				imr = new InputMapper.Context()
				{
					actionId			= aem.actionId,
					controllerMap		= aem.controllerMap,
					actionRange			= aem.axisContribution == Pole.Positive ? AxisRange.Positive : AxisRange.Negative,
					actionElementMapToReplace = aem
				};
			}
			else
			{
				// try finding in some controller
				InputAction	ia			= RW_GetAction(controlType);
				if (ia == null)
				{
					return false;
				}
				// With no existing binding, the new one goes into the player's map for the
				// control's category and the Default layout, on the current controller of that
				// type.
				string		category	= RW_GetCategory(controlType);
				if (string.IsNullOrEmpty(category))
				{
					return false;
				}
				//
				Controller	cc			= RW_GetController(RW_GetControllerType(inputType), ad.player);
				if (cc == null)
				{
					return false;
				}
				ControllerMap
							controllerMap = ad.player.controllers.maps.GetMap(cc, category, "Default");
				if (controllerMap == null)
				{
					return false;
				}
				// 
				string		actionName	= GetActionName(controlType);
				// The range depends on which name of the Rewired action equals the control's name:
				// the action name gives Full, the positive descriptive name gives Positive,
				// anything else gives Negative.
				imr = new InputMapper.Context()
				{
					actionId			= ia.id,
					controllerMap		= controllerMap,
					actionRange			= ia.name == actionName ? AxisRange.Full : ia.positiveDescriptiveName == actionName ? AxisRange.Positive : AxisRange.Negative,
					actionElementMapToReplace	= null
				};
			}
			// 
			ad.player.controllers.maps.SetMapsEnabled(false, RWCategories.UI);
			m_listeningPlayerInput			= ad;
			// These are InputMapper's shared default options, so the values set here remain for
			// any later session too.
			InputMapper.Options	opts		= InputMapper.Default.options;
			opts.allowKeyboardModifierKeyAsPrimary	= true;
			opts.allowKeyboardKeysWithModifiers		= false;
			opts.ignoreMouseYAxis					= true;
			opts.ignoreMouseXAxis					= true;
			// Conflicts are searched only within this player's own maps; RW_OnConflictFound then
			// answers each one.
			opts.defaultActionWhenConflictFound		= InputMapper.ConflictResponse.Replace;
			opts.checkForConflictsWithPlayerIds		= null;
			opts.checkForConflictsWithSystemPlayer	= false;
			opts.checkForConflictsWithSelf			= true;
			opts.checkForConflictsWithAllPlayers	= false; // actions are separated - allow only observing other actions inside a player!!
			opts.checkForConflicts					= true;
			opts.timeout							= 0;
			opts.allowButtonsOnFullAxisAssignment	= true;
			//
			opts.allowButtons						= true;
			opts.allowAxes							= true;
			// modifier ?
			opts.holdDurationToMapKeyboardModifierKeyAsPrimary		= 0;
			// go
			return InputMapper.Default.Start(imr);
		}

		/// <summary>
		/// Must run once per frame: it drives the post-listen countdown and the cursor auto-hide.
		/// </summary>
		public static void		Update()
		{
			if (m_listeningFrameCoundDown > 0)
			{
				--m_listeningFrameCoundDown;
			}
			UpdateMouseCursor();
		}

		private static InputModule_Rewired m_inputModule;

		/// <summary>
		/// Destroys any earlier module before creating a fresh one from the resource, so only the
		/// newest instance is kept in m_inputModule.
		/// </summary>
		private static InputModule_Rewired CreateInputModule()
		{
			if (m_inputModule != null)
			{
				ObjectHelper.Destroy(m_inputModule);
			}
			m_inputModule					= ResourceHelper.Create<InputModule_Rewired>("Core/RewiredEventSystem");
			return m_inputModule;
		}

		//
		private const int						DEFAULT_LOW_DEAD_ZONE		= 20;
		private const int						NO_CUSTOM_DEAD_ZONE			= -1;
		//
		private static int						m_lowerDeadZone				= DEFAULT_LOW_DEAD_ZONE;
		private const float						MIN_DEAD_ZONE				= 0.05f;
		private const float						MAX_DEAD_ZONE				= 0.95f;
		private const float						DEAD_ZONE_TO_INT			= 100;
		private static bool						m_overrideDeadZone			= false;

		/// <summary>
		/// Returns device units: the stored value while overridden, otherwise 0.2 from the default.
		/// </summary>
		public static float GetLowerDeadZone()
		{
			return m_overrideDeadZone ? DeadZone_ToDevice(m_lowerDeadZone) : DeadZone_ToDevice(DEFAULT_LOW_DEAD_ZONE);
		}

		/// <summary>
		/// Clamps to 0.05..0.95, converts to hundredths and applies it to all sticks. Example: 0.3
		/// becomes 30, differs from the stored 20, so the override turns on and 0.3 is written to
		/// every stick axis. Example: 2.0 clamps to 0.95, giving 95. Asking for the value already
		/// stored changes nothing.
		/// </summary>
		public static void SetLowerDeadZone(float deadZone)
		{
			deadZone						= Mathf.Clamp(deadZone, MIN_DEAD_ZONE, MAX_DEAD_ZONE);
			int	deadZoneI					= DeadZone_FromDevice(deadZone);
			if (deadZoneI == m_lowerDeadZone)
			{
				return;
			}
			// Picking the default value clears the override and resets calibration instead of
			// storing 20 as an override.
			if (deadZoneI == DEFAULT_LOW_DEAD_ZONE)
			{
				ResetLowerDeadZoneToDefault();
				return;
			}
			m_lowerDeadZone					= deadZoneI;
			m_overrideDeadZone				= true;
			UpdateDeadZone();
		}

		/// <summary>
		/// Example: 35 becomes 0.35; going back, 0.347 rounds to 35.
		/// </summary>
		private static float DeadZone_ToDevice(int deadZone) { return ((float)deadZone / DEAD_ZONE_TO_INT); }
		private static int DeadZone_FromDevice(float deadZone) { return Mathf.RoundToInt(deadZone * DEAD_ZONE_TO_INT); }
		
		/// <summary>
		/// Writes the stored dead zone to every stick axis of each connected joystick; a null
		/// joystick list leaves them untouched.
		/// </summary>
		private static void						UpdateDeadZone()
		{
			IList<Rewired.Joystick>		js		= ReInput.controllers.Joysticks;
			if (js == null)
			{
				return;
			}
			js.ForEach(j => RW_SetDeadZoneForSticks(j, DeadZone_ToDevice(m_lowerDeadZone)));
		}

		/// <summary>
		/// Resets whole calibration maps, so every calibration setting on those joysticks goes back
		/// to its default, not just the dead zone.
		/// </summary>
		private static void						ResetLowerDeadZoneToDefault()
		{
			m_overrideDeadZone				= false;
			m_lowerDeadZone					= DEFAULT_LOW_DEAD_ZONE;
			IList<Rewired.Joystick>		js	= ReInput.controllers.Joysticks;
			if (js == null)
			{
				return;
			}
			js.ForEach(j => j.calibrationMap.Reset());
		}
		
		/// <summary>
		/// Keeps cursor visibility, the hidden flag and the module's mouse input in step; it needs
		/// m_inputModule to exist.
		/// </summary>
		private static void						HideMouseCursor(bool hide)
		{
			Cursor.visible					= !hide;
			m_mouseCursorHidden				= hide;
			m_inputModule.allowMouseInput	= !hide;
		}

		//
		public static Sprite GetControllerIcon(ControlType controlType, IController controller)
		{
			if (controller == null)
			{
				return null;
			}
			// Only controllers held by some action set get icons; the first set holding the
			// controller supplies the player whose binding is looked up.
			ActionSet		ias				= m_actionSets.FirstOrDefault(a => a.HasController(controller));
			if (ias == null)
			{
				return null;
			}
			int				cid;
			switch (controlType)
			{
				// UI navigation and scroll use the fixed icon ids 1000 and 1001 instead of a bound
				// element's id.
				case ControlType.UINavigation:
					cid						= 1000;
					break;
				case ControlType.Scroll:
					cid						= 1001;
					break;
				default:
					RWController	iz		= controller as RWController;
					if (iz == null)
					{
						return null;
					}
					ActionElementMap
									aem		= RW_GetElement(controlType, iz.controller, ias.player);
					if (aem == null)
					{
						return null;
					}
					// For the other controls, the icon id is the Rewired element identifier id of
					// the control's binding on that controller.
					cid						= aem.elementIdentifierId;
					break;
			}
			return GetControllerIcon(cid, controller);
		}
		
		/// <summary>
		/// Chooses a ControllerParams asset by the controller's hardware type GUID, falling back to
		/// BASIC_CONTROLLER for unknown ones, and caches it per map name. A failed load is not
		/// cached, so it is tried again on the next call.
		/// </summary>
		private static Sprite GetControllerIcon(int id, IController controller)
		{
			if (controller == null)
			{
				return null;
			}
			string				map			= RW_GetControllerMapName(controller.controllerID);
			if (string.IsNullOrEmpty(map))
			{
				map							= BASIC_CONTROLLER;
			}
			ControllerParams	cps;
			if (m_controllerParams.TryGetValue(map, out cps))
			{
				return cps.GetIcon(id);
			}
			cps								= ResourceHelper.Load<ControllerParams>(CP_FOLDER + map, false);
			if (cps)
			{
				m_controllerParams.Add(map, cps);
				return cps.GetIcon(id);
			}
			return null;
		}
		
		/// <summary>
		/// Returns null and registers nothing when Rewired has no player of that name.
		/// </summary>
		private static ActionSet CreateActionSet(string playerName, InputActionsMode mode)
		{
			Rewired.Player		pl			= ReInput.players.GetPlayer(playerName);
			
			if (pl == null)
			{
				return null;
			}
			ActionSet				ias			= new ActionSet(pl, mode);
			m_actionSets.Add(ias);
			return ias;
		}

	#region rewired stuff

		private static int			RW_GetActionID(ControlType controlType)										{ return RW_GetActionID(GetActionName(controlType)); }
		/// <summary>
		/// Prefers the player's last active controller of the type; if none was used yet, it takes
		/// the first controller of that type the player holds, or null.
		/// </summary>
		private static Controller RW_GetController(ControllerType controllerType, Playerr player)
		{
			if (player == null)
			{
				return null;
			}
			Controller controller = player.controllers.GetLastActiveController(controllerType);
			if (controller != null) return controller;
			// no controller is being used - just en example in the predefined ControllerMaps
			return player.controllers.Controllers.FirstOrDefault(c => c.type == controllerType);
		}
		//
		private const string		CP_FOLDER					= "ControllerMaps/";
		private const string		BASIC_CONTROLLER			= "GamepadTemplate";
		private const string		BASIC_CONTROLLER_FLR		= "SwitchJoyConL";
		private const string		BASIC_CONTROLLER_FRR		= "SwitchJoyConR";
		private const string		BASIC_CONTROLLER_SWITCH		= "SwitchFull";
		private const string		BASIC_CONTROLLER_XBOX		= "Xbox";
		private const string		BASIC_CONTROLLER_PS3		= "PS3";
		private const string		BASIC_CONTROLLER_PS4		= "PS4";
		private const string		BASIC_CONTROLLER_IOS		= "iOS";
		//
		private static Dictionary<string, ControllerParams>
									m_controllerParams			= new Dictionary<string, ControllerParams>();
		/// <summary>
		/// Scratch list reused by RW_GetElement; its contents are valid only until the next call.
		/// </summary>
		private static List<ActionElementMap>
									m_tempActionElementMapList	= new List<ActionElementMap>();
		
		//
		private static void							RW_LoadMaps(Rewired.Player player)					{ player.controllers.Controllers.ForEach(c => RW_LoadMaps(player, c.type, c.id)); }
		/// <summary>
		/// Reloads saved maps only for players that back an action set.
		/// </summary>
		private static void							RW_ReloadMaps()										{ m_actionSets.ForEach(a => a.player.controllers.Controllers.ForEach(c => RW_LoadMaps(a.player, c.type, c.id))); }
		/// <summary>
		/// Replaces a controller's maps with the saved JSON maps of its type. It does nothing
		/// without a saved state, without saved maps for the type, when the player lacks the
		/// controller, or when the controller has no maps yet.
		/// </summary>
		private static void							RW_LoadMaps(Playerr player, ControllerType controllerType, int controllerID)
		{
			if (m_currentState == null || m_currentState.rwData == null || player == null)
				return;
			State.RWData.ControllerMap[]	cms	= m_currentState.rwData.GetControllerMaps(controllerType);
			if (cms == null || cms.Length == 0)
			{
				return;
			}
			Controller						controller = player.controllers.GetController(controllerType, controllerID);
			if (controller == null)
			{
				return;
			}
			controllerID							= controller.id;
			IList<ControllerMap>			cmsd	= player.controllers.maps.GetMaps(controller);
			if (cmsd == null || cmsd.Count == 0)
			{
				return;
			}
			// Current maps are removed first, so saved maps don't stack on top of the defaults.
			player.controllers.maps.ClearMapsForController(controllerType, controllerID, true);
			foreach (State.RWData.ControllerMap cm in cms)
			{
				player.controllers.maps.AddMapFromJson(controllerType, controllerID, cm.dataJson);
			}
		}

		/// <summary>
		/// Returns the controllers currently feeding the action, or null when Rewired gives no
		/// source list.
		/// </summary>
		private static IController[]		RW_GetInputControllerIDs(Playerr player, int actionID)
		{
			IList<InputActionSourceData>
									iasd	= player.GetCurrentInputSources(actionID);
			return iasd?.Select(s => RWController.Create(s.controller)).ToArray();
		}
		
		private static void			RW_SetDeadZoneForSticks(Rewired.Joystick joystick, float deadZone)	{ RW_EnumSticks(joystick, ac => ac.deadZone = deadZone); }
		/// <summary>
		/// Calls back for each calibration entry of a joystick axis that is a plain axis (not part
		/// of a compound element) and whose name contains "Stick". Axes without an index or
		/// calibration entry are skipped.
		/// </summary>
		private static void			RW_EnumSticks(Rewired.Joystick joystick, Action<AxisCalibration> callback)
		{
			if (joystick == null)
			{
				return;
			}
			ControllerElementIdentifier[]
										stickIds		= joystick.ElementIdentifiers
															.Where(ei => 
																ei.elementType == ControllerElementType.Axis
																&& ei.compoundElementType == CompoundControllerElementType.None
																&& ei.name.Contains("Stick"))
															.ToArray();
			CalibrationMap				calibrationMap	= joystick.calibrationMap;
			foreach (ControllerElementIdentifier eid in stickIds)
			{
				int						ai				= joystick.GetAxisIndexById(eid.id);
				if (ai == -1)
					continue;
				AxisCalibration			ac				= calibrationMap.GetAxis(ai);
				if (ac == null)
					continue;
				callback(ac);
			}
		}
		
		/// <summary>
		/// Logs every new controller, but goes further only for joysticks. It applies the override
		/// dead zone if one is set and adds the joystick to the single-player set. It also re-adds
		/// it to each assigned set that reports having it.
		/// </summary>
		private static void			RW_OnControllerConnected(ControllerStatusChangedEventArgs args)		{ RW_LogController(args.controller, "Controller connected"); if (args.controllerType != ControllerType.Joystick) return; Rewired.Joystick j = ReInput.controllers.GetController<Rewired.Joystick>(args.controllerId); if (m_overrideDeadZone) RW_SetDeadZoneForSticks(j, DeadZone_ToDevice(m_lowerDeadZone));
				RWController				jz			= RWController.Create(j);
				// we add only to a single player!
				m_singlePlayerInput.AddJoystic(jz);
				// for each connected player (at the start) we need to check if the new controller belongs to it
				foreach (ActionSet ac in m_assignedPlayerInputs)
				{
					// HasController matches by device GUID, so a set that tracked this device
					// before attaches it to its Rewired player again.
					if (ac != null && ac.HasController(jz))
					{
						ac.AddJoystic(jz);
					}
				}
		}
		private static void			RW_OnControllerPreDisconnected(ControllerStatusChangedEventArgs args){ RW_LogController(args.controller, "Controller disconnected"); }
		//
		private static void			RW_AddControllerToPlayer(int controllerID, Playerr player)			{ RW_AddControllerToPlayer(ReInput.controllers.GetController(ControllerType.Joystick, controllerID), player); }
		/// <summary>
		/// Skips controllers the player already holds; a newly attached controller gets the saved
		/// maps right after being added.
		/// </summary>
		private static void			RW_AddControllerToPlayer(Controller controller, Playerr player)
		{
			if (player == null || controller == null || player.controllers.ContainsController(controller))
				return;
			player.controllers.AddController(controller, false);
			RW_LoadMaps(player, controller.type, controller.id);
			LOG.LogF("controller '{0}'('{1}','{2}') added to player '{3}'", controller.name, controller.hardwareName, controller.hardwareIdentifier, player.name);
		}
		private static void			RW_RemoveControllerFromPlayer(Controller controller, Playerr player)
		{
			if (player == null || controller == null)
				return;
			player.controllers.RemoveController(controller);
			LOG.LogF("controller '{0}'('{1}','{2}') removed from player '{3}'", controller.name, controller.hardwareName, controller.hardwareIdentifier, player.name);
		}
		//
		private static void			RW_OnInputMapped(InputMapper.InputMappedEventData data)				{ m_hasNewBindings = true; }
		/// <summary>
		/// Protected conflicting bindings get the Ignore response; all others get Replace.
		/// </summary>
		private static void			RW_OnConflictFound(InputMapper.ConflictFoundEventData data)			{ data.responseCallback(data.isProtected ? InputMapper.ConflictResponse.Ignore : InputMapper.ConflictResponse.Replace);  }
		/// <summary>
		/// Stop, time-out, cancel and error all end listening the same way.
		/// </summary>
		private static void			RW_OnStopped(InputMapper.StoppedEventData data)						{ RW_OnEndListening(); }
		private static void			RW_OnTimedOut(InputMapper.TimedOutEventData data)					{ RW_OnEndListening();  }
		private static void			RW_OnCanceled(InputMapper.CanceledEventData data)					{ RW_OnEndListening();  }
		private static void			RW_OnError(InputMapper.ErrorEventData data)							{ RW_OnEndListening();  }

		/// <summary>
		/// Returns when no session is recorded. New bindings are saved from the listening player's
		/// maps, then loaded from the state into every action set's player, so all sets get the
		/// listening player's saved maps. After that, the UI maps come back on and the two-frame
		/// countdown starts.
		/// </summary>
		private static void			RW_OnEndListening()
		{
			if (m_listeningPlayerInput == null)
			{
				return;
			}
			if (m_hasNewBindings)
			{
				CheckedSave(m_listeningPlayerInput);
				RW_ReloadMaps();
				m_hasNewBindings		= false;
			}
			m_listeningPlayerInput.player.controllers.maps.SetMapsEnabled(true, RWCategories.UI);
			m_listeningPlayerInput		= null;
			m_listeningFrameCoundDown	= 2;
		}

		/// <summary>
		/// Any input type other than Keyboard or Joystick, None included, maps to Mouse.
		/// </summary>
		private static ControllerType	RW_GetControllerType(InputType inputType)
		{
			return inputType == InputType.Keyboard ? ControllerType.Keyboard : inputType == InputType.Joystick ? ControllerType.Joystick : ControllerType.Mouse;
		}
		/// <summary>
		/// Controller types other than joystick, mouse and keyboard give InputType.None.
		/// </summary>
		private static InputType		RW_GetControllerInputType(ControllerType controlerType)
		{
			return controlerType == ControllerType.Joystick ? InputType.Joystick : controlerType == ControllerType.Mouse ? InputType.Mouse : controlerType == ControllerType.Keyboard ? InputType.Keyboard : InputType.None;
		}

		/// <summary>
		/// Looks up the action by exact name first, then by positive or negative descriptive name;
		/// returns -1 when neither matches.
		/// </summary>
		private static int RW_GetActionID(string actionName)
		{
			int			actionID						= ReInput.mapping.GetActionId(actionName);
			if (actionID != -1)
			{
				return actionID;
			}
			InputAction	action							= ReInput.mapping.Actions.FirstOrDefault(a => a.positiveDescriptiveName == actionName || a.negativeDescriptiveName == actionName);
			return action == null ? -1 : action.id;
		}
		private static InputAction RW_GetAction(ControlType controlType)													{ return RW_GetAction(GetActionName(controlType)); }
		/// <summary>
		/// Same lookup order as RW_GetActionID, but returns the action itself or null.
		/// </summary>
		private static InputAction RW_GetAction(string actionName)
		{
			var	action															= ReInput.mapping.GetAction(actionName);
			if (action != null)
			{
				return action;
			}
			// try finding rewired action by ourt custom action names
			return ReInput.mapping.Actions.FirstOrDefault(a => a.positiveDescriptiveName == actionName || a.negativeDescriptiveName == actionName);
		}
		
		/// <summary>
		/// Returns null when the control has no Rewired action; otherwise it searches on the
		/// player's current controller of that input type.
		/// </summary>
		private static ActionElementMap RW_GetElement(ControlType controlType, InputType inputType, Playerr player)		{ return RW_GetAction(controlType) == null ? null : RW_GetElement(controlType, RW_GetController(RW_GetControllerType(inputType), player), player); }
		//
		private static ActionElementMap RW_GetElement(ControlType controlType, Controller controller, Playerr player)
		{
			InputAction				action											= RW_GetAction(controlType);
			if (action == null)
			{
				return null;
			}
			//
			m_tempActionElementMapList.Clear();
			// get element map
			if (controller == null)
			{
				return null;
			}
			if (player.controllers.maps.GetElementMapsWithAction(controller, action.id, false, m_tempActionElementMapList) == 0)
			{
				return null;
			}
			AxisRange				axisRange	= AxisRange.Full;
			if (!string.IsNullOrEmpty(action.positiveDescriptiveName) || !string.IsNullOrEmpty(action.negativeDescriptiveName))
			{
				string				actionName	= GetActionName(controlType);
				if (action.positiveDescriptiveName == actionName)
				{
					axisRange						= AxisRange.Positive;
				}
				else if (action.negativeDescriptiveName == actionName)
				{
					axisRange						= AxisRange.Negative;
				}
			}
			ActionElementMap		result		= m_tempActionElementMapList.FirstOrDefault(e => e.ShowInField(axisRange));
			if (result != null)
			{
				return result;
			}
			// A button action with nothing in the full field falls back to an element shown in the
			// positive field; axis halves get no fallback.
			return axisRange != AxisRange.Full || action.type != InputActionType.Button ? null : m_tempActionElementMapList.FirstOrDefault(e => e.ShowInField(AxisRange.Positive));
		}

		/// <summary>
		/// Writes one multi-line log entry per controller, adding device and hardware GUIDs for
		/// joysticks.
		/// </summary>
		private static void				RW_LogController(Controller c, string prefix)
		{
			if (c == null)
				return;
			try
			{
				// The prefix comes first, as placeholder 5, followed by one property per line.
				string								s				= string.Format("\n{5}:\ntype={0}\ntag={1}\nname={2}\nhwname={3}\nhwid={4}\nmaptype={6}\nbcount={7}\necount={8}\ntcount={9}\n"
																										, c.type, c.tag, c.name, c.hardwareName, c.hardwareIdentifier
																										, prefix
																										, c.mapTypeString
																										, c.buttonCount, c.elementCount
																										, c.templateCount);
				Rewired.Joystick					j			= c as Rewired.Joystick;
				if (j != null)
				{
					string							pat			= "diguid={0}\nhtguid={1}\n";
					s				+= string.Format(pat, j.deviceInstanceGuid, j.hardwareTypeGuid);
				}
				LOG.Log(s);
			}
			catch (Exception ex)
			{
				LOG.Exception("GameInput.RW_LogController", ex);
			}
		}

		#endregion

	#region utils

		private static bool				m_mouseCursorHidden				= false;
		/// <summary>
		/// Time of the last mouse move or click, taken from GameTime.realTime.
		/// </summary>
		private static double			m_mouseCursorLastActiveTime		= 0;
		private static Vector3			m_mouseCursorLastPosition		= Vector3.zero;
		/// <summary>
		/// Idle time on GameTime.realTime before the cursor hides while a gamepad is present.
		/// </summary>
		private const double			HIDE_MOUSE_CURSOR_AFTER			= 20;

		/// <summary>
		/// Rewired map category names used by the binding and UI code.
		/// </summary>
		private class RWCategories
		{
			public const string Default					= "Default";
			public const string SharedMenu				= "SharedMenu";
			public const string UI						= "UI";
		}

		/// <summary>
		/// Maps a Rewired hardware type GUID string to a ControllerParams map name; an unknown GUID
		/// gives null, and GetControllerIcon then uses BASIC_CONTROLLER.
		/// </summary>
		private static string RW_GetControllerMapName(string controllerGuid)
		{
			switch (controllerGuid)
			{
				// ReSharper disable StringLiteralTypo
				case "3eb01142-da0e-4a86-8ae8-a15c2b1f2a04":
					return BASIC_CONTROLLER_FLR;	// should be JCL - but according to rewired that is the same hardware tguid as switch :/ so template will be same
				case "605dc720-1b38-473d-a459-67d5857aa6ea":
					return BASIC_CONTROLLER_FRR;	// as above .. but FRR
				case "521b808c-0248-4526-bc10-f1d16ee76bf1": // switch pro
				case "7bf3154b-9db8-4d52-950f-cd0eed8a5819": // wiiu pro
				case "1fbdd13b-0795-4173-8a95-a2a75de9d204": // switch pro
					return BASIC_CONTROLLER_SWITCH;
				case "d74a350e-fe8b-4e9e-bbcd-efff16d34115": // xbox 360 ??!
				case "19002688-7406-4f4a-8340-8d25335406c8": // xbox 360 ??!
					return BASIC_CONTROLLER_XBOX;
				case "c3ad3cad-c7cf-4ca8-8c2e-e3df8d9960bb": // ps3 XBox360
				case "71dfe6c8-9e81-428f-a58e-c7e664b7fbed": // ps3 XBox360
					return BASIC_CONTROLLER_PS3;
				case "cd9718bf-a87a-44bc-8716-60a0def28a9f": // ps4 XBox360
					return BASIC_CONTROLLER_PS4;
				case "3d919cfa-468e-49f4-bce9-f6c43f2e7e62": // ios
					return BASIC_CONTROLLER_IOS;
				default:
					return null;
				// ReSharper restore StringLiteralTypo
			}
		}

		/// <summary>
		/// Gives the Rewired map category of rebindable controls. Unlisted controls give null:
		/// ListenForBinding then fails when no binding exists, and IsAssignableForInputType refuses
		/// them for the mouse.
		/// </summary>
		private static string			RW_GetCategory(ControlType controlType)
		{
			switch (controlType)
			{
				case ControlType.MoveLeft:
				case ControlType.MoveRight:
				case ControlType.MoveUp:
				case ControlType.MoveDown:
				case ControlType.Action:
				case ControlType.Block:
				case ControlType.Skill1:
				case ControlType.Skill2:
				case ControlType.Skill3:
				case ControlType.QuickPanel1:
				case ControlType.QuickPanel2:
				case ControlType.QuickPanel3:
				case ControlType.QuickPanel4:
				case ControlType.Map:
				case ControlType.Dig:
				case ControlType.SocialMenu:
				case ControlType.SocialMenu2:
					return RWCategories.Default;

				case ControlType.Inventory:
				case ControlType.Character:
				case ControlType.Journal:
				case ControlType.Quests:
					return RWCategories.SharedMenu;

				default:
					return null;
			}
		}

		/// <summary>
		/// Without a gamepad the cursor is shown and stays visible. With one, the cursor hides
		/// after the idle time and reappears on the next click or move.
		/// </summary>
		private static void UpdateMouseCursor()
		{
			if (isGamepadPresent == false)
			{
				if (!m_mouseCursorHidden) return;
				HideMouseCursor(false);
				return;
			}
			// if the controller is active, the UI input module is getting input from it
			Vector3	mp								= Input.mousePosition;
			// A left or right click, or a move of more than 5 pixels (squared length over 25),
			// counts as activity: it restarts the idle timer and shows the cursor again.
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || (mp - m_mouseCursorLastPosition).sqrMagnitude > 25)
			{
				m_mouseCursorLastActiveTime	= GameTime.realTime;
				m_mouseCursorLastPosition	= mp;
				if (m_mouseCursorHidden)
				{
					HideMouseCursor(false);
				}
				return;
			}
			if (m_mouseCursorHidden)
			{
				return;
			}
			// Example: with the last activity at 100, the cursor stays until realTime passes 120.
			if (m_mouseCursorLastActiveTime + HIDE_MOUSE_CURSOR_AFTER > GameTime.realTime)
			{
				return; // nope .. wait some more
			}
			HideMouseCursor(true);
		}

		/// <summary>
		/// Rewired action names are the ControlType enum names; RW_GetAction also matches
		/// descriptive names.
		/// </summary>
		private static string			GetActionName(ControlType controlType)		{ return controlType.ToString(); }
		private static ControlType		GetControlType(string actionName)
		{
			try
			{
				return (ControlType) Enum.Parse(typeof(ControlType), actionName);
			}
			catch
			{
				return ControlType.None;
			}
		}

	#endregion

	#region misc classes

		/// <summary>
		/// Serializable record of one binding override; State keeps an array of them.
		/// </summary>
		[DataContract]
		public class BindingOverride
		{
			public enum							BindingSourceType
			{
				None,
				DeviceBindingSource,
				KeyBindingSource,
				MouseBindingSource,
				UnknownDeviceBindingSource
			}
			[DataMember]	public ControlType	control;
			[DataMember]	public int			bindingIndex;
			[DataMember]	public BindingSourceType type;
			[DataMember]	public int			value;
		}

		/// <summary>
		/// Saved input settings, serialized through data contracts: the Rewired maps per controller
		/// type and the dead zone in hundredths.
		/// </summary>
		[DataContract]
		public class State
		{
			[DataContract]
			public class RWData
			{
				/// <summary>
				/// One saved Rewired map. RW_LoadMaps feeds its JSON back to Rewired; category,
				/// layout and map type are kept as names.
				/// </summary>
				[DataContract]
				public class ControllerMap
				{
					[DataMember]	public string		dataJson;
					[DataMember]	public string		category;
					[DataMember]	public string		layout;
					[DataMember]	public string		mapType;

					public ControllerMap() { }

					public ControllerMap(ControllerMapSaveData sd)
					{
						dataJson				= sd.map.ToJsonString();
						// Category and layout are stored by name, resolved here from the save
						// data's ids.
						category				= ReInput.mapping.GetMapCategory(sd.categoryId).name;
						layout					= ReInput.mapping.GetLayout(sd.controllerType, sd.layoutId).name;
						mapType					= sd.mapTypeString;
					}
				}
				[DataMember]
				public ControllerMap[]			keyboardMaps;
				[DataMember]
				public ControllerMap[]			mouseMaps;
				[DataMember]
				public ControllerMap[]			joystickMaps;

				/// <summary>
				/// Unknown controller types give null, which RW_LoadMaps treats as nothing saved.
				/// </summary>
				public ControllerMap[]			GetControllerMaps(ControllerType controllerType)
				{
					switch (controllerType)
					{
						case ControllerType.Keyboard:
							return keyboardMaps;
						case ControllerType.Mouse:
							return mouseMaps;
						case ControllerType.Joystick:
							return joystickMaps;
						default:
							return null;
					}
				}
			}

			[DataMember]	public BindingOverride[]	bindingOverrides;
			/// <summary>
			/// Data-contract deserialization does not run field initializers, so a loaded State can
			/// carry null here; CheckedSave and RW_LoadMaps check for that.
			/// </summary>
			[DataMember]	public RWData				rwData = new RWData();
			[DataMember]	public bool					overrideDeadZone;
			[DataMember]	public int					lowerDeadZone;
		}

		public interface IDataProvider
		{
			byte[] GetVibrationData(string vibrationID);
		}

		/// <summary>
		/// Binds one Rewired player to the game's IInputActions. Its action objects read that
		/// player's button and axis state each time they are queried, and it tracks the joysticks
		/// assigned to it.
		/// </summary>
		private class ActionSet : IInputActions
		{
			public Playerr player { get; private set; }
			public InputActionsMode mode { get; private set; }
			public IInputActionModifier modifier { get; private set; }
			private Dictionary<ControlType, IInputAction>	m_actionsMap	= new Dictionary<ControlType, IInputAction>();
			/// <summary>
			/// Joysticks tracked for this set, compared by device GUID through RWController
			/// equality.
			/// </summary>
			private List<RWController>	m_assignedJoysticks					= new List<RWController>();

			public ActionSet(Playerr player, InputActionsMode mode)		{ this.player = player; this.mode = mode; Init(); }

			public string GetBindingName(ControlType controlType, InputType inputType)
			{
				ActionElementMap		aem	= RW_GetElement(controlType, inputType, player);
				return aem?.elementIdentifierName;
			}

			/// <summary>
			/// Accepts only RWController instances. It attaches the joystick with that id to the
			/// Rewired player and loads saved maps for it. It tracks the joystick only when its
			/// device GUID is not empty and an equal one isn't tracked yet.
			/// </summary>
			public void AddJoystic(IController controller)
			{
				if (!(controller is RWController controllerZ))
				{
					return;
				}
				RW_AddControllerToPlayer(controller.id, player);
				if (controller.deviceGuid != Guid.Empty && !m_assignedJoysticks.Contains(controllerZ))
				{
					m_assignedJoysticks.Add(controllerZ);
				}
			}

			/// <summary>
			/// Turns on or off every layout-manager rule set of this player whose tag matches.
			/// </summary>
			public void EnableRule(string ruleSetTag, bool enable)
			{
				player.controllers.maps.layoutManager.ruleSets.ForEach(rs =>
				{
					if (rs.tag == ruleSetTag)
					{
						rs.enabled = enable;
					}
				});
			}

			/// <summary>
			/// True for a tracked joystick. A keyboard counts only when the player has a keyboard
			/// and holds that controller; anything else is false.
			/// </summary>
			public bool HasController(IController controller)
			{
				// ReSharper disable once UseMethodIsInstanceOfType
				if (!(controller is RWController controllerZ))
				{
					return false;
				}
				if (m_assignedJoysticks.Contains(controllerZ))
				{
					return true;
				}
				if (!hasKeyboard || controllerZ.controller.type != ControllerType.Keyboard)
				{
					return false;
				}
				return player.controllers.ContainsController(controllerZ.controller.type, controllerZ.id);
			}

			/// <summary>
			/// Only tracked joysticks are removed; the Rewired player then drops the controller
			/// too.
			/// </summary>
			public void RemoveJoystic(RWController controller)
			{
				if (controller == null || !m_assignedJoysticks.Contains(controller))
				{
					return;
				}
				m_assignedJoysticks.Remove(controller);
				RW_RemoveControllerFromPlayer(controller.controller, player);
			}
			
			public IController GetFirstJoystic()
			{
				return m_assignedJoysticks.Count == 0 ? null : m_assignedJoysticks[0];
			}
			
			/// <summary>
			/// Drops every joystick from both the tracking list and the Rewired player.
			/// </summary>
			public void RemoveAllJoystics()
			{
				m_assignedJoysticks.Clear();
				player.controllers.ClearControllersOfType(ControllerType.Joystick);
			}

			public ITwoAxisInputAction move		{ get; private set; }
			public ITwoAxisInputAction view		{ get; private set; }
			public ITwoAxisInputAction uiNavigation { get; private set; }
			public IInputAction action			{ get; private set; }
			public IInputAction block			{ get; private set; }
			public IInputAction skill1			{ get; private set; }
			public IInputAction skill2			{ get; private set; }
			public IInputAction skill3			{ get; private set; }
			public IInputAction quickPanel1		{ get; private set; }
			public IInputAction quickPanel2		{ get; private set; }
			public IInputAction quickPanel3		{ get; private set; }
			public IInputAction quickPanel4		{ get; private set; }
			public IInputAction dialogAnswer1	{ get; private set; }
			public IInputAction dialogAnswer2	{ get; private set; }
			public IInputAction dialogAnswer3	{ get; private set; }
			public IInputAction pause			{ get; private set; }
			public IInputAction inventory		{ get; private set; }
			public IInputAction character		{ get; private set; }
			public IInputAction journal			{ get; private set; }
			public IInputAction quests			{ get; private set; }
			public IInputAction map				{ get; private set; }
			public IInputAction dig				{ get; private set; }
			public IInputAction info			{ get; private set; }
			public IInputAction socialMenu		{ get; private set; }
			public IInputAction socialMenu2		{ get; private set; }
			public IInputAction moveToChestBackpack		{ get; private set; }
			public IInputAction	sellAll			{ get; private set; }
			public IInputAction	submit			{ get; private set; }
			public IInputAction	cancel			{ get; private set; }
			public IInputAction	uiAction1		{ get; private set; }
			public IInputAction	uiAction2		{ get; private set; }
			public IOneAxisInputAction vertical	{ get; private set; }
			public IOneAxisInputAction horizontal	{ get; private set; }
			public IOneAxisInputAction verticalScroll	{ get; private set; }
			public IOneAxisInputAction horizontalScroll	{ get; private set; }
			
			public IInputAction			tabLeft
										{ get; private set; }
			public IInputAction			tabRight
										{ get; private set; }

			/// <summary>
			/// Returns null for controls not in the map; only actions made by CreateAction, plus
			/// uiNavigation, are registered.
			/// </summary>
			public IInputAction GetInputAction(ControlType controlType)
			{
				IInputAction				action;
				m_actionsMap.TryGetValue(controlType, out action);
				return action;
			}

			public void ClearInputState()
			{
			}
			
			public void	PlayVibration(string vibrationID)
			{
			}

			public void StopVibration()
			{
			}
			
			public int systemID	{ get { return player.id; } }
			public bool	hasKeyboard			{ get { return player.controllers.hasKeyboard; } }
			public bool	hasMouse			{ get { return player.controllers.hasMouse; } }
			public bool	hasJoystick			{ get { return player.controllers.joystickCount > 0; } }

			/// <summary>
			/// Builds every action and registers the button actions and uiNavigation in the lookup
			/// map. move, view and the single axes look up Rewired actions by literal names rather
			/// than by ControlType names.
			/// </summary>
			private void Init()
			{
				IInputActionModifier	fm		= null;
				IInputActionModifier	bm		= null;
				action							= CreateAction(ControlType.Action);
				block							= CreateAction(ControlType.Block);
				dig								= CreateAction(ControlType.Dig);
				move							= new TwoAxisInputAction("MoveHorizontal", "MoveVertical", player);
				view							= new TwoAxisInputAction("ViewHorizontal", "ViewVertical", player);
				skill1							= CreateAction(ControlType.Skill1, bm);
				skill2							= CreateAction(ControlType.Skill2, bm);
				skill3							= CreateAction(ControlType.Skill3, bm);
				quickPanel1						= CreateAction(ControlType.QuickPanel1, fm);
				quickPanel2						= CreateAction(ControlType.QuickPanel2, fm);
				quickPanel3						= CreateAction(ControlType.QuickPanel3, fm);
				quickPanel4						= CreateAction(ControlType.QuickPanel4, fm);
				socialMenu						= CreateAction(ControlType.SocialMenu);
				socialMenu2						= CreateAction(ControlType.SocialMenu2);
				map								= CreateAction(ControlType.Map);
				dialogAnswer1					= CreateAction(ControlType.DialogAnswer1);
				dialogAnswer2					= CreateAction(ControlType.DialogAnswer2);
				dialogAnswer3					= CreateAction(ControlType.DialogAnswer3);
				pause							= CreateAction(ControlType.Pause);
				// menu inputs
				inventory						= CreateAction(ControlType.Inventory);
				character						= CreateAction(ControlType.Character);
				journal							= CreateAction(ControlType.Journal);
				quests							= CreateAction(ControlType.Quests);
				submit							= CreateAction(ControlType.Submit);
				cancel							= CreateAction(ControlType.Cancel);
				uiAction1						= CreateAction(ControlType.UIAction1);
				uiAction2						= CreateAction(ControlType.UIAction2);
				info							= CreateAction(ControlType.Info);
				moveToChestBackpack				= CreateAction(ControlType.MoveToChestBackpack);
				sellAll							= CreateAction(ControlType.SellAll);
				tabLeft							= CreateAction(ControlType.TabLeft);
				tabRight						= CreateAction(ControlType.TabRight);
				uiNavigation					= new TwoAxisInputAction("Horizontal", "Vertical", player);
				vertical						= new OneAxisInputAction("Vertical", player);
				horizontal						= new OneAxisInputAction("Horizontal", player);
				m_actionsMap.Add(ControlType.UINavigation, uiNavigation);
				verticalScroll = new OneAxisInputAction("VerticalScroll", player);
				horizontalScroll = new OneAxisInputAction("HorizontalScroll", player);
				// Scroll values are scaled down: a raw axis of 1 gives a value of 0.01.
				float					scrollSensitivity	= 0.01f;
				verticalScroll.sensitivity		= scrollSensitivity;
				horizontalScroll.sensitivity	= scrollSensitivity;
			}

			/// <summary>
			/// Dictionary.Add throws on a repeated key, so each ControlType may be created once per
			/// set.
			/// </summary>
			private InputAction CreateAction(ControlType controlType, IInputActionModifier modifier = null)
			{
				InputAction					ia	= new InputAction(controlType, player, modifier);
				m_actionsMap.Add(controlType, ia);
				return ia;
			}

			/// <summary>
			/// Button view of a Rewired action. Every state is read live from the player and is
			/// false while the modifier blocks it.
			/// </summary>
			private class InputAction : IInputAction
			{
	#region fields

				public					InputAction(ControlType controlType, Playerr player, IInputActionModifier modifier = null)	{ this.player = player; this.modifier = modifier; actionID = RW_GetActionID(controlType); }
				public					InputAction(string actionName, Playerr player)												{ this.player = player; actionID = RW_GetActionID(actionName); }
				public					InputAction(int actionID, Playerr player)													{ this.player = player; this.actionID = actionID; }
				public Playerr			player											{ get; private set; }
				public int				actionID										{ get; private set; }
				public IInputActionModifier modifier									{ get; private set; }
				private bool			cm												{ get { return CheckModifier(); } }
				/// <summary>
				/// True in the frame where the button state differs from the previous frame's.
				/// </summary>
				public bool				changed											{ get { return cm && !(player.GetButton(actionID) == player.GetButtonPrev(actionID)); } }
				public bool				pressed											{ get { return cm && player.GetButton(actionID); } }
				public bool				down											{ get { return cm && player.GetButtonDown(actionID); } }
				public bool				up												{ get { return cm && player.GetButtonUp(actionID); } }
				public bool				repeated										{ get { return cm && player.GetButtonRepeating(actionID); } }
	#endregion
				public IController[]	GetInputControllers()							{ return RW_GetInputControllerIDs(player, actionID); }
				//
				private bool			CheckModifier()									{ return modifier == null || !modifier.inUse || modifier.isOn; }
			}

			/// <summary>
			/// Button view of the negative half of an axis action, read through Rewired's
			/// negative-button queries; it takes no modifier.
			/// </summary>
			private class InputAction_Negative : IInputAction
			{
	#region fields
				public					InputAction_Negative(ControlType controlType, Playerr player)				{ this.player = player; actionID = RW_GetActionID(controlType); }
				public					InputAction_Negative(string actionName, Playerr player)						{ this.player = player; actionID = RW_GetActionID(actionName); }
				public					InputAction_Negative(int actionID, Playerr player)							{ this.player = player; this.actionID = actionID; }
				public Playerr			player											{ get; private set; }
				public int				actionID										{ get; private set; }
				public bool				changed											{ get { return !(player.GetNegativeButton(actionID) == player.GetNegativeButtonPrev(actionID)); } }
				public bool				pressed											{ get { return player.GetNegativeButton(actionID); } }
				public bool				down											{ get { return player.GetNegativeButtonDown(actionID); } }
				public bool				up												{ get { return player.GetNegativeButtonUp(actionID); } }
				public bool				repeated										{ get { return player.GetNegativeButtonRepeating(actionID); } }
	#endregion
				public IController[]	GetInputControllers()							{ return RW_GetInputControllerIDs(player, actionID); }
			}

			/// <summary>
			/// One axis split into a positive and a negative button view; each button state is true
			/// when either half is.
			/// </summary>
			private class OneAxisInputAction : IOneAxisInputAction
			{
	#region fields
				public					OneAxisInputAction(ControlType controlType, Playerr player)	{ this.player = player; actionID = RW_GetActionID(controlType); Init(); }
				public					OneAxisInputAction(string actionName, Playerr player)		{ this.player = player; actionID = RW_GetActionID(actionName); Init(); }
				private void			Init()														{ sensitivity = 1.0f; positive = new InputAction(actionID, player); negative = new InputAction_Negative(actionID, player); }
				public Playerr			player											{ get; private set; }
				public int				actionID										{ get; private set; }
				/// <summary>
				/// Scaled by sensitivity: a raw 0.5 with sensitivity 0.01 gives 0.005; rawValue
				/// ignores the scale.
				/// </summary>
				public float			value											{ get { return player.GetAxis(actionID) * sensitivity; } }
				public float			rawValue										{ get { return player.GetAxis(actionID); } }
				public float			sensitivity										{ get; set; }
				public InputAction		positive												{ get; private set; }
				public InputAction_Negative	negative												{ get; private set; }
				/// <summary>
				/// Up and right read the positive half, down and left the negative half.
				/// </summary>
				public IInputAction		upInput											{ get { return positive; } }
				public IInputAction		downInput										{ get { return negative; } }
				public IInputAction		rightInput										{ get { return positive; } }
				public IInputAction		leftInput										{ get { return negative; } }
				public bool				changed											{ get { return positive.changed || negative.changed; } }
				public bool				pressed											{ get { return positive.pressed || negative.pressed; } }
				public bool				down											{ get { return positive.down || negative.down; } }
				public bool				up												{ get { return positive.up || negative.up; } }
				public bool				repeated										{ get { return positive.repeated || negative.repeated; } }
	#endregion

				public IController[]	GetInputControllers()							{ return RW_GetInputControllerIDs(player, actionID); }
			}

			private static List<ControllerTemplateElementTarget>	m_elementTargets	= new List<ControllerTemplateElementTarget>();
			/// <summary>
			/// Pairs two single axes; button states are true when either axis reports them.
			/// </summary>
			private class TwoAxisInputAction : ITwoAxisInputAction
			{
	#region fields
				public					TwoAxisInputAction(ControlType x, ControlType y, Playerr player)	{ xAxis = new OneAxisInputAction(x, player); yAxis = new OneAxisInputAction(y, player); this.player = player; }
				public					TwoAxisInputAction(string x, string y, Playerr player)			{ xAxis = new OneAxisInputAction(x, player); yAxis = new OneAxisInputAction(y, player); this.player = player; }
				public Playerr			player											{ get; private set; }
				public int				actionID										{ get { return -1; } }
				public IOneAxisInputAction xAxis										{ get; private set; }
				public IOneAxisInputAction yAxis										{ get; private set; }
				/// <summary>
				/// Read as a pair through Rewired's GetAxis2D on both axis action ids.
				/// </summary>
				public Vector2			axes											{ get { return player.GetAxis2D(xAxis.actionID, yAxis.actionID); } }
	#endregion
				public bool				changed											{ get { return xAxis.changed || yAxis.changed; } }
				public bool				pressed											{ get { return xAxis.pressed || yAxis.pressed; } }
				public bool				down											{ get { return xAxis.down || yAxis.down; } }
				public bool				up												{ get { return xAxis.up || yAxis.up; } }
				public bool				repeated										{ get { return xAxis.repeated || yAxis.repeated; } }
				public IController[]	GetInputControllers()							{ return RW_GetInputControllerIDs(player, actionID); }
			}
		}

		/// <summary>
		/// Wraps a Rewired controller as IController, copying its id, name, input type and GUIDs at
		/// creation.
		/// </summary>
		private class RWController : IController
		{
			private RWController(Controller controller)
			{
				this.controller	= controller;
				id				= controller.id;
				inputType		= RW_GetControllerInputType(controller.type);
				name			= controller.name;
				deviceGuid		= controller.deviceInstanceGuid;
				deviceID		= controller.deviceInstanceGuid.ToString();
				// This hardware type GUID string is what RW_GetControllerMapName uses to pick a
				// ControllerParams map.
				controllerID	= controller.hardwareTypeGuid.ToString();
			}
		
			public Controller	controller { get; private set; }
			public static RWController Create(Controller controller)											{ return controller == null ? null : new RWController(controller); }
			/// <summary>
			/// Two wrappers are equal when their device GUIDs match, even if they wrap different
			/// Controller objects; null equals only null. GetHashCode uses the same GUID, so lists
			/// and dictionaries agree.
			/// </summary>
			public static bool operator == (RWController a, RWController b)										{ return ReferenceEquals(a, null) || ReferenceEquals(b, null) ? ReferenceEquals(a, b) : (a.deviceGuid == b.deviceGuid); }
			public static bool operator != (RWController a, RWController b)										{ return !(a == b); }
			public override bool	Equals(object other)														{ return other is RWController && this == (RWController)other; }
			public override int		GetHashCode()																{ return deviceGuid.GetHashCode(); }
			public InputType inputType { get; private set; }
			public string name { get; private set; }
			public int id { get; private set; }
			public Guid deviceGuid { get; private set; }
			public string deviceID { get; private set; }
			public string controllerID { get; private set; }
		}
		#endregion
	}

}
