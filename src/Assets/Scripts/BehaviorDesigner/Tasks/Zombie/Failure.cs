/*
 * Action that reports failure on every update, unconditionally.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace pellavel.behaviordesigner.taskss
{
	[TaskCategory("2 Zombie")]
	public class Failure : Action
	{
		public override TaskStatus OnUpdate()
		{
			return TaskStatus.Failure;
		}
	}
}
