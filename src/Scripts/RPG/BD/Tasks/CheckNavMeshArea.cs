/*
 * Succeeds when the area mask in _AreaMask overlaps the combined mask of the areas listed in
 * _Areas. The combined mask is built once in OnAwake, so area values that change after awake are
 * not picked up.
 */
using UnityEngine;
using System;
using Random = System.Random;
using System.Linq;
using NLog;
using rpg.game;
using pellavel.unity;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class CheckNavMeshAreas : BehaviorDesigner.Runtime.Tasks.Conditional
    {
        [SerializeField]
        BehaviorDesigner.Runtime.SharedInt _AreaMask;

        [SerializeField]
        SharedNavMeshArea[] _Areas;

        int        m_areasMask;

        public override void OnAwake()
        {
            // With no _Areas configured, m_areasMask stays 0, so every OnUpdate fails.
            if(_Areas != null)
                m_areasMask = NavMeshAreas.ToMask(_Areas.Select(a => a.Value).ToArray());
        }

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var areaMask = _AreaMask.Value;
            if((areaMask & m_areasMask) != 0)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }

        public override void OnReset()
        {
            _AreaMask = 0;
            _Areas = null;
        }
    }
}
