// Stand-in for Behavior Designer's built-in composites and decorators (Sequence, Repeater), to build trees in code.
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
}
