/*
 * Behavior-tree condition that succeeds when a live scene target is within this enemy's attack
 * range. On the first update with a live target, the minimum and maximum range are fetched once
 * from EnemyAttack.GetAttackerParams and scaled by the distance multiplier. Each update then
 * measures the gap between the two bodies' edges and checks it against that range.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using rpg.gameobject;

namespace rpg.bd.tasks {
[TaskCategory("Quest Hunter")]
public class IsTargetAtAttackDistance: Conditional {
	[SharedRequired] [SerializeField] SharedSceneTarget _Target;
	[SerializeField] SharedBool _Ranged;
	[SerializeField] SharedFloat _DistanceMultiplier;

	float m_maxDistance;
	float m_minDistance;
	float m_radius;
	Animator m_animator;
	bool m_ranged;
	bool m_initialized;

//-------------------------------------------------------------------------------

	void Init() {
		if (m_initialized)
			return;
		m_ranged = _Ranged.Value;
		GameObject self = GetDefaultGameObject(null);
		m_animator = self.GetComponent<Animator>();
		float attackInterval = 0;
		// Fills in the own radius and the min and max range for melee or ranged mode; the attack
		// interval is fetched but not kept.
		EnemyAttack.GetAttackerParams(gameObject, m_ranged, ref m_radius, ref m_minDistance, ref m_maxDistance, ref attackInterval);
		m_maxDistance *= _DistanceMultiplier.Value;
		m_minDistance *= _DistanceMultiplier.Value;
		m_initialized = true;
	}

	public override TaskStatus OnUpdate() {
		SceneTargetWrapper wrapper = _Target.Value;
		if (wrapper == null || !wrapper.alive)
			return TaskStatus.Failure;
		if (!m_initialized)
			Init();

		SceneTarget target = wrapper.target;
		// The gap runs edge to edge: the GetDist2 result between positions, minus both radii.
		float dist = Helpers.GetDist2(transform.position, target.GetPosition()) - target.radius - m_radius;
		// A positive minimum rejects targets that are too close; a minimum of zero or less turns
		// this check off.
		if (m_minDistance > 0 && dist < m_minDistance)
			return TaskStatus.Failure;

		if (AnimatorState.GetStateHash(m_animator) == EnemyAnimationNames.RunHash) {
			// While the run state plays, melee range is halved. For example, a max of 4 with
			// multiplier 1.5 gives 6, so a running melee enemy needs a gap of 3 or less, while a
			// ranged one needs 6 or less.
			float maxDist = m_ranged ? m_maxDistance : m_maxDistance * 0.5f;
			return dist <= maxDist ? TaskStatus.Success : TaskStatus.Failure;
		}
		return dist <= m_maxDistance ? TaskStatus.Success : TaskStatus.Failure;
	}

	public override void OnReset() {
		_Target = null;
		_DistanceMultiplier.Value = 1;
		base.OnReset();
	}
}
}
