/*
 * Quest node with one input and no outputs that does all its work on entry. It sends a
 * complete-achievement event when an id is set, then passes, and returns false from OnEnter.
 */
using System;
using System.Runtime.Serialization;
using rpg.game;

namespace rpg.questsystem {
public class CompleteAchievementNode: Node {
	public override string nodeType { get { return "completeAchievementNode"; } }
	[DataMember] public string achievementID { get; set; }

//-------------------------------------------------------------------------------

	public CompleteAchievementNode(): base(1, 0) {}

//-------------------------------------------------------------------------------

	protected override bool OnEnter() {
		if (!String.IsNullOrEmpty(achievementID)) {
			QHEvents.SendM2A_CompleteAchievement(achievementID);
		}
		PassNode();
		return false;
	}
}
}
