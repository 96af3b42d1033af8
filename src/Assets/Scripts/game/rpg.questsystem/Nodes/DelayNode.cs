/*
 * Waits a number of seconds taken from the FloatValueNode on input 1, then passes its single
 * output.
 */
namespace rpg.questsystem {
	public class DelayNode : Node {

		public override string nodeType {
			get {
				return "delayNode";
			}
		}

		public DelayNode() : base(2, 1) {
		}

		protected override bool OnEnter() {
			m_time = 0;
			// With no value node connected the delay is 0, so the first update passes.
			m_delay = (GetInNode<FloatValueNode>(1)?.value).GetValueOrDefault();
			return true;
		}

		protected override bool OnUpdate(float dt) {
			// A delay of 2.5 with dt 0.5 passes on the fifth update, when m_time reaches 2.5.
			m_time += dt;
			if (m_time < m_delay) {
				return false;
			}
			PassNode();
			return true;
		}
		private float m_delay;
		private float m_time;
	}
}
