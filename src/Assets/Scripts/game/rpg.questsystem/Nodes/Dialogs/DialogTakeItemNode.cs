/*
 * Sends a request with this node's ID to take amount of itemID, then passes on. The node has one
 * input and no outputs, and, like the other output-less nodes here, its OnEnter returns false.
 */
using rpg.game;
using System.Runtime.Serialization;

namespace rpg.questsystem {
	public class DialogTakeItemNode : Node {
		public override string nodeType {
			get {
				return "dialogTakeItemNode";
			}
		}
		[DataMember]
		public string itemID {
			get;
			set;
		}
		[DataMember]
		public int amount {
			get;
			set;
		}

		public DialogTakeItemNode() : base(1, 0) {
		}

		protected override bool OnEnter() {
			QHEvents.SendM2M_DialogTakeItem(nodeID, new QHEvents.DialogTakeItemParams {
				itemID = itemID,
				amount = amount
			});
			PassNode();
			return false;
		}
	}
}
