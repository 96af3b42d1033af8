/*
 * Succeeds only when _Target holds a scene target whose alive flag is set. An empty variable
 * counts as not alive and fails.
 */
using UnityEngine;
using pellavel.unity;
using rpg.gameobject;
using rpg.location;
using NLog;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class IsTargetAlive : BehaviorDesigner.Runtime.Tasks.Conditional
    {
        [BehaviorDesigner.Runtime.Tasks.SharedRequired, SerializeField]
        SharedSceneTarget _Target;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var v = _Target.Value;
            if(v == null || !v.alive)
            {
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
            }

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }
    }
}
