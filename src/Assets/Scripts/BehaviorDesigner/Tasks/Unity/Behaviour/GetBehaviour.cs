/*
 * Looks up a component of a chosen kind on a GameObject and stores it in a shared object,
 * succeeding only if one was found. Only the NavMeshAgent kind is handled, and every other kind
 * fails without touching the result.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.AI;
using pellavel.behaviordesigner.unity;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace pellavel.behaviordesigner.tasks.unity.behaviour
{
	[TaskCategory("2 Zombie/Unity/Behaviour")]
	public class GetBehaviour : Action
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		[SerializeField] private SharedGameObject _GameObject;
		[SerializeField] private SharedBehaviourType _BehaviourType;
		[SharedRequired]
		[SerializeField] private SharedObject _StoreResult;

		public override TaskStatus OnUpdate()
		{
			if (_StoreResult.IsNone) return TaskStatus.Failure;
			// A null shared GameObject falls back to the task's own GameObject.
			GameObject go = GetDefaultGameObject(_GameObject.Value);
			switch (_BehaviourType.Value)
			{
				case BehaviourType.NavMeshAgent:
					_StoreResult.Value = go.GetComponent<NavMeshAgent>();
					break;
				default:
					return TaskStatus.Failure;
			}

			// When the component is missing, the result has already been overwritten with null
			// before the task fails.
			if (!_StoreResult.Value) return TaskStatus.Failure;

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			_GameObject = null;
			_BehaviourType = BehaviourType.None;
			_StoreResult = null;
		}
	}
}
