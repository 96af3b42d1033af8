/*
 * Remembers the last living attacker reported through the tree's "onDamage" event. On the next
 * update, if the enemy has no living target and the attacker is within melee distance, it hands
 * the attacker to the tree through a "setTarget" event. The attacker is cleared on every update
 * that sees one, so each hit is weighed once. The task never completes.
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
  public class EnemyOnDamageHandler : Action {

    [SharedRequired]
    [SerializeField]
    SharedSceneTarget _SceneTarget;

    float               m_maxDistance;

    float               m_radius;

    BehaviorTree        m_behaviorTree;

    bool                m_registered;

    SceneTarget                m_attacker;

    public override void OnAwake() {
      var enemy = GetComponent<Enemy_BD>().enemy;
      m_maxDistance = enemy.meleeAttackDistance;
      m_radius = enemy.radius;
      m_behaviorTree = GetComponent<BehaviorTree>();
    }

    public override void OnStart() {
      // Registered once per behavior run; OnBehaviorComplete removes it.
      if(!m_registered) {
        m_registered = true;
        Owner.RegisterEvent<object>("onDamage", OnDamage);
      }
    }

    public override void OnBehaviorComplete() {
      if(m_registered) {
        m_registered = false;
        Owner.UnregisterEvent<object>("onDamage", OnDamage);
      }
      base.OnBehaviorComplete();
    }

    public override TaskStatus  OnUpdate() {
      if (m_attacker == null)
        return TaskStatus.Running;

      var t = _SceneTarget.Value;
      if(t == null || !t.alive) {
        if(GameUtils.IsAtMeleeDistance(transform.position, m_radius, m_attacker, m_maxDistance)) {
          m_behaviorTree.SendEvent<object>("setTarget", m_attacker);
        }
      }
      // Cleared whether or not it was used, so an old hit cannot retarget the enemy later.
      m_attacker = null;
      return TaskStatus.Running;
    }

    void OnDamage(object owrapper) {
      // Payloads that are not a SceneTargetWrapper, or that carry a dead target, are ignored.
      var t = owrapper as SceneTargetWrapper;
      if(t != null && t.alive) {
        m_attacker = t.target;
      }
    }
  }
}
