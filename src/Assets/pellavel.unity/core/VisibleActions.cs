/*
 * Raises onVisibleChanged with true or false when Unity reports that this object's renderer has
 * become visible or invisible to a camera.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace pellavel.unity
{
	public class VisibleActions : MonoBehaviour
	{
		public event Action<bool> onVisibleChanged;

		

		protected virtual void OnBecameVisible()
		{
			if (onVisibleChanged != null)
				onVisibleChanged(true);
		}

		protected virtual void OnBecameInvisible()
		{
			if (onVisibleChanged != null)
				onVisibleChanged(false);
		}
	}
}
