/*
 * Checks whether a location object is inside the trigger named by _TriggerLOID, failing when that
 * LOID names no behavior or a behavior that is not a trigger. The value "hero" is special: every
 * hero in the game is tested by instance ID, and any one inside is enough.
 */
using UnityEngine;

namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class IsLocationObjectInTrigger : BehaviorDesigner.Runtime.Tasks.Conditional
    {
        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _TriggerLOID;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _LOID;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var trigger = App.game.location.GetBehavior<rpg.location.Behavior>(_TriggerLOID.Value);
            if(!trigger)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            var asTrigger = trigger.asTrigger;
            if(!asTrigger)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            // Any other LOID is tested directly. The comparison is case-sensitive, so "Hero" also
            // takes this path.
            if(_LOID.Value != "hero")
            {

                if(!asTrigger.InTrigger(_LOID.Value))
                    return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
            }

            foreach(var hero in App.game.heroes)
            {
                if(asTrigger.InTrigger(hero.instanceID))
                    return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
            }

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }
    }
}
