// Stand-in for Behavior Designer's FloatComparison task (BehaviorDesigner.Runtime.Tasks.Unity.Math): its Operation enum, which the scripts use.
namespace BehaviorDesigner.Runtime.Tasks.Unity.Math {
	public class FloatComparison : Conditional {
		public enum Operation { LessThan, LessThanOrEqualTo, EqualTo, NotEqualTo, GreaterThanOrEqualTo, GreaterThan }
	}
}
