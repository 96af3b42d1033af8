/*
 * Quest node that, on entry, sends a request to set the quest variable name to value and then
 * passes. It sends the request even when name or value is null or empty, since nothing checks them
 * first.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class VariableNode : Node
	{
		public override string nodeType
		{
			get { return "variableNode"; }
		}
		
		[DataMember]
		public string name { get; set; }
		
		[DataMember]
		public string value { get; set; }
		
		public VariableNode() :  base ( 1, 0 ) {}
		
		protected override bool OnEnter ()
		{
			QHEvents.SendM2M_SetQuestVariable (new QHEvents.SetQuestVariableParams()
			                                   { variable = name, value = value });
			PassNode();
			return false;
		}
	}
}
