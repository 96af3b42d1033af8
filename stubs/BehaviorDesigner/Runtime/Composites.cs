// Stand-in for Behavior Designer's built-in composites and decorators (Sequence, Selector, Parallel, Inverter, Repeater), to build trees in code.
namespace BehaviorDesigner.Runtime.Tasks {
	public class Sequence : Composite {
		private int m_index;

		public override void OnStart() { m_index = 0; }
		public override int CurrentChildIndex() { return m_index; }
		public override bool CanExecute() { return m_index < Children.Count && m_last != TaskStatus.Failure; }
		public override void OnChildExecuted(TaskStatus childStatus) { m_index++; }
	}

	public class Selector : Composite {
		private int m_index;

		public override void OnStart() { m_index = 0; }
		public override int CurrentChildIndex() { return m_index; }
		public override bool CanExecute() { return m_index < Children.Count && m_last != TaskStatus.Success; }
		public override void OnChildExecuted(TaskStatus childStatus) { m_index++; }
		public override TaskStatus OverrideStatus(TaskStatus status) { return status == TaskStatus.Inactive ? TaskStatus.Failure : status; }
	}

	public class Parallel : Composite {
		private bool[] m_done;

		public override void OnStart() { m_done = new bool[Children.Count]; }

		internal override TaskStatus Execute() {
			var running = false;
			for (var i = 0; i < Children.Count && m_running; i++) {
				if (m_done[i]) continue;
				var status = Children[i].Run();
				if (status == TaskStatus.Failure) {
					foreach (var child in Children) child.Stop();
					return TaskStatus.Failure;
				}
				if (status == TaskStatus.Running) running = true;
				else m_done[i] = true;
			}
			return running ? TaskStatus.Running : TaskStatus.Success;
		}

		internal override void Stop() {
			foreach (var child in Children) child.Stop();
			base.Stop();
		}
	}

	internal class Inverter : Decorator {
		public override TaskStatus OverrideStatus(TaskStatus status) {
			if (status == TaskStatus.Success) return TaskStatus.Failure;
			if (status == TaskStatus.Failure) return TaskStatus.Success;
			return base.OverrideStatus(status);
		}
	}

	public class Repeater : Decorator {
		public SharedInt count = 1;
		public SharedBool repeatForever;
		public SharedBool endOnFailure;
		private int m_executions;

		public override void OnStart() { m_executions = 0; }
		public override bool CanExecute() {
			return (repeatForever.Value || m_executions < count.Value) && !(endOnFailure.Value && m_last == TaskStatus.Failure);
		}
		public override void OnChildExecuted(TaskStatus childStatus) { m_executions++; }
	}
}
