using UnityEngine;

namespace pellavel
{
	public static class GameTime
	{
		public static double gameTime { get; private set; }
		public static float gameDeltaTime { get; private set; }
		public static double realTime { get; private set; }
		public static float realDeltaTime { get; private set; }

		// once a frame: game time follows the scaled frame time, so it stops while the game is paused (timeScale 0)
		public static void Update()
		{
			gameDeltaTime = Time.deltaTime;
			gameTime += gameDeltaTime;
			realDeltaTime = Time.unscaledDeltaTime;
			realTime += realDeltaTime;
		}
	}
}
