/*
 * True while callbacks.inTriggerRegex reports a match for the compiled pattern inside trigger
 * triggerID.
 */
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace rpg.questsystem {

	public class ConditionNode_ObjectTriggerRegex : ConditionNode {

		public override string nodeType {
			get {
				return "conditionObjectTriggerRegexNode";
			}
		}
		[DataMember]
		public string triggerID {
			get;
			set;
		}
		[DataMember]
		public string pattern {
			get;
			set;
		}

		public override bool conditionResult {
			get {
				if (m_regex == null) {
					return false;
				}
				return callbacks.inTriggerRegex(triggerID, m_regex);
			}
		}

		/// <summary>
		/// The Regex is built once here, so later edits to pattern are not seen. With either field
		/// empty it stays null and the condition reads false, and an invalid pattern makes the
		/// Regex constructor throw.
		/// </summary>
		protected override void OnInit(NodeState state) {
			if (string.IsNullOrEmpty(triggerID) || string.IsNullOrEmpty(pattern)) {
				return;
			}
			m_regex = new Regex(pattern);
		}

		private Regex m_regex;
	}
}
