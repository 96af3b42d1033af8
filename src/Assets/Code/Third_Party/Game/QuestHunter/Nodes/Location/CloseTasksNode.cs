/*
 * Quest node that, on entry, sends a close-tasks event with its own node id and the NPC id, then
 * passes. The event is sent even when npcID is empty.
 */
using System.Runtime.Serialization;
using rpg.game;

namespace rpg.questsystem {
public class CloseTasksNode: Node {
	public override string nodeType { get { return "closeTasksNode"; } }
	[DataMember] public string npcID { get; set; }

//-------------------------------------------------------------------------------

	public CloseTasksNode(): base(1, 0) {}

//-------------------------------------------------------------------------------

	protected override bool OnEnter() {
		QHEvents.SendM2A_CloseTasks(nodeID, npcID);
		PassNode();
		return false;
	}
}
}
