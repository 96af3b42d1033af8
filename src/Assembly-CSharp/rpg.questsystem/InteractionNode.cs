/*
 * Quest node that, on entry, sends an interact request for objectID tagged with its nodeID, skips
 * the send when the ID is empty, and then passes.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class InteractionNode : Node
	{
		public override string nodeType
		{
			get { return "interactionNode"; }
		}

		[DataMember]
		public string objectID { get; set; }

		public InteractionNode() : base (1, 0) {}

		protected override bool OnEnter ()
		{
			if (!string.IsNullOrEmpty(objectID))
			{
				QHEvents.SendM2M_InteractQuest(nodeID, objectID);
			}
			PassNode();
			return false;
		}
	}
}
