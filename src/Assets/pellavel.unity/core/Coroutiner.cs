/*
 * Runs coroutines on one hidden component, which is created on first use on a new GameObject kept
 * across scene loads, so static code can start coroutines and delayed actions without a
 * MonoBehaviour of its own.
 */
using System;
using System.Collections;
using UnityEngine;

namespace pellavel.unity
{
	public class Coroutiner : MonoBehaviour
	{
		private static Coroutiner m_instance;

		private static MonoBehaviour instance
		{
			get
			{
				// Unity's null check also catches a destroyed instance, which is then created
				// again.
				if (!m_instance)
				{
					var go = new GameObject("@coroutiner");
					DontDestroyOnLoad(go);
					m_instance = go.AddComponent<Coroutiner>();
				}
				return m_instance;
			}
		}

		public static new Coroutine StartCoroutine(IEnumerator routine)
		{
			return instance.StartCoroutine(routine);
		}

		public static Coroutine RunInSeconds(Action action, float seconds)
		{
			return instance.StartCoroutine(RunInSecondsInt(action, seconds));
		}

		private static IEnumerator RunInSecondsInt(Action action, float seconds)
		{
			yield return new WaitForSeconds(seconds);
			action();
		}
	}
}
