/*
 * Quest condition that compares the current game mode from callbacks with a configured mode on
 * every read.
 */
using System.Runtime.Serialization;
using rpg.gameobject;
using rpg.game;

namespace rpg.questsystem {
public class ConditionNode_GameMode: ConditionNode {
	public override string nodeType { get { return "conditionGameModeNode"; } }
	[DataMember] public GameMode gameMode { get; set; }

	public override bool conditionResult { get { return callbacks.gameMode == gameMode; } }
}
}
