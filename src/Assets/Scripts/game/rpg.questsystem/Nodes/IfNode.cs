/*
 * Branches quest flow: output 0 when the condition on input 1 holds, output 1 otherwise or when
 * none is connected.
 */
namespace rpg.questsystem {

	public class IfNode : Node {

		public override string nodeType {
			get {
				return "ifNode";
			}
		}

		public IfNode() : base(2, 2) {
		}

		protected override void OnInit(NodeState state) {
			base.OnInit(state);
			m_condition = GetInNode<ConditionNode>(1);
		}

		protected override bool OnEnter() {
			if (m_condition != null) {
				m_condition.Enter();
			}
			// The single-element index array is reused on every entry instead of being rebuilt.
			m_result[0] = (m_condition != null && m_condition.conditionResult) ? 0 : 1;
			PassNode(m_result);
			return true;
		}

		private ConditionNode m_condition;
		private int[] m_result = new int[1];
	}
}
