using System.Collections.Generic;

namespace rpg.game
{
	// makes the generic collections that the JSON saves create exist on ahead-of-time compiled platforms
	public static class AotHelper
	{
		public static void EnsureList<T>()
		{
			new List<T>();
		}

		public static void EnsureDictionary<TKey, TValue>()
		{
			new Dictionary<TKey, TValue>();
		}
	}
}
