/*
 * Runs a state machine over an enum-like value, calling handler methods that reflection finds by
 * name on the owner. SetState checks the move against the allowed transitions, runs the old
 * state's leave handler, then switches state, resets stateTime and runs the new state's enter
 * handler. ManualUpdate, which the owner calls each tick, adds to stateTime and runs the update
 * handler. Handlers are looked up once per state and then cached.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace pellavel
{
	// each state S runs the owner's methods S_Enter(param), S_Update(dt, param) and S_Leave(param), when it has them
	public class StateMachine<T> where T : struct
	{
		class Handlers
		{
			public MethodInfo enter;
			public MethodInfo update;
			public MethodInfo leave;
		}

		const BindingFlags METHOD_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private readonly object m_owner;
		private readonly Dictionary<T, Handlers> m_handlers = new Dictionary<T, Handlers>();
		/// <summary>
		/// Explicit from and to pairs; m_fromAny maps a target to the sources it refuses, and
		/// m_toAny maps a source to the targets it refuses.
		/// </summary>
		private readonly HashSet<KeyValuePair<T, T>> m_transitions = new HashSet<KeyValuePair<T, T>>();
		private readonly Dictionary<T, HashSet<T>> m_fromAny = new Dictionary<T, HashSet<T>>();
		private readonly Dictionary<T, HashSet<T>> m_toAny = new Dictionary<T, HashSet<T>>();
		private object m_param;

		public T state { get; private set; }
		public float stateTime { get; private set; }

		public StateMachine(object owner, T initialState = default(T))
		{
			m_owner = owner;
			state = initialState;
		}

		public void AddTransition(T from, T to)
		{
			m_transitions.Add(new KeyValuePair<T, T>(from, to));
		}

		// any state may go to 'to', but those in 'except'
		public void AllowTransitionsFromAny(T to, T[] except = null)
		{
			m_fromAny[to] = new HashSet<T>(except ?? new T[0]);
		}

		// 'from' may go to any state, but those in 'except'
		public void AllowTransitionsToAny(T from, T[] except = null)
		{
			m_toAny[from] = new HashSet<T>(except ?? new T[0]);
		}

		/// <summary>
		/// Any one of three rules allows a move: a listed pair, a target open to all but its
		/// excepted sources, or a source open to all but its excepted targets. With
		/// AllowTransitionsFromAny(Dead, {Dead}), every state but Dead may go to Dead. A move to
		/// the current state also needs one of these rules.
		/// </summary>
		private bool CanSetState(T to)
		{
			HashSet<T> except;
			if (m_transitions.Contains(new KeyValuePair<T, T>(state, to)))
				return true;
			if (m_fromAny.TryGetValue(to, out except) && !except.Contains(state))
				return true;
			return m_toAny.TryGetValue(state, out except) && !except.Contains(to);
		}

		public void SetState(T to, object param = null)
		{
			// A move that no rule allows is dropped without an error.
			if (!CanSetState(to))
				return;

			// The leave handler gets the parameter its state was entered with, before that
			// parameter is replaced.
			Invoke(GetHandlers(state).leave, m_param);
			state = to;
			stateTime = 0f;
			m_param = param;
			Invoke(GetHandlers(to).enter, param);
		}

		public void ManualUpdate(float dt)
		{
			stateTime += dt;
			Invoke(GetHandlers(state).update, dt, m_param);
		}

		public P GetCurrentStateParam<P>() where P : class
		{
			return m_param as P;
		}

		public P GetCurrentStateParam<P>(T s) where P : class
		{
			return EqualityComparer<T>.Default.Equals(state, s) ? m_param as P : null;
		}

		private Handlers GetHandlers(T s)
		{
			Handlers h;
			if (!m_handlers.TryGetValue(s, out h))
			{
				var name = s.ToString();
				h = new Handlers {
					enter = FindMethod(name + "_Enter"),
					update = FindMethod(name + "_Update"),
					leave = FindMethod(name + "_Leave"),
				};
				m_handlers[s] = h;
			}
			return h;
		}

		// the owner's class or a base class of it
		private MethodInfo FindMethod(string name)
		{
			for (var type = m_owner.GetType(); type != null; type = type.BaseType)
			{
				// Looking up DeclaredOnly on each type in turn also finds private methods of base
				// classes, which a single lookup on the derived type would miss.
				var method = type.GetMethod(name, METHOD_FLAGS | BindingFlags.DeclaredOnly);
				if (method != null)
					return method;
			}
			return null;
		}

		private void Invoke(MethodInfo method, params object[] args)
		{
			if (method == null)
				return;
			try
			{
				// The argument count must match the handler's parameters. An exception thrown by
				// the handler is rethrown as itself, with its stack trace kept, rather than
				// wrapped in TargetInvocationException.
				method.Invoke(m_owner, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}
}
