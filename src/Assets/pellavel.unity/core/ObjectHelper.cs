/*
 * Extensions that destroy a component's whole GameObject rather than the component alone and skip
 * null or destroyed objects, plus a recursive search for a child by name and recursive activation
 * of a hierarchy.
 */
using UnityEngine;

namespace pellavel.unity
{
	public static class ObjectHelper
	{
		public static void Destroy(this Object obj)
		{
			if (obj)
				Object.Destroy(obj is Component ? ((Component)obj).gameObject : obj);
		}

		public static void Destroy(this Object obj, float delay)
		{
			if (obj)
				Object.Destroy(obj is Component ? ((Component)obj).gameObject : obj, delay);
		}

		public static void DestroyImmediate(this Object obj)
		{
			if (obj)
				Object.DestroyImmediate(obj is Component ? ((Component)obj).gameObject : obj);
		}

		public static GameObject GetChildByName(string name, GameObject parent)
		{
			if (!parent)
				return null;
			// The search is depth-first: a child's descendants are searched before its next
			// sibling, so the first match in that order wins.
			foreach (Transform child in parent.transform)
			{
				if (child.name == name)
					return child.gameObject;
				var found = GetChildByName(name, child.gameObject);
				if (found)
					return found;
			}
			return null;
		}

		public static void SetActiveWithChildren(GameObject go, bool active)
		{
			if (!go)
				return;
			foreach (Transform child in go.transform)
				SetActiveWithChildren(child.gameObject, active);
			go.SetActive(active);
		}
	}
}
