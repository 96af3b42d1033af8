/*
 * Counts the entries of the shared enemy list whose alive flag is set and stores the count in
 * _AliveCount. A null list writes 0, and the task always reports Success.
 */
using UnityEngine;
using System;
using pellavel.unity;
using NLog;
using BehaviorDesigner.Runtime.Tasks;
using rpg.gameobject;
using rpg.location;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class GetAliveEnemiesCount : BehaviorDesigner.Runtime.Tasks.Action
    {
        [BehaviorDesigner.Runtime.Tasks.SharedRequired, SerializeField]
        SharedEnemyList _Enemies;

        [BehaviorDesigner.Runtime.Tasks.SharedRequired, SerializeField]
        BehaviorDesigner.Runtime.SharedInt _AliveCount;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var list = _Enemies.Value;
            // A missing list counts as zero living enemies rather than a failure, so the count
            // never keeps a stale value.
            if(list == null)
            {
                _AliveCount.Value = 0;
                return TaskStatus.Success;
            }

            var aliveCount = 0;
            foreach(var e in list)
            {
                if(e.alive)
                    aliveCount++;
            }

            _AliveCount.Value = aliveCount;
            return TaskStatus.Success;
        }
    }
}
