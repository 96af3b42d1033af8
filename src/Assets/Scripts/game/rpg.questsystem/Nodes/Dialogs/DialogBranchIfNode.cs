/*
 * Switches two ways on the condition wired to input 1: output 0 when it holds, output 1 otherwise
 * or when none is connected. Besides routing flow, GetSpeech forwards to the speech of the chosen
 * branch, so a DialogBranchNode option can depend on a condition.
 */
namespace rpg.questsystem {

	public class DialogBranchIfNode : DialogSpeechProviderNode {

		public override string nodeType {
			get {
				return "dialogBranchIfNode";
			}
		}

		public DialogBranchIfNode() : base(2, 2) {
		}

		public override DialogSpeechNode GetSpeech() {
			if (m_condition != null) {
				// Enter is called before conditionResult is read, so the condition gets its entry
				// step first.
				m_condition.Enter();
			}
			var dialogNode = m_condition != null && m_condition.conditionResult ?
				GetOutNode<DialogSpeechProviderNode>(0) :
				GetOutNode<DialogSpeechProviderNode>(1);
			if (dialogNode == null) {
				return null;
			}
			return dialogNode.GetSpeech();
		}

		protected override void OnInit(NodeState state) {
			base.OnInit(state);
			m_condition = GetInNode<ConditionNode>(1);
		}

		protected override bool OnEnter() {
			if (m_condition != null) {
				m_condition.Enter();
			}
			PassNode((m_condition != null && m_condition.conditionResult) ? 0 : 1);
			return true;
		}

		private ConditionNode m_condition;
	}
}
