/*
 * Closes a dialog: reports the end and marks the NPC's dialog unavailable, then passes on.
 */
using rpg.game;

namespace rpg.questsystem {

	public class DialogEndNode : DialogNode {

		public override string nodeType {
			get {
				return "dialogEndNode";
			}
		}

		/// <summary>
		/// Takes the NPC but does not forward it, so NPC propagation stops here.
		/// </summary>
		protected override void SetNPC(string npcID, System.Collections.Generic.HashSet<string> seenNodes) {
			npc = npcID;
		}

		protected override bool OnEnter() {
			if (!base.OnEnter()) {
				return false;
			}
			QHEvents.SendM2A_DialogEnd(nodeID, npc);
			QHEvents.SendM2A_DialogAvailable(npc, new QHEvents.DialogAvailableParams {
				nodeID = nodeID,
				available = false
			});
			PassNode();
			return true;
		}
	}
}
