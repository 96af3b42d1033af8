/*
 * Copies the shared scene target's current position into _StorePosition. With no target it leaves
 * the stored position unchanged but still succeeds, unlike GetSceneTargetDistance, which fails in
 * that case.
 */
using UnityEngine;
using System;
using pellavel.unity;
using NLog;
using rpg.gameobject;
using rpg.location;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class GetSceneTargetPosition : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField]
        SharedSceneTarget _Target;

        [BehaviorDesigner.Runtime.Tasks.SharedRequired, SerializeField]
        BehaviorDesigner.Runtime.SharedVector3 _StorePosition;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var v = _Target.Value;
            // Both the shared value and its inner target must be non-null before a position is
            // read.
            if(v != null && v.target != null)
            {
                _StorePosition.Value = v.target.GetPosition();
            }

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }

        public override void OnReset()
        {
            _Target = null;
            _StorePosition = null;
        }
    }
}
