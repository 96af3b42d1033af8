/*
 * Spawns a networked one-shot damage trigger from a prefab name at _Position with identity
 * rotation and initializes it with the attacker's LOID and hit damage. It reports Success even
 * when creation yields nothing.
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
    public class CreateAutoDamageTrigger : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _Prefab;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedVector3 _Position;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _AttackerLOID;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedFloat _Damage;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var trigger = gameobject.NetObject.Create<gameobject.AutoDamageTrigger>(_Prefab.Value, _Position.Value, Quaternion.identity);
            // Init runs only if Create returned a live object. The final 0 argument is passed
            // as-is to AutoDamageTrigger.Init.
            if(trigger)
                trigger.Init(_AttackerLOID.Value, _Damage.Value, DamageType.Hit, 0);


            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
    }
}
