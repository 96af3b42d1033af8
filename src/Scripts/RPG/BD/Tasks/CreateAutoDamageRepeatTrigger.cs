/*
 * Spawns a networked repeating-damage trigger from a prefab name at _Position with identity
 * rotation. It then initializes the trigger with the attacker LOID, hit damage, duration and
 * push-back, and hands the created object back through _CreatedTrigger.
 */
using UnityEngine;
using System;
using Random = System.Random;
using NLog;
using rpg.game;
using pellavel.unity;
using pellavel.math;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class CreateAutoDamageRepeatTrigger : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _Prefab;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedVector3 _Position;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _AttackerLOID;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedFloat _Damage;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedFloat _PushBack;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedFloat _Duration;

        [SerializeField, BehaviorDesigner.Runtime.Tasks.SharedRequired]
        BehaviorDesigner.Runtime.SharedGameObject _CreatedTrigger;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var trigger = gameobject.NetObject.Create<gameobject.AutoDamageRepeatTrigger>(_Prefab.Value, _Position.Value, Quaternion.identity);
            // Init runs only when Create returned a live object. Otherwise _CreatedTrigger keeps
            // whatever it held before, yet the task still reports Success.
            if(trigger)
            {
                trigger.Init(_AttackerLOID.Value, _Damage.Value, DamageType.Hit, _Duration.Value, _PushBack.Value);
                // _CreatedTrigger is marked SharedRequired, but it is still null-checked so that
                // an unbound field does not throw.
                if(_CreatedTrigger != null)
                    _CreatedTrigger.Value = trigger.gameObject;
            }

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
    }
}
