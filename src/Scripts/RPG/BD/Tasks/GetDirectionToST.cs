/*
 * Stores the unit direction from this object to the shared scene target's position in
 * _StoreDirection, optionally flattened to the horizontal plane. With no target the stored value
 * is left unchanged, yet the task still succeeds.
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
    public class GetDirectionToST : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField]
        SharedSceneTarget _Target;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedBool _Horizontal;

        [BehaviorDesigner.Runtime.Tasks.SharedRequired, SerializeField]
        BehaviorDesigner.Runtime.SharedVector3 _StoreDirection;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var v = _Target.Value;
            if(v != null && v.target != null)
            {
                var dir = v.target.GetPosition() - gameObject.transform.position;
                // Zeroing y before normalizing keeps the result unit length on the horizontal
                // plane. From (0,0,0) to (3,4,0) this gives (1,0,0) instead of (0.6,0.8,0).
                if(_Horizontal.Value)
                    dir.y = 0;

                dir.Normalize();
                _StoreDirection.Value = dir;
            }

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }

        public override void OnReset()
        {
            _Target = null;
            _Horizontal = null;
            _StoreDirection = null;
        }
    }
}
