/*
 * Holds when the quest variable called name equals value as an ordinal string comparison. The
 * variable is read through callbacks.getVariable on each check, and an empty name never holds.
 */
using System.Runtime.Serialization;

namespace rpg.questsystem {

	public class ConditionNode_Variable : ConditionNode {

		public override string nodeType {
			get {
				return "conditionVariableNode";
			}
		}
		[DataMember]
		public string name {
			get;
			set;
		}
		[DataMember]
		public string value {
			get;
			set;
		}
		public override bool conditionResult {
			get {
				if (string.IsNullOrEmpty(name)) {
					return false;
				}
				return callbacks.getVariable(name) == value;
			}
		}
	}
}
