/*
 * Sets the enemy's immune flag and succeeds at once. When _LocalOnly is false it sends the change
 * as an event keyed by the enemy's loid; otherwise it applies the change straight to the local
 * enemy.
 */
using UnityEngine;
using pellavel;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using rpg.gameobject;
using pellavel.unity;
using rpg.game;

namespace rpg.bd {
  [TaskCategory("Quest Hunter")]
  public class EnemyImmune : Action {

    [SerializeField]
    SharedBool  _Immune;

    [SerializeField]
    SharedBool  _LocalOnly;

    Enemy_BD      m_enemy;

    public override void OnAwake() {
      m_enemy = GetComponent<Enemy_BD>();
    }

    public override TaskStatus OnUpdate() {
      if(!_LocalOnly.Value) {
        QHEvents.SendM2A_EnemySetImmune(m_enemy.loid, _Immune.Value);
      } else {
        m_enemy.behavior.asEnemy.SetImmune(_Immune.Value);
      }

      return TaskStatus.Success;
    }
  }
}
