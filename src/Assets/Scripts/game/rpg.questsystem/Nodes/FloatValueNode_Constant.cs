/*
 * Float source whose value is the stored fvalue, such as the delay DelayNode reads from input 1.
 */
using System.Runtime.Serialization;

namespace rpg.questsystem {
	
	public class FloatValueNode_Constant : FloatValueNode {

		public override string nodeType {
			get {
				return "floatValueConstantNode";
			}
		}
		[DataMember]
		public float fvalue {
			get;
			set;
		}

		public override float value {
			get {
				return fvalue;
			}
		}
	}
}
