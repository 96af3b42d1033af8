// Stand-in for Behavior Designer's Action, Conditional, ParentTask, Decorator and Composite (BehaviorDesigner.Runtime.Tasks).
using System.Collections.Generic;

namespace BehaviorDesigner.Runtime.Tasks {
	public abstract class Action : Task { }

	public abstract class Conditional : Task { }

	public abstract class ParentTask : Task {
		internal Task m_current;
		internal TaskStatus m_last;

		public List<Task> Children { get; set; } = new List<Task>();

		public virtual int CurrentChildIndex() { return 0; }
		public virtual bool CanExecute() { return true; }
		public virtual void OnChildExecuted(TaskStatus childStatus) { }
		public virtual TaskStatus OverrideStatus(TaskStatus status) { return status == TaskStatus.Inactive ? TaskStatus.Success : status; }

		internal override void Begin() {
			m_current = null;
			m_last = TaskStatus.Inactive;
		}

		internal override TaskStatus Execute() {
			var started = 0;
			while (m_running) {
				if (m_current == null) {
					if (!CanExecute()) break;
					var index = CurrentChildIndex();
					if (index < 0 || index >= Children.Count) break;
					// a child runs at most once a tick per child slot; the rest waits for the next tick
					if (++started > Children.Count) return TaskStatus.Running;
					m_current = Children[index];
				}
				var status = m_current.Run();
				if (status == TaskStatus.Running) return TaskStatus.Running;
				m_current = null;
				m_last = status;
				OnChildExecuted(status);
			}
			return OverrideStatus(m_last);
		}

		internal override void Stop() {
			if (m_current != null) {
				m_current.Stop();
				m_current = null;
			}
			base.Stop();
		}

		internal override void ForEach(System.Action<Task> action) {
			action(this);
			foreach (var child in Children) child.ForEach(action);
		}
	}

	public abstract class Decorator : ParentTask {
		public override bool CanExecute() { return m_last == TaskStatus.Inactive; }
	}

	public abstract class Composite : ParentTask { }
}
