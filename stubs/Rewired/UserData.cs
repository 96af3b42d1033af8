// Stand-in for Rewired's input data (the editor's Rewired Input Manager settings): players, actions, map categories and default maps.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rewired
{
	internal static class UserData
	{
		internal const int SystemPlayerId = 9999999;
		const int Default = 0, SharedMenu = 1, UI = 2;

		internal static readonly ReadOnlyCollection<InputMapCategory> MapCategories = new List<InputMapCategory>
		{
			new InputMapCategory(Default, "Default", true),
			new InputMapCategory(SharedMenu, "SharedMenu", true),
			new InputMapCategory(UI, "UI", false),
		}.AsReadOnly();

		internal static readonly ReadOnlyCollection<InputLayout> Layouts = new List<InputLayout> { new InputLayout(0, "Default") }.AsReadOnly();

		// Axes carry the game's names for their two sides as descriptive names.
		static readonly (string name, string positive, string negative)[] s_axes =
		{
			("MoveHorizontal", "MoveRight", "MoveLeft"), ("MoveVertical", "MoveUp", "MoveDown"),
			("ViewHorizontal", null, null), ("ViewVertical", null, null),
			("Horizontal", "Right", "Left"), ("Vertical", "Up", "Down"),
			("HorizontalScroll", "ScrollRight", "ScrollLeft"), ("VerticalScroll", "ScrollUp", "ScrollDown"),
		};

		static readonly string[] s_buttons =
		{
			"Action", "Block", "Skill1", "Skill2", "Skill3", "QuickPanel1", "QuickPanel2", "QuickPanel3", "QuickPanel4",
			"DialogAnswer1", "DialogAnswer2", "DialogAnswer3", "Pause", "Inventory", "Character", "Map", "Dig", "Info",
			"Journal", "SocialMenu", "SocialMenu2", "Quests", "MoveToChestBackpack", "SellAll",
			"Submit", "Cancel", "TabLeft", "TabRight", "UIAction1", "UIAction2",
		};

		internal static readonly ReadOnlyCollection<InputAction> Actions = s_axes
			.Select((a, i) => new InputAction(i, a.name, InputActionType.Axis, a.positive, a.negative))
			.Concat(s_buttons.Select((b, i) => new InputAction(s_axes.Length + i, b, InputActionType.Button, null, null)))
			.ToList().AsReadOnly();

		struct Binding
		{
			public int category, element;
			public string action;
			public ControllerElementType type;
			public AxisRange range;
			public Pole pole;
		}

		static Binding K(int category, string action, KeyboardKeyCode key, Pole pole = Pole.Positive) { return B(category, action, (int)key, pole); }
		static Binding B(int category, string action, int element, Pole pole = Pole.Positive)
		{
			return new Binding { category = category, action = action, element = element, type = ControllerElementType.Button, range = AxisRange.Positive, pole = pole };
		}
		static Binding A(int category, string action, int element, AxisRange range = AxisRange.Full, Pole pole = Pole.Positive)
		{
			return new Binding { category = category, action = action, element = element, type = ControllerElementType.Axis, range = range, pole = pole };
		}

		static readonly Binding[] s_keyboard =
		{
			K(Default, "MoveHorizontal", KeyboardKeyCode.D), K(Default, "MoveHorizontal", KeyboardKeyCode.A, Pole.Negative),
			K(Default, "MoveVertical", KeyboardKeyCode.W), K(Default, "MoveVertical", KeyboardKeyCode.S, Pole.Negative),
			K(Default, "Action", KeyboardKeyCode.Space), K(Default, "Block", KeyboardKeyCode.LeftShift),
			K(Default, "Skill1", KeyboardKeyCode.Q), K(Default, "Skill2", KeyboardKeyCode.E), K(Default, "Skill3", KeyboardKeyCode.R),
			K(Default, "QuickPanel1", KeyboardKeyCode.Alpha1), K(Default, "QuickPanel2", KeyboardKeyCode.Alpha2),
			K(Default, "QuickPanel3", KeyboardKeyCode.Alpha3), K(Default, "QuickPanel4", KeyboardKeyCode.Alpha4),
			K(Default, "Map", KeyboardKeyCode.M), K(Default, "Dig", KeyboardKeyCode.F),
			K(Default, "SocialMenu", KeyboardKeyCode.T), K(Default, "SocialMenu2", KeyboardKeyCode.Y),
			K(SharedMenu, "Inventory", KeyboardKeyCode.I), K(SharedMenu, "Character", KeyboardKeyCode.C),
			K(SharedMenu, "Journal", KeyboardKeyCode.J), K(SharedMenu, "Quests", KeyboardKeyCode.L),
			K(UI, "Submit", KeyboardKeyCode.Return), K(UI, "Cancel", KeyboardKeyCode.Escape), K(UI, "Pause", KeyboardKeyCode.Escape),
			K(UI, "Horizontal", KeyboardKeyCode.RightArrow), K(UI, "Horizontal", KeyboardKeyCode.LeftArrow, Pole.Negative),
			K(UI, "Vertical", KeyboardKeyCode.UpArrow), K(UI, "Vertical", KeyboardKeyCode.DownArrow, Pole.Negative),
			K(UI, "TabLeft", KeyboardKeyCode.PageUp), K(UI, "TabRight", KeyboardKeyCode.PageDown),
			K(UI, "UIAction1", KeyboardKeyCode.X), K(UI, "UIAction2", KeyboardKeyCode.V), K(UI, "Info", KeyboardKeyCode.Tab),
			K(UI, "MoveToChestBackpack", KeyboardKeyCode.B), K(UI, "SellAll", KeyboardKeyCode.G),
			K(UI, "DialogAnswer1", KeyboardKeyCode.Alpha1), K(UI, "DialogAnswer2", KeyboardKeyCode.Alpha2), K(UI, "DialogAnswer3", KeyboardKeyCode.Alpha3),
		};

		static readonly Binding[] s_mouse =
		{
			B(Default, "Action", Mouse.LeftButton), B(Default, "Block", Mouse.RightButton),
			A(UI, "VerticalScroll", Mouse.Wheel),
		};

		static readonly Binding[] s_joystick =
		{
			A(Default, "MoveHorizontal", Joystick.LeftStickX), A(Default, "MoveVertical", Joystick.LeftStickY),
			A(Default, "ViewHorizontal", Joystick.RightStickX), A(Default, "ViewVertical", Joystick.RightStickY),
			B(Default, "Action", Joystick.A), B(Default, "Block", Joystick.RightShoulder),
			B(Default, "Skill1", Joystick.X), B(Default, "Skill2", Joystick.Y), B(Default, "Skill3", Joystick.B),
			B(Default, "QuickPanel1", Joystick.DPadUp), B(Default, "QuickPanel2", Joystick.DPadRight),
			B(Default, "QuickPanel3", Joystick.DPadDown), B(Default, "QuickPanel4", Joystick.DPadLeft),
			B(Default, "Map", Joystick.Back), B(Default, "Dig", Joystick.LeftShoulder),
			B(Default, "SocialMenu", Joystick.LeftStickButton), B(Default, "SocialMenu2", Joystick.RightStickButton),
			A(SharedMenu, "Inventory", Joystick.LeftTrigger, AxisRange.Positive), A(SharedMenu, "Character", Joystick.RightTrigger, AxisRange.Positive),
			B(UI, "Submit", Joystick.A), B(UI, "Cancel", Joystick.B), B(UI, "Pause", Joystick.Start),
			A(UI, "Horizontal", Joystick.LeftStickX), B(UI, "Horizontal", Joystick.DPadRight), B(UI, "Horizontal", Joystick.DPadLeft, Pole.Negative),
			A(UI, "Vertical", Joystick.LeftStickY), B(UI, "Vertical", Joystick.DPadUp), B(UI, "Vertical", Joystick.DPadDown, Pole.Negative),
			A(UI, "HorizontalScroll", Joystick.RightStickX), A(UI, "VerticalScroll", Joystick.RightStickY),
			B(UI, "TabLeft", Joystick.LeftShoulder), B(UI, "TabRight", Joystick.RightShoulder),
			B(UI, "UIAction1", Joystick.X), B(UI, "UIAction2", Joystick.Y), B(UI, "Info", Joystick.Back),
		};

		// Single player: keyboard, mouse and joysticks; the four couch players: joysticks only; the couch K&M player: keyboard and mouse.
		internal static IEnumerable<Player> CreatePlayers()
		{
			yield return new Player(0, "SinglePlayer", "Player");
			for (int i = 0; i < 4; i++) yield return new Player(1 + i, "CouchPlayer" + i, "Player " + (i + 1));
			yield return new Player(5, "CouchPlayerK&M", "Keyboard & Mouse Player");
			yield return new Player(SystemPlayerId, "SystemPlayer", "System");
		}

		/// <summary>
		/// In this stub, whether a player starts with the keyboard and mouse follows from its name,
		/// and the mouse always goes with the keyboard. Rewired instead reads each player's own
		/// keyboard and mouse start settings from the input data.
		/// </summary>
		internal static bool StartsWithKeyboard(Player p) { return !p.name.StartsWith("CouchPlayer") || p.name == "CouchPlayerK&M"; }
		internal static bool StartsWithMouse(Player p) { return StartsWithKeyboard(p); }

		internal static bool IsUserAssignable(int categoryId) { return MapCategories.Any(c => c.id == categoryId && c.userAssignable); }

		internal static List<ControllerMap> DefaultMaps(Player player, Controller controller)
		{
			List<ControllerMap> maps = new List<ControllerMap>();
			if (player.id == SystemPlayerId) return maps;
			Binding[] bindings = controller.type == ControllerType.Keyboard ? s_keyboard : controller.type == ControllerType.Mouse ? s_mouse : s_joystick;
			foreach (InputMapCategory category in MapCategories)
			{
				ControllerMap map = new ControllerMap(controller, category.id, 0);
				foreach (Binding b in bindings.Where(b => b.category == category.id))
					map.Add(new ActionElementMap(Actions.First(a => a.name == b.action).id, b.type, b.element, b.range, b.pole));
				if (map.AllMaps.Count > 0) maps.Add(map);
			}
			return maps;
		}
	}
}
