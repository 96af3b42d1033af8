/*
 * Quest node that, on entry, asks for the music track to play, tagged with its nodeID, and then
 * passes; an empty music name skips the message but not the pass.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class PlayMusicNode : Node
	{
		public override string nodeType
		{
			get { return "playMusicNode"; }
		}

		[DataMember]
		public string music { get; set; }

		public PlayMusicNode() :  base ( 1, 0 ) {}

		protected override bool OnEnter ()
		{
			if (!string.IsNullOrEmpty(music))
			{
				QHEvents.SendM2A_PlayMusic (nodeID, music);
			}
			PassNode();
			return false;
		}
	}

}
