/*
 * Loads assets from Resources and logs an error when none is found, unless silent is set; the
 * Create methods instantiate a loaded prefab and give null when the load fails.
 */
using UnityEngine;

namespace pellavel.unity
{
	public static class ResourceHelper
	{
		public static T Load<T>(string path, bool silent = false) where T : Object
		{
			T result = Resources.Load<T>(path);
			if (result == null && !silent)
				LOG.Error("ResourceHelper.Load: no ", typeof(T).Name, " at '", path, "'");
			return result;
		}

		public static T Create<T>(string path) where T : Object
		{
			// Create never passes silent, so a missing prefab is always logged.
			T prefab = Load<T>(path);
			return prefab ? Object.Instantiate(prefab) : null;
		}

		public static T Create<T>(string path, Vector3 position, Quaternion rotation) where T : Object
		{
			T prefab = Load<T>(path);
			return prefab ? Object.Instantiate(prefab, position, rotation) : null;
		}
	}
}
