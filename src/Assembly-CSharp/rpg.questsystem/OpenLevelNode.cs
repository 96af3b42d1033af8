/*
 * Quest node that, on entry, sends an open-location message for levelID tagged with its nodeID and
 * then passes; an empty levelID skips the message but not the pass.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class OpenLevelNode : Node
	{
		public override string nodeType
		{
			get { return "openLevelNode"; }
		}

		[DataMember]
		public string levelID { get; set; }

		public OpenLevelNode() :  base ( 1, 0 ) {}

		protected override bool OnEnter ()
		{
			if (!string.IsNullOrEmpty(levelID))
			{
				QHEvents.SendM2A_OpenLocation(nodeID, levelID);
			}
			PassNode();
			return false;
		}
	}
}
