/*
 * Succeeds when the navmesh area mask in _AreaMask overlaps an enemy-walkable mask. OnStart picks
 * that mask from _FearLights each time the task starts, so OnUpdate only has to do a bitwise AND.
 */
using UnityEngine;
using System;
using Random = System.Random;
using pellavel.unity;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class CheckEnemyNavMesh : BehaviorDesigner.Runtime.Tasks.Conditional
    {
        [SerializeField]
        BehaviorDesigner.Runtime.SharedInt _AreaMask;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedBool _FearLights;

        int        m_areasMask;

        public override void OnStart()
        {
            m_areasMask = _FearLights.Value ? NavMeshAreas.enemyWalkableMask : NavMeshAreas.enemyWalkableMaskNoLight;
        }

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var areaMask = _AreaMask.Value;
            // Any shared bit is enough: an areaMask of 6 (0b110) against a mask of 4 (0b100) gives
            // 4, so the task succeeds, while an areaMask of 0 always fails.
            if((areaMask & m_areasMask) != 0)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }

        public override void OnReset()
        {
            _AreaMask = null;
            _FearLights = null;
        }
    }
}
