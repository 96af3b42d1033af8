/*
 * Finds a reachable navmesh point to flee to and stores it in _DestinationPoint. SeekFleePath
 * widens its search in stages. First it samples near the current position, then up to eight
 * directions 45 degrees apart around a random horizontal heading, and finally a wider radius that
 * accepts incomplete paths. SamplePoint handles each try by snapping the candidate onto the walk
 * area and checking a path to it.
 */
using UnityEngine;
using System;
using pellavel.unity;
using rpg.gameobject;
using rpg.location;
using rpg.game;
using UnityEngine.AI;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class FindFleePoint : BehaviorDesigner.Runtime.Tasks.Action
    {
        [BehaviorDesigner.Runtime.Tasks.SharedRequired, SerializeField]
        BehaviorDesigner.Runtime.SharedVector3 _DestinationPoint;
        
        TriggerDetector m_triggerDetector;

        const float FLEE_POINT_SEARCH_DISTANCE = 15f;
        const float FLEE_POINT_FAIL_SEARCH_DISTANCE = 25f;

        const int FLEE_POINT_SEEK_TRY = 8;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            // IsNone marks a variable that is not bound, so there would be nowhere to write the
            // result.
            if(_DestinationPoint.IsNone)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            var result = Vector3.zero;
            if(SeekFleePath(transform.position, ref result) == false)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            _DestinationPoint.Value = result;

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }

        public static bool SeekFleePath(Vector3 fromPos, ref Vector3 fleePoint)
        {
            var searchDist = FLEE_POINT_SEARCH_DISTANCE;

            if(SamplePoint(fromPos, fromPos, searchDist, ref fleePoint, false))
                return true;

            var baseFleeDir = pellavel.unity.RandomExtension.NextDir3(pellavel.math.Random.Default);
            baseFleeDir.y = 0;
            baseFleeDir.Normalize();

            var rotationPerTry = 45; // градусов
            for(int t = 0; t < FLEE_POINT_SEEK_TRY; t++)
            {
                // Try t turns the base heading by 45*t degrees around the vertical axis and scales
                // it to 15 units. For example, t = 2 turns it 90 degrees, and the eight tries
                // together cover the full circle.
                var dir = Quaternion.AngleAxis(rotationPerTry * t, Vector3.up) * (baseFleeDir * searchDist);
                if(SamplePoint(fromPos, fromPos + dir, searchDist, ref fleePoint, false))
                    return true;
            }
            
            // в самом крайнем случае ($найдем любую точку, но не обязательно с хоршим (полным) путем
            return SamplePoint(fromPos, fromPos, FLEE_POINT_FAIL_SEARCH_DISTANCE, ref fleePoint, true);
        }

        /// <summary>
        /// Returns false when no navmesh point lies within searchDist of pos, or when no path to it
        /// can be calculated. The point is written before the completeness check, so with
        /// allowIncomplete false it can change even on a false return.
        /// </summary>
        static bool SamplePoint(UnityEngine.Vector3 fromPos, UnityEngine.Vector3 pos, float searchDist, ref Vector3 point, bool allowIncomplete = false)
        {
            // candidate point must be on navmesh
            if(!UnityEngine.AI.NavMesh.SamplePosition(pos, out NavMeshHit navHit, searchDist, NavMeshHelpers.enemyWalkQueryFilter))
            {
                return false;
            }

            // validate path
            NavMeshPath path = new NavMeshPath();
            if(!UnityEngine.AI.NavMesh.CalculatePath(fromPos, navHit.position, NavMeshHelpers.enemyFleeQueryFilter, path))
            {
                return false;
            }

            point = navHit.position;

            if(!allowIncomplete)
            {
                if(path.status != NavMeshPathStatus.PathComplete)
                    return false;
            }

            return true;
        }
    }
}
