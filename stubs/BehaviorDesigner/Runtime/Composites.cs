// Stand-in for Behavior Designer's built-in composites, decorators and conditionals (Sequence, Repeater, HasReceivedEvent), to build trees in code.
namespace BehaviorDesigner.Runtime.Tasks {
	public class Sequence : Composite {
		private int m_index;

		public override void OnStart() { m_index = 0; }
		public override int CurrentChildIndex() { return m_index; }
		public override bool CanExecute() { return m_index < Children.Count && m_last != TaskStatus.Failure; }
		public override void OnChildExecuted(TaskStatus childStatus) { m_index++; }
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

	// success when the tree was sent the event (with its argument) since the task last ran
	public class HasReceivedEvent : Conditional {
		public SharedString eventName = "";
		private bool m_registered, m_received;

		public override void OnStart() {
			if (m_registered) return;
			m_registered = true;
			Owner.RegisterEvent<object>(eventName.Value, arg => m_received = true);
		}
		public override TaskStatus OnUpdate() { return m_received ? TaskStatus.Success : TaskStatus.Failure; }
		public override void OnEnd() { m_received = false; }
	}
}
