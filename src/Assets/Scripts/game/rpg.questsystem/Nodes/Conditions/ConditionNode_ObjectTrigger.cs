/*
 * Polled on each read: true while callbacks.inTrigger reports object objectID inside trigger
 * triggerID. The result is false whenever either ID is empty.
 */
using System.Runtime.Serialization;

namespace rpg.questsystem {

	public class ConditionNode_ObjectTrigger : ConditionNode {

		public override string nodeType {
			get {
				return "conditionObjectTriggerNode";
			}
		}
		[DataMember]
		public string triggerID {
			get;
			set;
		}
		[DataMember]
		public string objectID {
			get;
			set;
		}

		public override string objectPointerID {
			get {
				return objectID;
			}
		}
		public override bool conditionResult {
			get {
				if (string.IsNullOrEmpty(triggerID) || string.IsNullOrEmpty(objectID)) {
					return false;
				}
				return callbacks.inTrigger(triggerID, objectID);
			}
		}
	}
}
