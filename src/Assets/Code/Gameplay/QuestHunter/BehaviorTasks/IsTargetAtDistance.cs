/*
 * Behavior-tree condition that succeeds when a live scene target's edge is within a set distance
 * of this object's edge. The own radius is read once from the enemy game item, on the first update
 * that has a live target.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using rpg.gameobject;
using rpg.gameitem;

namespace rpg.bd.tasks {
[TaskCategory("Quest Hunter")]
public class IsTargetAtDistance: Conditional {
	[SharedRequired] [SerializeField] SharedSceneTarget _Target;
	[SerializeField] SharedFloat _Distance;

	float m_radius;
	bool m_initialized;

//-------------------------------------------------------------------------------

	void Init() {
		if (m_initialized)
			return;
		GameItemObject gio = GetDefaultGameObject(null).GetComponent<GameItemObject>();
		// Objects without a GameItemObject or an enemy item keep a radius of 0, so the gap is
		// measured from their center.
		if (gio) {
			rpg.gameitem.Enemy enemy = gio.gameItem.asEnemy;
			if (enemy) {
				m_radius = enemy.radius;
			}
		}
		m_initialized = true;
	}

	public override TaskStatus OnUpdate() {
		SceneTargetWrapper wrapper = _Target.Value;
		if (wrapper == null || !wrapper.alive)
			return TaskStatus.Failure;
		if (!m_initialized)
			Init();

		SceneTarget target = wrapper.target;
		// Example: a GetDist2 result of 5, a target radius of 1 and an own radius of 0.5 give 3.5,
		// which passes for any distance of 3.5 or more.
		float dist = Helpers.GetDist2(transform.position, target.GetPosition()) - target.radius - m_radius;
		return dist <= _Distance.Value ? TaskStatus.Success : TaskStatus.Failure;
	}
}
}
