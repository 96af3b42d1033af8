/*
 * Spawns a networked object from the prefab name in _Prefab at _Position with identity rotation
 * and always reports Success. The spawned object is neither kept nor returned.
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
    public class CreateNetObject : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _Prefab;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedVector3 _Position;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            // The MonoBehaviour type argument asks for no specific component, and the returned
            // reference is discarded.
            gameobject.NetObject.Create<MonoBehaviour>(_Prefab.Value, _Position.Value, Quaternion.identity);
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
    }
}
