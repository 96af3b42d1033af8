/*
 * Behavior-tree condition that keeps running until the operated object's animator reports a chosen
 * state hash, then succeeds. The animator is fetched again through the onOperatedObjectUpdated
 * callback whenever the operated object changes. The target hash is computed once on awake.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using pellavel;
using pellavel.behaviordesigner.tasks.unity;

namespace rpg.bd.tasks {
[TaskCategory("Quest Hunter")]
[TaskDescription("Wait until enemy state matches the active state or transition.")]
public class UntilEnemyInAnimationState: Conditional_OperatedObject {
	[BehaviorDesigner.Runtime.Tasks.Tooltip("The state name to compare")]
	[SerializeField] SharedEnemyAnimation _State;

	int m_state;
	Animator m_animator;

//-------------------------------------------------------------------------------

	public override void OnAwake() {
		// This handler is added before base.OnAwake runs.
		onOperatedObjectUpdated += () => {
			m_animator = operatedObject.GetComponent<Animator>();
		};
		m_state = Animator.StringToHash(StringEnum.GetStringValue(_State.Value));
		base.OnAwake();
	}

	public override TaskStatus OnUpdate() {
		// Fails at once, with a warning, when no animator has been found yet.
		if (!m_animator) {
			LOG.Warning("Animator is null");
			return TaskStatus.Failure;
		}
		if (AnimatorState.GetStateHash(m_animator) != m_state)
			return TaskStatus.Running;
		return TaskStatus.Success;
	}

	public override void OnReset() {
		_State = null;
		base.OnReset();
	}
}
}
