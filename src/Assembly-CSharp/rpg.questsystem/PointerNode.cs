/*
 * Quest node that, on entry, sends a task-pointer message for objectID and then passes; it sends
 * even when objectID is null or empty.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class PointerNode : Node
	{
		public override string nodeType
		{
			get { return "pointerNode"; }
		}

		[DataMember]
		public string objectID { get; set; }

		public PointerNode() : base (1, 0) {}

		protected override bool OnEnter ()
		{
			QHEvents.SendM2A_TaskSetPointer (objectID);
			PassNode();
			return false;
		}
	}
}
