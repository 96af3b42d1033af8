// Stand-in for Rewired's enums (Rewired): controller, element and action kinds.
namespace Rewired
{
	public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2 }
	public enum ControllerElementType { Axis = 0, Button = 1, CompoundElement = 2 }
	public enum CompoundControllerElementType { None = -1, Axis2D = 0, Hat = 1 }
	public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
	public enum Pole { Positive = 0, Negative = 1 }
	public enum InputActionType { Axis = 0, Button = 1 }

	/// <summary>
	/// Fewer keys than Rewired's KeyboardKeyCode, with no keypad or punctuation keys, so the stub
	/// keyboard lacks those elements.
	/// </summary>
	internal enum KeyboardKeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand, LeftCommand,
	}
}
