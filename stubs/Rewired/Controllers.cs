// Stand-in for Rewired's controllers (Rewired): devices as sets of elements; keyboard and mouse read Unity's Input, a gamepad what a test holds on it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public class ControllerElementIdentifier
	{
		internal ControllerElementIdentifier(int id, string name, ControllerElementType elementType)
		{
			this.id = id;
			this.name = name;
			this.elementType = elementType;
		}

		public int id { get; private set; }
		public string name { get; private set; }
		public ControllerElementType elementType { get; private set; }
		public CompoundControllerElementType compoundElementType { get { return CompoundControllerElementType.None; } }
	}

	public abstract class Controller
	{
		const float ButtonThreshold = 0.5f;

		readonly ControllerElementIdentifier[] m_elements;
		readonly float[] m_set, m_value, m_prev, m_downTime;
		int m_frame = -1;
		internal float lastActiveTime = -1f;

		internal Controller(int id, ControllerType type, string name, ControllerElementIdentifier[] elements)
		{
			this.id = id;
			this.type = type;
			this.name = name;
			hardwareName = name;
			hardwareIdentifier = name;
			tag = "";
			m_elements = elements;
			m_set = new float[elements.Length];
			m_value = new float[elements.Length];
			m_prev = new float[elements.Length];
			m_downTime = new float[elements.Length];
			ElementIdentifiers = new ReadOnlyCollection<ControllerElementIdentifier>(elements);
		}

		public int id { get; internal set; }
		public ControllerType type { get; private set; }
		public string name { get; private set; }
		public string tag { get; set; }
		public string hardwareName { get; private set; }
		public string hardwareIdentifier { get; private set; }
		public Guid deviceInstanceGuid { get; internal set; }
		public Guid hardwareTypeGuid { get; internal set; }
		internal bool isConnected { get; set; } = true;
		public string mapTypeString { get { return type + "Map"; } }
		public int buttonCount { get { return m_elements.Count(e => e.elementType == ControllerElementType.Button); } }
		public int elementCount { get { return m_elements.Length; } }
		/// <summary>
		/// Always 0 here; Rewired reports the templates a recognized gamepad implements, such as
		/// its gamepad template.
		/// </summary>
		public int templateCount { get { return 0; } }
		public IList<ControllerElementIdentifier> ElementIdentifiers { get; private set; }

		public bool GetAnyButtonDown()
		{
			Sync();
			for (int i = 0; i < m_elements.Length; i++)
				if (m_elements[i].elementType == ControllerElementType.Button && m_value[i] > ButtonThreshold && m_prev[i] <= ButtonThreshold)
					return true;
			return false;
		}

		internal int IndexOf(int elementId) { return Array.FindIndex(m_elements, e => e.id == elementId); }
		internal ControllerElementIdentifier GetElement(int elementId) { int i = IndexOf(elementId); return i < 0 ? null : m_elements[i]; }

		// The element's value this frame (or the frame before), calibrated for axes; buttons read 0 or 1.
		internal float GetValue(int elementId, bool prev)
		{
			int i = IndexOf(elementId);
			if (i < 0) return 0f;
			Sync();
			return Calibrate(i, prev ? m_prev[i] : m_value[i]);
		}

		internal bool IsButtonPressed(int elementId, bool prev) { return GetValue(elementId, prev) > ButtonThreshold; }

		// How long the element has been held, 0 when it is not.
		internal float HeldFor(int elementId)
		{
			int i = IndexOf(elementId);
			if (i < 0) return 0f;
			Sync();
			return m_value[i] != 0f ? Time.unscaledTime - m_downTime[i] : 0f;
		}

		internal virtual float Calibrate(int elementIndex, float value) { return value; }
		/// <summary>
		/// The base gives 0, and Joystick does not override it, so a gamepad here reads only what
		/// Set holds on it and never real hardware as Rewired does.
		/// </summary>
		internal virtual float ReadDevice(int elementId) { return 0f; }

		// What a test holds on the element; seen from the next frame on.
		internal void Set(int elementId, float value)
		{
			int i = IndexOf(elementId);
			if (i < 0) throw new ArgumentException("No element " + elementId + " on " + name);
			Sync();
			m_set[i] = m_elements[i].elementType == ControllerElementType.Button ? (value > ButtonThreshold ? 1f : 0f) : Mathf.Clamp(value, -1f, 1f);
		}

		/// <summary>
		/// Values move on only when something reads or sets this controller in a new frame, not
		/// every frame as Rewired updates them, so m_prev holds the last frame that was read, and
		/// lastActiveTime changes only on such reads; a frame skipped by all readers hides a
		/// press-and-release that happened in it.
		/// </summary>
		internal void Sync()
		{
			int frame = Time.frameCount;
			if (frame == m_frame) return;
			m_frame = frame;
			for (int i = 0; i < m_set.Length; i++)
			{
				m_prev[i] = m_value[i];
				m_value[i] = m_set[i] != 0f ? m_set[i] : ReadDevice(m_elements[i].id);
				if (m_value[i] != 0f && m_value[i] != m_prev[i]) lastActiveTime = Time.unscaledTime;
				if (m_value[i] != 0f && m_prev[i] == 0f) m_downTime[i] = Time.unscaledTime;
			}
		}

		internal static ControllerElementIdentifier Button(int id, string name) { return new ControllerElementIdentifier(id, name, ControllerElementType.Button); }
		internal static ControllerElementIdentifier Axis(int id, string name) { return new ControllerElementIdentifier(id, name, ControllerElementType.Axis); }
	}

	public class AxisCalibration
	{
		readonly float m_defaultDeadZone;

		internal AxisCalibration(float deadZone) { m_defaultDeadZone = this.deadZone = deadZone; }

		public float deadZone { get; set; }

		internal void Reset() { deadZone = m_defaultDeadZone; }

		/// <summary>
		/// Only the dead zone is applied, with the rest rescaled to 0..1 (0.55 with dead zone 0.1
		/// gives 0.45 / 0.9 = 0.5); Rewired's calibration also has sensitivity and inversion, which
		/// this stub lacks.
		/// </summary>
		internal float Apply(float value)
		{
			float a = Mathf.Abs(value);
			if (a <= deadZone) return 0f;
			return Mathf.Sign(value) * Mathf.Min(1f, (a - deadZone) / (1f - deadZone));
		}
	}

	public class CalibrationMap
	{
		readonly AxisCalibration[] m_axes;

		internal CalibrationMap(AxisCalibration[] axes) { m_axes = axes; }

		public AxisCalibration GetAxis(int index) { return index >= 0 && index < m_axes.Length ? m_axes[index] : null; }
		public void Reset() { foreach (AxisCalibration a in m_axes) a.Reset(); }
	}

	public abstract class ControllerWithAxes : Controller
	{
		readonly int[] m_axisIds;

		internal ControllerWithAxes(int id, ControllerType type, string name, ControllerElementIdentifier[] elements, float deadZone)
			: base(id, type, name, elements)
		{
			m_axisIds = elements.Where(e => e.elementType == ControllerElementType.Axis).Select(e => e.id).ToArray();
			calibrationMap = new CalibrationMap(m_axisIds.Select(_ => new AxisCalibration(deadZone)).ToArray());
		}

		public CalibrationMap calibrationMap { get; private set; }

		public int GetAxisIndexById(int elementIdentifierId) { return Array.IndexOf(m_axisIds, elementIdentifierId); }

		internal override float Calibrate(int elementIndex, float value)
		{
			int axis = GetAxisIndexById(ElementIdentifiers[elementIndex].id);
			return axis < 0 ? value : calibrationMap.GetAxis(axis).Apply(value);
		}
	}

	internal sealed class Keyboard : Controller
	{
		internal Keyboard() : base(0, ControllerType.Keyboard, "Keyboard", Keys()) { }

		// Rewired's key codes are Unity's.
		internal override float ReadDevice(int elementId) { return Input.GetKey((KeyCode)elementId) ? 1f : 0f; }

		static ControllerElementIdentifier[] Keys()
		{
			return Enum.GetValues(typeof(KeyboardKeyCode)).Cast<KeyboardKeyCode>().Where(k => k != KeyboardKeyCode.None)
				.Select(k => Button((int)k, KeyName(k))).ToArray();
		}

		static string KeyName(KeyboardKeyCode key)
		{
			string s = key.ToString();
			if (s.StartsWith("Alpha")) return s.Substring(5);
			string r = "";
			foreach (char c in s) r += (r.Length > 0 && char.IsUpper(c) ? " " : "") + c;
			return r;
		}
	}

	internal sealed class Mouse : ControllerWithAxes
	{
		internal const int Horizontal = 0, Vertical = 1, Wheel = 2, LeftButton = 3, RightButton = 4, MiddleButton = 5;

		internal Mouse() : base(0, ControllerType.Mouse, "Mouse", new[]
		{
			Axis(Horizontal, "Mouse Horizontal"), Axis(Vertical, "Mouse Vertical"), Axis(Wheel, "Mouse Wheel"),
			Button(LeftButton, "Left Mouse Button"), Button(RightButton, "Right Mouse Button"), Button(MiddleButton, "Mouse Button 3"),
		}, 0f) { }

		internal override float ReadDevice(int elementId)
		{
			switch (elementId)
			{
				case Horizontal: return Input.GetAxis("Mouse X");
				case Vertical: return Input.GetAxis("Mouse Y");
				case Wheel: return Input.GetAxis("Mouse ScrollWheel");
				default: return Input.GetMouseButton(elementId - LeftButton) ? 1f : 0f;
			}
		}
	}

	// A gamepad laid out as Rewired's gamepad template: two sticks, two triggers, face buttons, shoulders, d-pad.
	public sealed class Joystick : ControllerWithAxes
	{
		internal const int LeftStickX = 0, LeftStickY = 1, RightStickX = 2, RightStickY = 3, LeftTrigger = 4, RightTrigger = 5,
			A = 6, B = 7, X = 8, Y = 9, LeftShoulder = 10, RightShoulder = 11, Back = 12, Start = 13,
			LeftStickButton = 14, RightStickButton = 15, DPadUp = 16, DPadRight = 17, DPadDown = 18, DPadLeft = 19;
		internal const float DefaultDeadZone = 0.1f;

		internal Joystick(int id, string name, Guid hardwareTypeGuid) : base(id, ControllerType.Joystick, name, new[]
		{
			Axis(LeftStickX, "Left Stick X"), Axis(LeftStickY, "Left Stick Y"), Axis(RightStickX, "Right Stick X"), Axis(RightStickY, "Right Stick Y"),
			Axis(LeftTrigger, "Left Trigger"), Axis(RightTrigger, "Right Trigger"),
			Button(A, "A"), Button(B, "B"), Button(X, "X"), Button(Y, "Y"),
			Button(LeftShoulder, "Left Shoulder"), Button(RightShoulder, "Right Shoulder"), Button(Back, "Back"), Button(Start, "Start"),
			Button(LeftStickButton, "Left Stick Button"), Button(RightStickButton, "Right Stick Button"),
			Button(DPadUp, "D-Pad Up"), Button(DPadRight, "D-Pad Right"), Button(DPadDown, "D-Pad Down"), Button(DPadLeft, "D-Pad Left"),
		}, DefaultDeadZone)
		{
			deviceInstanceGuid = Guid.NewGuid();
			this.hardwareTypeGuid = hardwareTypeGuid;
		}
	}

	public class ControllerStatusChangedEventArgs : EventArgs
	{
		internal ControllerStatusChangedEventArgs(Controller controller) { this.controller = controller; }

		public Controller controller { get; private set; }
		public int controllerId { get { return controller.id; } }
		public ControllerType controllerType { get { return controller.type; } }
	}
}
