/*
 * Quest node that, on entry, asks for the cutscene to play, tagged with its nodeID, and then
 * passes; an empty or null cutscene name sends nothing, but the node still passes.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class PlayCutsceneNode : Node
	{
		public override string nodeType
		{
			get { return "playCutsceneNode"; }
		}

		[DataMember]
		public string cutscene { get; set; }

		public PlayCutsceneNode() :  base ( 1, 0 ) {}

		protected override bool OnEnter ()
		{
			if (!string.IsNullOrEmpty(cutscene))
			{
				QHEvents.SendM2A_PlayCutscene (nodeID, cutscene);
			}
			PassNode();
			return false;
		}
	}
}
