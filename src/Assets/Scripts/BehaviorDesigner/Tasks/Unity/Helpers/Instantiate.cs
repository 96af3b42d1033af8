/*
 * Spawns a copy of a shared prefab at the operated object's position and rotation, stores the new
 * instance in a shared variable and succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
	[TaskCategory("2 Zombie/Unity/Helpers")]
	public class Instantiate : Action_OperatedObject
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject _Prefab;
		[SharedRequired]
		[Tooltip("The instantiated GameObject")]
		public SharedGameObject _StoreResult;

		public override TaskStatus OnUpdate()
		{
			// operatedObject comes from the Action_OperatedObject base, not from the prefab field.
			var t = operatedObject.transform;
			_StoreResult.Value = GameObject.Instantiate(_Prefab.Value, t.position, t.rotation);
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_Prefab = null;
		}
	}
}
