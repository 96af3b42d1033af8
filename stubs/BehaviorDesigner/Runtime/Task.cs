// Stand-in for Behavior Designer's Task and TaskStatus (BehaviorDesigner.Runtime.Tasks): a node of a tree and its run state.
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks {
	public enum TaskStatus { Inactive, Failure, Success, Running }

	public abstract partial class Task {
		internal bool m_running;

		public Behavior Owner { get; set; }
		protected GameObject gameObject { get { return Owner ? Owner.gameObject : null; } }
		protected Transform transform { get { return Owner ? Owner.transform : null; } }

		public virtual void OnAwake() { }
		public virtual void OnStart() { }
		public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
		public virtual void OnEnd() { }
		public virtual void OnPause(bool paused) { }
		public virtual void OnReset() { }
		public virtual void OnBehaviorComplete() { }

		protected T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		protected GameObject GetDefaultGameObject(GameObject go) { return go == null ? gameObject : go; }

		internal TaskStatus Run() {
			if (!m_running) {
				m_running = true;
				Begin();
				OnStart();
			}
			var status = Execute();
			if (status != TaskStatus.Running && m_running) {
				m_running = false;
				OnEnd();
			}
			return status;
		}

		internal virtual void Begin() { }
		internal virtual TaskStatus Execute() { return OnUpdate(); }

		internal virtual void Stop() {
			if (!m_running) return;
			m_running = false;
			OnEnd();
		}

		internal virtual void ForEach(System.Action<Task> action) { action(this); }
	}
}
