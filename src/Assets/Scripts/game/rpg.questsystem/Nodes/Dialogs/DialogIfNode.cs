/*
 * Routes dialog flow to output 0 when the condition on input 1 holds and to output 1 otherwise.
 * Enter is called on the condition first, and with no condition the flow takes output 1.
 */
namespace rpg.questsystem {
	public class DialogIfNode : DialogNode {

		public override string nodeType {
			get {
				return "dialogIfNode";
			}
		}

		public DialogIfNode() : base(2, 2) {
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
