/*
 * Compares the player's current count of one item against amount using compOp. The count is
 * fetched through callbacks.getItemAmount on every read. An empty itemID makes the boolean result
 * false and the relative result 0.
 */
using System.Runtime.Serialization;
using pellavel.math;

namespace rpg.questsystem {

	public class ConditionNode_Item : ConditionNode {

		public enum CompOp {
			GreaterOrEqual,
			Greater,
			Less,
			LessOrEqual,
			Equal
		}
		public override string nodeType {
			get {
				return "conditionItemNode";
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
		[DataMember]
		public CompOp compOp {
			get; 
			set;
		}

		public override bool conditionResult {
			get {
				if (string.IsNullOrEmpty(itemID)) {
					return false;
				}
				int curItemAmount = callbacks.getItemAmount(itemID);
				switch (compOp) {
					case CompOp.GreaterOrEqual: return curItemAmount >= amount;
					case CompOp.Greater: return curItemAmount > amount;
					case CompOp.Less: return curItemAmount < amount;
					case CompOp.LessOrEqual: return curItemAmount <= amount;
					case CompOp.Equal: return curItemAmount == amount;
				}
				// Reached only for a CompOp value outside the five named ones.
				return false;
			}
		}

		/// <summary>
		/// Progress ratio, given only for the two at-least operators; every other operator reports
		/// 0. Owning 3 of a required 5 gives 3 / 5 = 0.6, and owning 7 gives 1.4, which Clamp(0, 1)
		/// brings to 1.
		/// </summary>
		public override float conditionResultRelative {
			get {
				if (string.IsNullOrEmpty(itemID)) {
					return 0;
				}
				// Read into a float so the division keeps its fraction; as ints, 3 / 5 would give
				// 0.
				float curItemAmount = callbacks.getItemAmount(itemID);
				switch (compOp) {
					case CompOp.GreaterOrEqual: return (curItemAmount / amount).Clamp(0, 1);
					case CompOp.Greater: return (curItemAmount / amount).Clamp(0, 1);
				}
				return 0;
			}
		}
	}
}
