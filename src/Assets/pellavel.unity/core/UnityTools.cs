/*
 * Builds a slash-separated hierarchy path for an object and collects every component of a type
 * across the active scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace pellavel.unity
{
	public static class UnityTools
	{
		/// <summary>
		/// Prepends parent names to build a path such as "Root/Child/Leaf"; an object that is
		/// neither a Component nor a GameObject gives just its own name.
		/// </summary>
		public static string GetFullObjectPathName(Object obj)
		{
			var t = obj as Component ? (obj as Component).transform : obj as GameObject ? (obj as GameObject).transform : null;
			if (!t)
				return obj.name;
			var result = t.name;
			while (t.parent)
			{
				var p = t.parent;
				result = p.name + "/" + result;
				t = p;
			}
			return result;
		}

		/// <summary>
		/// Includes inactive objects and searches each full hierarchy, but only in the active
		/// scene.
		/// </summary>
		public static T[] GetAllObjects<T>() where T : Behaviour
		{
			var result = new List<T>(); 
			foreach (var go in SceneManager.GetActiveScene().GetRootGameObjects())
			{
				result.AddRange(go.GetComponentsInChildren<T>(true));
			}
			return result.ToArray();
		}
	}
}
