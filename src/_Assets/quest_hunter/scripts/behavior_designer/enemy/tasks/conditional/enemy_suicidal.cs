/*
 * When its living scene target is within melee distance, the enemy sends a hit against itself with
 * damage equal to its full health and an unblockable damage type. After that it keeps returning
 * Success; before it, every check that does not pass returns Failure.
 */
using BehaviorDesigner.Designer;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using pellavel;
using rpg.location;
using rpg.gameobject;
using rpg.game;
using pellavel.unity;

namespace rpg.bd
{
    [TaskCategory("Quest Hunter")]
    public class EnemySuicidal : Conditional
    {
        [SerializeField] private SharedSceneTarget _SceneTarget;

        Enemy_BD m_enemy;
        rpg.location.Enemy m_behavior;
        /// <summary>
        /// Set once the hit is sent, so later updates succeed without sending another.
        /// </summary>
        bool m_suicided;

        public override void OnAwake()
        {
            m_enemy = GetComponent<Enemy_BD>();
            m_behavior = m_enemy.behavior.asEnemy;
        }

        public override TaskStatus OnUpdate()
        {
            if (m_suicided)
                return TaskStatus.Success;

            if (!m_behavior.alive)
                return TaskStatus.Failure;

            var targetWrapper = _SceneTarget.Value;
            if (targetWrapper == null)
                return TaskStatus.Failure;

            var target = targetWrapper.target;
            if (!target || !target.alive)
                return TaskStatus.Failure;

            if (!GameUtils.IsAtMeleeDistance(transform.position, m_enemy.enemy.radius, target, m_enemy.enemy.meleeAttackDistance))
                return TaskStatus.Failure;

            Suicide();
            return TaskStatus.Success;
        }

        void Suicide()
        {
            QHEvents.SendA2A_Hit(m_enemy.loid, new QHEvents.HitParams
            {
                target = m_enemy.loid,
                damage = m_enemy.enemy.fullHealth,
                damageType = DamageType.HitNotBlockable
            });
            m_suicided = true;
        }
    }
}
