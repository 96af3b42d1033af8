/*
 * Measures the distance between two GameObjects into a shared float, optionally ignoring height.
 * The transforms are captured at start, and a null input means the task's own GameObject.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
	[TaskCategory("2 Zombie/Unity/Helpers"), TaskDescription("Returns the distance between two game objects.")]
	public class GetDistance : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		[SerializeField] private SharedGameObject _Object1;
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		[SerializeField] private SharedGameObject _Object2;
		[SerializeField]
		private SharedBool _Horizontal;
		[SharedRequired]
		[SerializeField] private SharedFloat _Result;

		Transform m_t1, m_t2;

		public override void OnStart()
		{
			m_t1 = GetDefaultGameObject(_Object1.Value).transform;
			m_t2 = GetDefaultGameObject(_Object2.Value).transform;
		}

		public override TaskStatus OnUpdate()
		{
			// This check fails only when no shared variable is bound to the result.
			if (_Result.IsNone) return TaskStatus.Failure;

			var dif = m_t1.position - m_t2.transform.position;
			// Example: points (0, 0, 0) and (3, 4, 0) give 5, or 3 once the vertical difference is
			// zeroed.
			if (_Horizontal.Value) dif.y = 0;
			_Result.Value = dif.magnitude;
			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_Object1 = null;
			_Object2 = null;
			_Horizontal = null;
			_Result = null;
			m_t1 = null;
			m_t2 = null;
		}
	}
}
