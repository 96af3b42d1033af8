/*
 * Copies the spawn multiplier for the current game into a shared float and succeeds in the same
 * tick.
 */
using BehaviorDesigner.Designer;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System;
using rpg.location;
using rpg.gameobject;
using rpg.game;

namespace rpg.bd
{
    [TaskCategory("Quest Hunter")]
    public class GetSpawnMultiplier : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SharedRequired] public SharedFloat _Value;
        public override TaskStatus OnUpdate()
        {
            _Value.Value = GameHelpers.GetSpawnMultiplier(App.game);
            return TaskStatus.Success;
        }
    }
}
