/*
 * Sends itemID with this node's ID to be given as a quest item, then passes on. An empty itemID
 * skips the send.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {
	public class GiveQuestItemNode : Node {

		public override string nodeType {
			get {
				return "giveQuestItemNode";
			}
		}
		[DataMember]
		public string itemID {
			get;
			set;
		}

		public GiveQuestItemNode() : base(1, 0) {
		}

		protected override bool OnEnter() {
			if (!string.IsNullOrEmpty(itemID)) {
				QHEvents.SendM2A_GiveQuestItem(nodeID, itemID);
			}
			PassNode();
			return false;
		}
	}
}
