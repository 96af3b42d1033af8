/*
 * Computes the unit direction from one GameObject to another and stores it in a shared vector. The
 * transforms are captured at start, so changes to the shared GameObjects take effect only on the
 * next start.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
	[TaskCategory("2 Zombie/Unity/Helpers"), TaskDescription("Returns the direction vector from to object.")]
	public class GetDirection : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		[SerializeField] private SharedGameObject _FromObject;
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		[SerializeField] private SharedGameObject _ToObject;
		[SerializeField]
		private SharedBool _Horizontal;
		[SharedRequired]
		[SerializeField] private SharedVector3 _Result;

		Transform m_from, m_to;

		public override void OnStart()
		{
			m_from = GetDefaultGameObject(_FromObject.Value).transform;
			m_to = GetDefaultGameObject(_ToObject.Value).transform;
		}

		public override TaskStatus OnUpdate()
		{
			// Fails when both inputs resolve to the same transform, which includes both being
			// null.
			if (_Result.IsNone || m_to == m_from) return TaskStatus.Failure;

			var dir = m_to.position - m_from.position;
			// Flattening before normalising gives a unit vector in the horizontal plane: from the
			// origin to (3, 4, 0), the result is (1, 0, 0).
			if (_Horizontal.Value) dir.y = 0;
			dir.Normalize();
			_Result.Value = dir;

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_FromObject = null;
			_ToObject = null;
			_Horizontal = null;
			_Result = null;
			m_from = null;
			m_to = null;
		}
	}
}
