/*
 * Base for nodes that only supply a float through value, with no inputs and one output.
 */
namespace rpg.questsystem {
	public abstract class FloatValueNode : Node {
		public override string nodeType {
			get {
				return "floatValueNode";
			}
		}

		public FloatValueNode() : base(0, 1) {
		}

		public abstract float value {
			get;
		}
	}
}
