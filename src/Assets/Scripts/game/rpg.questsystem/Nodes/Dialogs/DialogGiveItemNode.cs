/*
 * Data-only node with no inputs and one output, holding itemID and amount for a
 * DialogGiveItemsNode input to read.
 */
using System.Runtime.Serialization;

namespace rpg.questsystem {

	public class DialogGiveItemNode : DialogNode {

		public override string nodeType {
			get {
				return "dialogGiveItemNode";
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

		public DialogGiveItemNode() : base(0, 1) {
		}
	}
}
