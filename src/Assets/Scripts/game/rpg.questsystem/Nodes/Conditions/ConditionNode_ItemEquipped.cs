/*
 * Holds while the item named by itemID is equipped, asked through callbacks.isItemEquipped at each
 * read. An empty itemID never holds, and the relative result is just 1 or 0.
 */
using System.Runtime.Serialization;

namespace rpg.questsystem {

	public class ConditionNode_ItemEquipped : ConditionNode {

		public override string nodeType {
			get {
				return "conditionItemEquippedNode";
			}
		}
		[DataMember]
		public string itemID {
			get;
			set;
		}

		public override bool conditionResult {
			get {
				if (string.IsNullOrEmpty(itemID)) {
					return false;
				}
				return callbacks.isItemEquipped(itemID);
			}
		}

		public override float conditionResultRelative {
			get {
				return conditionResult ? 1 : 0;
			}
		}
	}
}
