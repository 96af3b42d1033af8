/*
 * Serializable save record for one node, holding its passed flag and an int array next; node types
 * derive from it to store extra fields.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;
using Node = rpg.questsystem.Node;

namespace rpg.questsystem
{
	[DataContract]
	public class NodeState
	{
		[DataMember]
		public bool passed { get; set; }

		[DataMember]
		public int[] next { get; set; }
	}
}
