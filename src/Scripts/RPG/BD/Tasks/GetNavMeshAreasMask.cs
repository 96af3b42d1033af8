/*
 * Looks up the navmesh area mask recorded for the scene target's object by its LOID and stores it
 * in _StoreAreaMask, storing 0 when there is no target. Because it always succeeds, callers can
 * only detect a missing target through the zero mask.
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
    public class GetNavMeshAreasMask : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField]
        SharedSceneTarget _SceneTarget;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedInt _StoreAreaMask;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var v = _SceneTarget.Value;
            if(v != null && v.target)
            {
                _StoreAreaMask.Value = GameObjectNavMeshAreaMask.GetMask(v.target.loid);
            }
            else
            {
                _StoreAreaMask.Value = 0;
            }

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }

        public override void OnReset()
        {
            _SceneTarget = null;
            _StoreAreaMask = null;
        }
    }
}
