/*
 * Creates a game item from the ID in _GameItemID through the game item manager and stores it in
 * _GameItem, reporting Success without checking the result.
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
    public class CreateGameItem : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField]
        BehaviorDesigner.Runtime.SharedString _GameItemID;

        [SerializeField, BehaviorDesigner.Runtime.Tasks.SharedRequired]
        SharedGameItem _GameItem;

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            // On every run the manager's result overwrites any earlier _GameItem value.
            _GameItem.Value = gameitem.GameItemManager.CreateGameItem(_GameItemID.Value);

            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
        }

        public override void OnReset()
        {
            _GameItemID = null;
            _GameItem = null;
        }
    }
}
