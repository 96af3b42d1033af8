/*
 * Writes the value of GameHelpers.GetTotalEnemies into _AliveCount on every update and always
 * reports Success. Unlike GetAliveEnemiesCount, it needs no enemy list.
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
    public class GetTotalEnemiesCount : BehaviorDesigner.Runtime.Tasks.Action
    {
        [BehaviorDesigner.Runtime.Tasks.SharedRequired, SerializeField]
        BehaviorDesigner.Runtime.SharedInt _AliveCount;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            _AliveCount.Value = GameHelpers.GetTotalEnemies();

            return TaskStatus.Success;
        }
    }
}
