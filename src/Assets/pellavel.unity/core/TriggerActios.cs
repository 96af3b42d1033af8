/*
 * Relays physics trigger callbacks both to C# events and to UnityEvents set in the inspector;
 * TriggerDetector also keeps the list of GameObjects currently inside the trigger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace pellavel.unity
{
	public class TriggerActions : MonoBehaviour
	{
		public event Action<Collider> onEnterActions;
		public event Action<Collider> onStayActions;
		public event Action<Collider> onExitActions;
		
		[SerializeField] private UnityEvent _OnTriggerActions = null;

		[SerializeField] private UnityEvent _OffTriggerActions = null;

		/// <summary>
		/// Code subscribers run before the inspector actions. Stay has no inspector counterpart.
		/// </summary>
		protected virtual void OnTriggerEnter(Collider c)
		{
			if (onEnterActions != null)
				onEnterActions(c);
			_OnTriggerActions.Invoke();
		}

		protected virtual void OnTriggerStay(Collider c)
		{
			if (onStayActions != null)
				onStayActions(c);
		}
	
		protected virtual void OnTriggerExit(Collider c)
		{
			if (onExitActions != null)
				onExitActions(c);
			_OffTriggerActions.Invoke();
		}
	}
	
	public class TriggerDetector : TriggerActions
	{
		public List<GameObject> triggedGameObjects => m_gameObjects;
		public int triggedGameObjectCount => m_gameObjects.Count;
		
		/// <summary>
		/// Holds each GameObject once even when several of its colliders enter, and the first exit
		/// of any of them removes it. The public getter hands out this same list, not a copy.
		/// </summary>
		private List<GameObject> m_gameObjects = new List<GameObject>();
                                                         
		protected override void OnTriggerEnter(Collider c)
		{
			var g = c.gameObject;
			if (!m_gameObjects.Contains(g))
				m_gameObjects.Add(g);
			
			base.OnTriggerEnter(c);
		}

		protected override void OnTriggerExit(Collider c)
		{
			var g = c.gameObject;
			var index = m_gameObjects.IndexOf(g);
			if (index != -1)
				m_gameObjects.RemoveAt(index);
			
			base.OnTriggerExit(c);
		}
	}
}
