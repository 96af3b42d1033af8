/*
 * Condition that succeeds only when a shared GameObject list holds at least one object that still
 * exists.
 */
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace pellavel.behaviordesigner.tasks.sharedvariable
{
	[TaskCategory("2 Zombie/Shared Variable")]
	public class IsGameObjectListNotEmpty : Conditional
	{
		[SharedRequired, SerializeField]
		private SharedGameObjectList _GameObjects;

		public override TaskStatus OnUpdate()
		{
			var list = _GameObjects.Value;
			if (list == null || list.Count == 0) return TaskStatus.Failure;

			// Unity's object truth test counts destroyed or null entries as false, so a list
			// holding only those fails.
			if (!list.Any(o => o)) return TaskStatus.Failure;

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_GameObjects = null;
		}
	}
}
