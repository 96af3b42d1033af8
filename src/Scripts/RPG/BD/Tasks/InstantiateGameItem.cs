/*
 * Spawns the scene object for the game item held in _GameItem, passing the LOID and drop flag
 * through to the item. When no item is set nothing happens, yet Success is returned.
 */
using UnityEngine;
using System;
using rpg.gameobject;
using rpg.location;
using NLog;
using pellavel.unity;
using rpg.game;


namespace rpg.bd.tasks
{
    [BehaviorDesigner.Runtime.Tasks.TaskCategory("Quest Hunter")]
    public class InstantiateGameItem : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField, BehaviorDesigner.Runtime.Tasks.SharedRequired]
        SharedGameItem _GameItem;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _LOID;

        [SerializeField]
        BehaviorDesigner.Runtime.SharedBool _Drop;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var gi = _GameItem.Value;
            if(gi)
            {
                // The Transformation is built from the tree owner's transform at the moment of the
                // call, so the item appears where the owner stands now.
                gi.InstantiateGIObject(_LOID.Value, new Transformation(transform), _Drop.Value);
            }

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }

        public override void OnReset()
        {
            _GameItem = null;
            _LOID = null;
            _Drop = null;
        }
    }
}
