// Stand-in for Rewired's ReInput and InputManager (Rewired): the players, controllers and actions of the stand-in's input data.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public static class ReInput
	{
		static bool s_initialized;
		static InputManager s_manager;
		static readonly List<Player> s_players = new List<Player>();
		static readonly List<Joystick> s_joysticks = new List<Joystick>();
		static Keyboard s_keyboard;
		static Mouse s_mouse;
		static int s_nextJoystickId;

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
		internal static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		public static PlayerHelper players { get { Init(); return PlayerHelper.s_instance; } }
		public static ControllerHelper controllers { get { Init(); return ControllerHelper.s_instance; } }
		public static MappingHelper mapping { get { Init(); return MappingHelper.s_instance; } }

		// Sets up on first use, as Rewired's input manager would at start; keeps an InputManager object ticking.
		static void Init()
		{
			if (!s_initialized)
			{
				s_initialized = true;
				s_keyboard = new Keyboard();
				s_mouse = new Mouse();
				s_players.AddRange(UserData.CreatePlayers());
				foreach (Player p in s_players)
				{
					if (UserData.StartsWithKeyboard(p)) p.controllers.AddController(s_keyboard, false);
					if (UserData.StartsWithMouse(p)) p.controllers.AddController(s_mouse, false);
				}
			}
			if (s_manager == null)
			{
				GameObject go = new GameObject("Rewired Input Manager");
				UnityEngine.Object.DontDestroyOnLoad(go);
				go.AddComponent<InputManager>();
			}
		}

		internal static void Register(InputManager manager) { if (s_manager == null) s_manager = manager; }
		internal static bool IsTicking(InputManager manager) { return manager == s_manager; }

		internal static void Tick()
		{
			s_keyboard.Sync();
			s_mouse.Sync();
			foreach (Joystick j in s_joysticks) j.Sync();
			InputMapper.Default.Tick();
		}

		internal static Joystick Connect(string name, Guid hardwareTypeGuid)
		{
			Init();
			Joystick j = new Joystick(s_nextJoystickId++, name, hardwareTypeGuid);
			s_joysticks.Add(j);
			ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j));
			return j;
		}

		internal static void Disconnect(Joystick joystick)
		{
			if (!s_joysticks.Contains(joystick)) return;
			ControllerStatusChangedEventArgs args = new ControllerStatusChangedEventArgs(joystick);
			ControllerPreDisconnectEvent?.Invoke(args);
			foreach (Player p in s_players) p.controllers.RemoveController(joystick);
			s_joysticks.Remove(joystick);
			joystick.isConnected = false;
			ControllerDisconnectedEvent?.Invoke(args);
		}

		public sealed class PlayerHelper
		{
			internal static readonly PlayerHelper s_instance = new PlayerHelper();

			public IList<Player> AllPlayers { get { return s_players.AsReadOnly(); } }
			public Player GetPlayer(string name) { return s_players.FirstOrDefault(p => p.name == name); }
		}

		public sealed class ControllerHelper
		{
			internal static readonly ControllerHelper s_instance = new ControllerHelper();

			public int joystickCount { get { return s_joysticks.Count; } }
			public IList<Joystick> Joysticks { get { return s_joysticks.AsReadOnly(); } }
			public IList<Controller> Controllers { get { return new List<Controller> { s_keyboard, s_mouse }.Concat(s_joysticks).ToList().AsReadOnly(); } }

			public Controller[] GetControllers(ControllerType controllerType) { return Controllers.Where(c => c.type == controllerType).ToArray(); }
			public Controller GetController(ControllerType controllerType, int controllerId) { return Controllers.FirstOrDefault(c => c.type == controllerType && c.id == controllerId); }
			public T GetController<T>(int controllerId) where T : Controller { return Controllers.OfType<T>().FirstOrDefault(c => c.id == controllerId); }

			public bool IsControllerAssigned(ControllerType controllerType, Controller controller)
			{
				return controller != null && controller.type == controllerType
					&& s_players.Any(p => p.id != UserData.SystemPlayerId && p.controllers.ContainsController(controller));
			}
		}

		public sealed class MappingHelper
		{
			internal static readonly MappingHelper s_instance = new MappingHelper();

			public IList<InputAction> Actions { get { return UserData.Actions; } }

			public InputAction GetAction(string actionName) { return UserData.Actions.FirstOrDefault(a => a.name == actionName); }
			public int GetActionId(string actionName) { InputAction a = GetAction(actionName); return a == null ? -1 : a.id; }

			public InputMapCategory GetMapCategory(int mapCategoryId) { return UserData.MapCategories.FirstOrDefault(c => c.id == mapCategoryId); }
			internal InputMapCategory GetMapCategory(string name) { return UserData.MapCategories.FirstOrDefault(c => c.name == name); }

			/// <summary>
			/// The controller type is ignored in both GetLayout overloads. This stub has one layout
			/// list for every controller type, whereas Rewired keeps separate layouts for
			/// joysticks, keyboards, mice and custom controllers.
			/// </summary>
			public InputLayout GetLayout(ControllerType controllerType, int layoutId) { return UserData.Layouts.FirstOrDefault(l => l.id == layoutId); }
			internal InputLayout GetLayout(ControllerType controllerType, string name) { return UserData.Layouts.FirstOrDefault(l => l.name == name); }
		}
	}

	// Rewired's scene object: it keeps the input ticking each frame (one per game; extra ones stay idle).
	public class InputManager : MonoBehaviour
	{
		void Awake() { ReInput.Register(this); }

		void Update()
		{
			if (ReInput.IsTicking(this)) ReInput.Tick();
		}
	}
}
