/*
 * Quest node that, on entry, requests loading sceneName with its nodeID attached and then passes;
 * an empty or null name sends nothing, but the node still passes.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	public class LoadSceneNode : Node
	{
		public override string nodeType
		{
			get { return "loadSceneNode"; }
		}

		[DataMember]
		public string sceneName { get; set; }

		public LoadSceneNode() : base (1, 0) { }

		protected override bool OnEnter ()
		{
			if (!string.IsNullOrEmpty(sceneName))
			{
				QHEvents.SendM2M_LoadScene(nodeID, sceneName);
			}
			PassNode();
			return false;
		}
	}
}
