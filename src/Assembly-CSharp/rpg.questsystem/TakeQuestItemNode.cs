/*
 * Quest node that, on entry, asks to take the quest item itemID, tagged with its nodeID, and then
 * passes; an empty itemID sends nothing, but the node still passes.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class TakeQuestItemNode : Node
	{
		public override string nodeType
		{
			get { return "takeQuestItemNode"; }
		}

		[DataMember]
		public string itemID { get; set; }

		public TakeQuestItemNode() :  base ( 1, 0 ) {}

		protected override bool OnEnter ()
		{
			if (!string.IsNullOrEmpty(itemID))
			{
				QHEvents.SendM2A_TakeQuestItem(nodeID, itemID);
			}
			PassNode();
			return false;
		}
	}
}
