// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent lists of listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	public abstract class UnityEventBase
	{
		public virtual void RemoveAllListeners() { }
	}

	[Serializable]
	public abstract class UnityEventBase<TDelegate> : UnityEventBase where TDelegate : Delegate
	{
		protected readonly List<TDelegate> m_listeners = new List<TDelegate>();
		public void AddListener(TDelegate call) { m_listeners.Add(call); }
		public override void RemoveAllListeners() { m_listeners.Clear(); }
		protected TDelegate[] Listeners() { return m_listeners.ToArray(); }
	}

	[Serializable] public class UnityEvent : UnityEventBase<UnityAction> { public void Invoke() { foreach (var l in Listeners()) l(); } }
	[Serializable] public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>> { public void Invoke(T0 a) { foreach (var l in Listeners()) l(a); } }
	[Serializable] public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>> { public void Invoke(T0 a, T1 b) { foreach (var l in Listeners()) l(a, b); } }
	[Serializable] public class UnityEvent<T0, T1, T2> : UnityEventBase<UnityAction<T0, T1, T2>> { public void Invoke(T0 a, T1 b, T2 c) { foreach (var l in Listeners()) l(a, b, c); } }
	[Serializable] public class UnityEvent<T0, T1, T2, T3> : UnityEventBase<UnityAction<T0, T1, T2, T3>> { public void Invoke(T0 a, T1 b, T2 c, T3 d) { foreach (var l in Listeners()) l(a, b, c, d); } }
}
