/*
 * Compares the enemy's health ratio, health divided by maxHealth, against _CompareTo using the
 * operator chosen in _Operation. OnAwake fetches the enemy once from the Enemy_BD component on the
 * same object, so that component must be present when the tree awakes. Each case returns Failure
 * when its comparison does not hold and otherwise breaks out to the final Success.
 */
using UnityEngine;
using System;
using Random = System.Random;
using NLog;
using rpg.game;
using pellavel.unity;
using pellavel.math;
using BehaviorDesigner.Runtime.Tasks.Unity.Math;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class EnemyCompareHealth : BehaviorDesigner.Runtime.Tasks.Conditional
    {
        public FloatComparison.Operation _Operation;

        public BehaviorDesigner.Runtime.SharedFloat _CompareTo;

        private location.Enemy m_enemy;

        public override void OnAwake()
        {
            var bd = GetComponent<rpg.gameobject.Enemy_BD>();
            m_enemy = bd.behavior.asEnemy;
        }

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            // Example: with a ratio of 0.25 and _CompareTo of 0.3, LessThan passes its check and
            // the task succeeds, while GreaterThan returns Failure.
            var health = m_enemy.health / m_enemy.maxHealth;
            switch(_Operation)
            {
            case FloatComparison.Operation.LessThan:
                if(health >= _CompareTo.Value)
                {
                    return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
                }
                break;
            case FloatComparison.Operation.LessThanOrEqualTo:
                if(health > _CompareTo.Value)
                {
                    return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
                }
                break;
            case FloatComparison.Operation.EqualTo:
                // EqualTo and NotEqualTo use exact equality with no tolerance, so a ratio must
                // match _CompareTo exactly.
                if(health != _CompareTo.Value)
                {
                    return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
                }
                break;
            case FloatComparison.Operation.NotEqualTo:
                if(health == _CompareTo.Value)
                {
                    return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
                }
                break;
            case FloatComparison.Operation.GreaterThanOrEqualTo:
                if(health < _CompareTo.Value)
                {
                    return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
                }
                break;
            case FloatComparison.Operation.GreaterThan:
                if(health <= _CompareTo.Value)
                {
                    return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
                }
                break;
            // Any operation value not listed above is treated as a failed comparison.
            default:
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
            }

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
    }
}
