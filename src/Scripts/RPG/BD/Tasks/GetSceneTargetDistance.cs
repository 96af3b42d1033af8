/*
 * Stores the straight-line distance from this object to the shared scene target's position in
 * _StoreDistance. With no target it fails and writes nothing.
 */
using UnityEngine;
using System;
using pellavel.unity;
using rpg.gameobject;
using rpg.location;
using NLog;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class GetSceneTargetDistance : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField]
        SharedSceneTarget _Target;

        [BehaviorDesigner.Runtime.Tasks.SharedRequired, SerializeField]
        BehaviorDesigner.Runtime.SharedFloat _StoreDistance;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var target = _Target.Value;
            if(target == null || target.target == null)
            {
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
            }

            // The full 3D distance is used, so height counts: a target 3 units across and 4 units
            // up is 5 units away.
            _StoreDistance.Value = (target.target.GetPosition() - transform.position).magnitude;

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
    }
}
