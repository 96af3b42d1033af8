// Stand-in for Unity's Time: a fixed step a frame, set by the host; realtime follows the unscaled frames.
namespace UnityEngine
{
	public static class Time
	{
		static float s_levelLoadTime;

		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		internal static float time { get; private set; }
		internal static float unscaledTime { get; private set; }
		/// <summary>
		/// Moves only by Advance steps here; Unity reads the real clock, which also moves
		/// mid-frame.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }

		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			unscaledTime += step;
			deltaTime = step * timeScale;
			time += deltaTime;
		}
		internal static void LevelLoaded() { s_levelLoadTime = time; }
		internal static void Reset() { timeScale = 1f; deltaTime = unscaledDeltaTime = time = unscaledTime = s_levelLoadTime = 0f; frameCount = 0; }
	}
}
