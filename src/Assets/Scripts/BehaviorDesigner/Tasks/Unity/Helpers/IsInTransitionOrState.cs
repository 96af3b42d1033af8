/*
 * Animator condition that succeeds when the chosen layer is in a transition with the given user
 * name or in a state with the given name. The Animator is fetched once at start from the target
 * GameObject, or from the task's own GameObject if none is set.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace pellavel.behaviordesigner.tasks.unity.helpers
{
	[TaskCategory("2 Zombie/Unity/Animator"), TaskDescription("Returns success if the specified name matches the name of the active state or transition.")]
	public class IsInTransitionOrState : Conditional
	{
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		[SerializeField] private SharedGameObject _GameObject;
		[Tooltip("The layer's index")]
		[SerializeField] private SharedInt _LayerIndex;
		[Tooltip("The state name to compare")]
		[SerializeField] private SharedString _State;
		[Tooltip("The transition name to compare")]
		[SerializeField] private SharedString _Transition;

		private Animator m_animator;

		public override void OnStart()
		{
			m_animator = GetDefaultGameObject(_GameObject.Value).GetComponent<Animator>();
		}

		public override TaskStatus OnUpdate()
		{
			if (m_animator == null)
			{
				// Without an Animator, the task logs a warning and fails on every update until it
				// is restarted.
				LOG.Warning("Animator is null");
				return TaskStatus.Failure;
			}

			var li = _LayerIndex.Value;
			if (m_animator.IsInTransition(li))
			{
				// A transition that does not match does not fail the check, because control falls
				// through to the current state test.
				if (m_animator.GetAnimatorTransitionInfo(li).IsUserName(_Transition.Value)) return TaskStatus.Success;
			}

			if (m_animator.GetCurrentAnimatorStateInfo(li).IsName(_State.Value)) return TaskStatus.Success;

			return TaskStatus.Failure;
		}

		public override void OnReset()
		{
			_GameObject = null;
			_LayerIndex = 0;
			_State = "";
			_Transition = "";
			m_animator = null;
		}
	}
}
