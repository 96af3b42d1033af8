// Stand-in for Unity's player loop: lifecycle messages, the frame, coroutines, Invoke, deferred destruction and scene switching.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	// The host's handle on the loop: Step runs one frame; Quit and Pause send the application messages.
	public static class EngineLoop
	{
		public static float deltaStep { get; set; } = 1f / 30f;
		public static bool quitRequested { get; internal set; }
		static bool s_quitSent;

		public static void Step() { Runtime.Frame(deltaStep); if (quitRequested) Quit(); }
		public static void Run(int frames) { for (int i = 0; i < frames && !quitRequested; i++) Step(); }
		public static void Pause(bool pause) { Runtime.Broadcast("OnApplicationPause", pause); }
		public static void Quit()
		{
			quitRequested = true;
			if (s_quitSent) return;
			s_quitSent = true;
			Runtime.Broadcast("OnApplicationQuit", null);
		}
		// Forgets every object and starts anew (for tests that start the game more than once in one process).
		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_all.ToArray()) if (go && go.transform.parent == null) go.DestroyNow();
			GameObject.s_all.Clear();
			Runtime.Clear();
			Time.Reset();
			Resources.ClearPrefabs();
			UnityEngine.AI.NavMesh.s_active.Clear();
			UnityEngine.AI.NavMesh.s_surfaces = null;
			Input.ResetAll();
			SceneManager.Reset();
			quitRequested = s_quitSent = false;
		}
	}

	internal static class Runtime
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<(Object obj, float time)> s_destroy = new List<(Object, float)>();

		class InvokeEntry { public MonoBehaviour owner; public string method; public float time, repeat; }

		internal static void Clear() { Triggers.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroy.Clear(); s_fixedTime = 0; }

		static MethodInfo Find(Type type, string name)
		{
			if (s_methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(Flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
			return s_methods[(type, name)] = m;
		}

		internal static object Call(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null) return null;
			try
			{
				return m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException, mb); }
			catch (Exception e) { Debug.LogException(e, mb); }
			return null;
		}

		internal static bool Send(MonoBehaviour mb, string name, object arg)
		{
			if (Find(mb.GetType(), name) == null) return false;
			object r = Call(mb, name, arg);
			if (r is IEnumerator routine && name != "Awake" && name != "OnEnable" && name != "OnDisable" && name != "OnDestroy")
				StartCoroutine(mb, routine, name);
			return true;
		}

		internal static void Broadcast(string name, object arg)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Object.Alive(mb) && mb.gameObject.activeInHierarchy) Send(mb, name, arg);
		}

		internal static void Awaken(Component c)
		{
			if (!(c is MonoBehaviour mb) || mb.m_awoken) return;
			mb.m_awoken = true;
			s_behaviours.Add(mb);
			Send(mb, "Awake", null);
			if (Object.Alive(mb) && mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable", null);
		}

		internal static void Activate(GameObject go)
		{
			foreach (GameObject g in go.SelfAndDescendants(false).ToArray())
				foreach (Component c in g.m_components.ToArray())
					if (c is MonoBehaviour mb && Object.Alive(mb) && g.activeInHierarchy)
					{
						if (!mb.m_awoken) Awaken(mb);
						else if (mb.enabled) Send(mb, "OnEnable", null);
					}
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (GameObject g in go.SelfAndDescendants(false).ToArray())
				foreach (Component c in g.m_components.ToArray())
					if (c is MonoBehaviour mb && Object.Alive(mb) && mb.m_awoken)
					{
						s_coroutines.RemoveAll(co => co.m_owner == mb);
						if (mb.enabled) Send(mb, "OnDisable", null);
					}
		}

		internal static void DestroyComponent(Component c)
		{
			// Destroying a Transform on its own does nothing and logs nothing here, while Unity
			// logs an error that a Transform can't be destroyed.
			if (!Object.Alive(c) || c is Transform && !c.gameObject.m_destroying) return;
			if (c is MonoBehaviour mb && mb.m_awoken)
			{
				if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.gameObject.m_destroying) Send(mb, "OnDisable", null);
				Send(mb, "OnDestroy", null);
				s_coroutines.RemoveAll(co => co.m_owner == mb);
				s_invokes.RemoveAll(i => i.owner == mb);
				s_behaviours.Remove(mb);
			}
			c.m_destroyed = true;
			c.gameObject?.m_components.Remove(c);
		}

		internal static void ScheduleDestroy(Object obj, float t) { s_destroy.Add((obj, Time.time + t)); }

		static void RunDestroys()
		{
			foreach (var d in s_destroy.ToArray())
			{
				if (d.time > Time.time) continue;
				s_destroy.Remove(d);
				if (!Object.Alive(d.obj)) continue;
				d.obj.DestroyNow();
			}
		}

		// ---- coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			Coroutine co = new Coroutine { m_owner = owner, m_root = routine, m_methodName = methodName };
			co.m_stack.Push(routine);
			s_coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine co in s_coroutines.Where(c => c.m_owner == owner && match(c)).ToArray()) Finish(co);
		}
		static void Finish(Coroutine co) { co.m_done = true; s_coroutines.Remove(co); }

		static void Advance(Coroutine co)
		{
			while (!co.m_done)
			{
				IEnumerator top = co.m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, co.m_owner); Finish(co); return; }
				if (co.m_done) return;
				if (!more)
				{
					co.m_stack.Pop();
					if (co.m_stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator nested) { co.m_stack.Push(nested); continue; }
				co.m_wait = cur;
				co.m_waitFrame = Time.frameCount;
				co.m_waitTime = Time.time;
				co.m_waitRealtime = Time.realtimeSinceStartup;
				return;
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.m_wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			switch (w)
			{
				case WaitForSeconds s: return Time.time - co.m_waitTime >= s.m_seconds;
				case WaitForSecondsRealtime r: return Time.realtimeSinceStartup - co.m_waitRealtime >= r.waitTime;
				case CustomYieldInstruction c: return !c.keepWaiting;
				case Coroutine other: return other.m_done;
				case AsyncOperation op: return op.isDone;
				default: return Time.frameCount > co.m_waitFrame;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done || !Object.Alive(co.m_owner)) { s_coroutines.Remove(co); continue; }
				if (Ready(co, endOfFrame)) Advance(co);
			}
		}

		// ---- Invoke
		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeat = repeat });
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry i in s_invokes.ToArray())
			{
				if (!Object.Alive(i.owner)) { s_invokes.Remove(i); continue; }
				if (i.time > Time.time || !s_invokes.Contains(i)) continue;
				if (i.repeat > 0f) i.time += i.repeat; else s_invokes.Remove(i);
				Call(i.owner, i.method, null);
			}
		}

		// ---- the frame
		static void ForEachActive(Action<MonoBehaviour> action)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (mb.isActiveAndEnabled) action(mb);
		}

		// the game time the fixed steps have reached: as many run in a frame as fit in its time
		static float s_fixedTime;

		internal static void Frame(float step)
		{
			Time.Advance(step);
			ForEachActive(mb => { if (!mb.m_started) { mb.m_started = true; Send(mb, "Start", null); } });
			// As many fixed steps run as the frame's time holds, with no cap, while Unity limits
			// the time counted in one frame by Time.maximumDeltaTime.
			for (; s_fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f; s_fixedTime += Time.fixedDeltaTime)
			{
				ForEachActive(mb => { if (mb.m_started) Send(mb, "FixedUpdate", null); });
				Rigidbody.Move(Time.fixedDeltaTime);
			}
			Triggers.Update();
			ForEachActive(mb => { if (mb.m_started) Send(mb, "Update", null); });
			RunInvokes();
			RunCoroutines(false);
			Animator.Evaluate();
			ForEachActive(mb => { if (mb.m_started) Send(mb, "LateUpdate", null); });
			RunCoroutines(true);
			RunDestroys();
			SceneManager.EndOfFrame();
		}
	}
}
