/*
 * Behavior Designer action that scales _BaseSpawnAmount by the game's spawn multiplier, writes the
 * result into _ResultSpawnAmount and always succeeds.
 */
using rpg.game;
using System;
using UnityEngine;

namespace rpg.bd
{
    using BehaviorDesigner.Runtime.Tasks;
    using BehaviorDesigner.Runtime;

    [TaskCategory("Quest Hunter")]
    public class CalculateSpawnAmount : Action
    {
        public SharedInt _BaseSpawnAmount;
        [SharedRequired] public SharedInt _ResultSpawnAmount;

        public override TaskStatus OnUpdate()
        {
            // The int cast drops any fraction, e.g. 5 × 1.5 gives 7.
            _ResultSpawnAmount.Value = (int)(_BaseSpawnAmount.Value * GameHelpers.GetSpawnMultiplier(App.game));

            return TaskStatus.Success;
        }
    }
}
