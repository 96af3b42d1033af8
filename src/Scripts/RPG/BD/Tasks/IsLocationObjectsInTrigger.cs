/*
 * Checks whether any of several location objects, listed by LOID, is inside the trigger named by
 * _TriggerLOID. SharedComposition lets the combining rule be a blackboard variable. Failure covers
 * a missing or non-trigger behavior as well as a list with nothing inside.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using rpg.location;

namespace rpg.bd.tasks
{
    /// <summary>
    /// Wraps a Composition so it can be shared as a tree variable. The implicit conversion lets a
    /// plain Composition be assigned to a SharedComposition field.
    /// </summary>
    [System.Serializable]
    public class SharedComposition : BehaviorDesigner.Runtime.SharedVariable<IsLocationObjectsInTrigger.Composition>
    {
        public static implicit operator SharedComposition(IsLocationObjectsInTrigger.Composition value) { return new SharedComposition {mValue = value}; }
    }

    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class IsLocationObjectsInTrigger : BehaviorDesigner.Runtime.Tasks.Conditional
    {
        public enum Composition
        {
            Any,
        }

        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _TriggerLOID;

        [SerializeField]
        pellavel.behaviordesigner.SharedStringList _LOIDs;

        [SerializeField]
        SharedComposition _Composition;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var trigger = App.game.location.GetBehavior<rpg.location.Behavior>(_TriggerLOID.Value);
            if(!trigger)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            var asTrigger = trigger.asTrigger;
            if(!asTrigger)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            var composition = _Composition.Value;
            // Any is the only Composition member, and the first LOID found inside ends the loop
            // with Success.
            if(composition == Composition.Any)
            {
                foreach(var loid in _LOIDs.Value)
                {

                    if(asTrigger.InTrigger(loid))
                        return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
                }
            }

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;
        }
    }
}
