// Stand-in for Behavior Designer's Behavior (BehaviorDesigner.Runtime): the component that runs a tree, holds its variables and events.
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime {
	public abstract partial class Behavior : MonoBehaviour {
		public delegate void BehaviorHandler(Behavior behavior);

		/// <summary>
		/// Only this start event exists in this stub; Behavior Designer's Behavior also raises
		/// OnBehaviorRestart and OnBehaviorEnd.
		/// </summary>
		public event BehaviorHandler OnBehaviorStart;

		private ExternalBehavior m_externalBehavior;
		private Task m_root;
		private List<SharedVariable> m_variables = new List<SharedVariable>();
		private Dictionary<string, List<Delegate>> m_events = new Dictionary<string, List<Delegate>>();
		private bool m_treeStarted, m_running, m_paused, m_pausedByDisable, m_treeAwoken;

		public bool StartWhenEnabled { get; set; } = true;
		public bool PauseWhenDisabled { get; set; }
		public bool RestartWhenComplete { get; set; }
		public TaskStatus ExecutionStatus { get; private set; }

		public ExternalBehavior ExternalBehavior {
			get { return m_externalBehavior; }
			set {
				var wasRunning = m_running;
				DisableBehavior();
				m_externalBehavior = value;
				m_variables = new List<SharedVariable>();
				m_root = null;
				m_treeAwoken = false;
				if (value) {
					foreach (var variable in value.variables) m_variables.Add(TreeLoader.Copy(variable));
					if (value.RootTask != null) m_root = new TreeLoader(this).Clone(value.RootTask);
				}
				if (wasRunning) EnableBehavior();
			}
		}

		public void EnableBehavior() {
			if (m_paused) {
				m_paused = false;
				m_pausedByDisable = false;
				ForEachRunning(t => t.OnPause(false));
				return;
			}
			if (m_running || m_root == null) return;
			m_running = true;
			ExecutionStatus = TaskStatus.Running;
			OnBehaviorStart?.Invoke(this);
			if (!m_treeAwoken && m_running) {
				m_treeAwoken = true;
				m_root.ForEach(t => t.OnAwake());
			}
		}

		internal void DisableBehavior() { DisableBehavior(false); }

		public void DisableBehavior(bool pause) {
			if (!m_running) return;
			if (pause) {
				if (m_paused) return;
				m_paused = true;
				ForEachRunning(t => t.OnPause(true));
				return;
			}
			m_running = false;
			m_paused = false;
			m_pausedByDisable = false;
			m_root.Stop();
			ExecutionStatus = TaskStatus.Inactive;
			m_root.ForEach(t => t.OnBehaviorComplete());
		}

		internal void Tick() {
			if (!m_running || m_paused) return;
			var status = m_root.Run();
			if (status == TaskStatus.Running || !m_running || RestartWhenComplete) return;
			m_running = false;
			ExecutionStatus = status;
			m_root.ForEach(t => t.OnBehaviorComplete());
		}

		private void ForEachRunning(System.Action<Task> action) {
			m_root?.ForEach(t => { if (t.m_running) action(t); });
		}

		public SharedVariable GetVariable(string name) {
			return m_variables.Find(v => v.Name == name);
		}

		public void SetVariableValue(string name, object value) {
			var variable = GetVariable(name);
			if (variable == null) {
				Debug.LogWarning("Behavior " + this.name + ": no variable " + name);
				return;
			}
			variable.SetValue(value);
		}

		public void RegisterEvent(string name, System.Action handler) { AddHandler(name, handler); }
		public void RegisterEvent<T>(string name, Action<T> handler) { AddHandler(name, handler); }
		public void UnregisterEvent(string name, System.Action handler) { RemoveHandler(name, handler); }
		public void UnregisterEvent<T>(string name, Action<T> handler) { RemoveHandler(name, handler); }

		public void SendEvent(string name) {
			foreach (var d in Handlers(name)) (d as System.Action)?.Invoke();
		}

		public void SendEvent<T>(string name, T arg1) {
			foreach (var d in Handlers(name)) (d as Action<T>)?.Invoke(arg1);
		}

		private void AddHandler(string name, Delegate handler) {
			if (!m_events.TryGetValue(name, out var list)) m_events[name] = list = new List<Delegate>();
			list.Add(handler);
		}

		private void RemoveHandler(string name, Delegate handler) {
			if (m_events.TryGetValue(name, out var list)) list.Remove(handler);
		}

		private Delegate[] Handlers(string name) {
			return m_events.TryGetValue(name, out var list) ? list.ToArray() : Array.Empty<Delegate>();
		}

		private void Start() {
			m_treeStarted = true;
			if (StartWhenEnabled) EnableBehavior();
		}

		private void OnEnable() {
			if (m_pausedByDisable) EnableBehavior();
			else if (m_treeStarted && StartWhenEnabled && !m_paused) EnableBehavior();
		}

		private void OnDisable() {
			if (!m_running) return;
			if (!PauseWhenDisabled) {
				DisableBehavior();
			} else if (!m_paused) {
				DisableBehavior(true);
				m_pausedByDisable = true;
			}
		}

		private void Update() {
			BehaviorManager.instance.Tick(this);
		}

		private void OnDestroy() {
			DisableBehavior();
		}
	}
}
