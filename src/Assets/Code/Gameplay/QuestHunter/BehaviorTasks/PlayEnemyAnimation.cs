/*
 * Behavior-tree action that switches this object's animator to a state taken from the enemy
 * animation enum, and always succeeds.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using pellavel;

namespace rpg.bd.tasks {
[TaskCategory("Quest Hunter")]
public class PlayEnemyAnimation: BehaviorDesigner.Runtime.Tasks.Action {
	[SerializeField] SharedEnemyAnimation _AnimationType;

	Animator m_animator;
	int m_stateHash;

//-------------------------------------------------------------------------------

	public override void OnAwake() {
		m_animator = GetComponent<Animator>();
		// The hash is built once from the enum's string value, so changing _AnimationType after
		// awake has no effect.
		m_stateHash = Animator.StringToHash(StringEnum.GetStringValue(_AnimationType.Value));
	}

	public override TaskStatus OnUpdate() {
		if (m_animator) {
			// Without an Animator nothing is set, but the task still succeeds.
			AnimatorState.SetState(m_animator, m_stateHash);
		}
		return TaskStatus.Success;
	}

	public override void OnReset() {
		_AnimationType = (SharedEnemyAnimation)EnemyAnimationType.None;
	}
}
}
