/*
 * Spawns a networked fire pillar from a prefab name at _Position, then initializes it with the
 * attacker, the target's LOID, fire damage and a duration. It returns Success whether or not the
 * pillar was created.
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
    public class CreateFirePillar : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _Prefab;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedVector3 _Position;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _AttackerLOID;

        [SerializeField]
        SharedSceneTarget _Target;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedFloat _Damage;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedFloat _Duration;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var pillar = gameobject.NetObject.Create<gameobject.FirePillar>(_Prefab.Value, _Position.Value, Quaternion.identity);
            // If _Target holds no value, or its target is null, the null-conditional chain passes
            // a null target LOID to Init instead of throwing.
            if(pillar)
                pillar.Init(_AttackerLOID.Value, _Target.Value?.target?.loid, _Damage.Value, DamageType.Fire, _Duration.Value);


            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
    }
}
