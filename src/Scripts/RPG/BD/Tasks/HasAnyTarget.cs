/*
 * Succeeds when the trigger detector on the operated object holds at least one game item object
 * with a scene target. If _InWalkableZone is set, that item's navmesh area mask must also overlap
 * the enemy-walkable mask. The detector is re-fetched through onOperatedObjectUpdated whenever the
 * operated object changes, so OnUpdate fails until a detector has been found.
 */
using UnityEngine;
using System.Linq;
using pellavel.unity;
using pellavel.behaviordesigner.tasks.unity;
using NLog;
using rpg.gameobject;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class HasAnyTarget : Conditional_OperatedObject
    {
        [SerializeField]
        BehaviorDesigner.Runtime.SharedBool _InWalkableZone;

        TriggerDetector m_triggerDetector;

        public override void OnAwake()
        {
            // The handler is registered before base.OnAwake runs, so it is already in place for
            // any update that the base awake raises.
            onOperatedObjectUpdated += () => m_triggerDetector = operatedObject.GetComponent<TriggerDetector>();

            base.OnAwake();
        }

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            if(m_triggerDetector == null)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            var inWalkableZone = _InWalkableZone.Value;
            var target = m_triggerDetector.triggedGameObjects.FirstOrDefault(go =>
            {
                // Unity's bool conversion skips destroyed objects that are still in the detector's
                // list.
                if(!go)
                    return false;

                var item = go.GetComponent<GameItemObject>();
                if(!item || item.sceneTarget == null)
                    return false;

                if(inWalkableZone && !GameObjectNavMeshAreaMask.CheckMask(item.loid, NavMeshAreas.enemyWalkableMask))
                    return false;

                return true;
            });
            if(target == null)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }

        public override void OnReset()
        {
            _InWalkableZone = false;
            m_triggerDetector = null;
        }
    }
}
