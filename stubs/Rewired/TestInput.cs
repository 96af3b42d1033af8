// The stand-in's own test hooks (no Rewired counterpart): plug in gamepads and hold their buttons and sticks. Keys and mouse go through UnityEngine.Input's test API.
using System;

namespace Rewired
{
	public static class TestInput
	{
		// Plugs in a gamepad: ReInput.ControllerConnectedEvent fires; no player gets it until the game assigns it.
		public static Joystick ConnectJoystick(string name = "Gamepad", Guid hardwareTypeGuid = default) { return ReInput.Connect(name, hardwareTypeGuid); }
		public static void DisconnectJoystick(Joystick joystick) { ReInput.Disconnect(joystick); }

		// Holds (or lets go of) a gamepad button or axis from the next frame on, until changed.
		public static void SetButton(Controller controller, string elementName, bool down) { controller.Set(ElementId(controller, elementName), down ? 1f : 0f); }
		public static void SetAxis(Controller controller, string elementName, float value) { controller.Set(ElementId(controller, elementName), value); }

		static int ElementId(Controller controller, string elementName)
		{
			foreach (ControllerElementIdentifier e in controller.ElementIdentifiers)
				if (e.name == elementName) return e.id;
			throw new ArgumentException("No element '" + elementName + "' on " + controller.name);
		}
	}
}
