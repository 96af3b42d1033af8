/*
 * Serializable snapshot of a quest system: the saved state of each node keyed by a string, plus
 * the string IDs of the current nodes.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;
using NodeState = rpg.questsystem.NodeState;

namespace rpg.questsystem
{
	[DataContract]
	public class QuestSystemState
	{
		[DataMember]
		public Dictionary<string, NodeState> nodeStates { get; set; }

		[DataMember]
		public string[] currentNodes { get; set; }

		public QuestSystemState ()
		{
			rpg.game.AotHelper.EnsureDictionary<string, NodeState>();
		}
	}
}
