/*
 * Behavior-tree action that copies a shared bool into the enemy's forceUpdate flag on each run,
 * then succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using rpg.gameobject;

namespace rpg.bd.tasks {
[TaskCategory("Quest Hunter")]
public class SetForceUpdateEnemyFlag: BehaviorDesigner.Runtime.Tasks.Action {
	[SerializeField] SharedBool _ForceUpdate;

	Enemy_BD m_enemy;

//-------------------------------------------------------------------------------

	public override void OnAwake() {
		base.OnAwake();
		// The enemy component is looked up once, on the default game object, not on every update.
		m_enemy = GetDefaultGameObject(null).GetComponent<Enemy_BD>();
	}

	public override TaskStatus OnUpdate() {
		m_enemy.forceUpdate = _ForceUpdate.Value;
		return TaskStatus.Success;
	}

	public override void OnReset() {
		_ForceUpdate = null;
	}
}
}
