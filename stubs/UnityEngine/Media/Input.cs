// Stand-in for Unity's Input (UnityEngine): nothing is pressed unless a test presses it (Input.SetKey, SetMouseButton, SetAxis, SetMousePosition).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		class Key
		{
			public bool down, before;
			public int frame;

			public bool Now => Time.frameCount >= frame ? down : before;
		}

		static readonly Dictionary<KeyCode, Key> s_keys = new Dictionary<KeyCode, Key>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; private set; }

		// Test API: press or release a key. As Unity reads input when a frame starts, the change is seen from the next
		// frame on, and GetKeyDown/GetKeyUp answer true during that frame only.
		public static void SetKey(KeyCode key, bool down)
		{
			if (!s_keys.TryGetValue(key, out var k))
				s_keys[key] = k = new Key();
			k.before = k.Now;
			k.down = down;
			k.frame = Time.frameCount + 1;
		}

		public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
		public static void SetMousePosition(Vector3 position) => mousePosition = position;
		public static void SetAxis(string axisName, float value) => s_axes[axisName] = value;

		// Test API: everything released, axes at rest.
		internal static void ResetAll()
		{
			s_keys.Clear();
			s_axes.Clear();
			mousePosition = default;
		}

		static bool Held(KeyCode key) => s_keys.TryGetValue(key, out var k) && k.Now;
		static bool Changed(KeyCode key, bool down) => s_keys.TryGetValue(key, out var k) && Time.frameCount == k.frame && k.down == down && k.before != down;

		internal static bool GetKey(KeyCode key) => Held(key);
		public static bool GetKeyDown(KeyCode key) => Changed(key, true);

		public static bool GetMouseButton(int button) => Held(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => Changed(KeyCode.Mouse0 + button, true);
		public static bool GetMouseButtonUp(int button) => Changed(KeyCode.Mouse0 + button, false);

		public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out var v) ? v : 0;
	}
}
