/*
 * Quest node that, on entry, broadcasts the named decoration event without its nodeID and then
 * passes; an empty eventName sends nothing, but the node still passes.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class SendDecorationEventNode : Node
	{
		public override string nodeType
		{
			get { return "sendDecorationEventNode"; }
		}

		[DataMember]
		public string eventName { get; set; }

		public SendDecorationEventNode() :  base ( 1, 0 ) {}

		protected override bool OnEnter ()
		{
			if (!string.IsNullOrEmpty (eventName))
			{
				QHEvents.SendM2A_DecorationEvent (eventName);
			}
			PassNode ();
			return false;
		}
	}
}
