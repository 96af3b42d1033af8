// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent lists of listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		public virtual void RemoveAllListeners() { }
	}

	[Serializable]
	public abstract class UnityEventBase<TDelegate> : UnityEventBase where TDelegate : Delegate
	{
		/// <summary>
		/// Listeners can only be added or all cleared here; Unity's UnityEvent also has
		/// RemoveListener and persistent listeners.
		/// </summary>
		protected readonly List<TDelegate> m_listeners = new List<TDelegate>();
		public void AddListener(TDelegate call) { m_listeners.Add(call); }
		public override void RemoveAllListeners() { m_listeners.Clear(); }
		protected TDelegate[] Listeners() { return m_listeners.ToArray(); }
	}

	[Serializable] public class UnityEvent : UnityEventBase<UnityAction> { public void Invoke() { foreach (var l in Listeners()) l(); } }
	[Serializable] public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>> { public void Invoke(T0 a) { foreach (var l in Listeners()) l(a); } }
}
