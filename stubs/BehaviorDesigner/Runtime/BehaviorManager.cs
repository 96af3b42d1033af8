// Stand-in for Behavior Designer's BehaviorManager (BehaviorDesigner.Runtime): ticks a behavior's tree.
namespace BehaviorDesigner.Runtime {
	public class BehaviorManager {
		public static BehaviorManager instance { get; } = new BehaviorManager();

		public void Tick(Behavior behavior) {
			if (behavior) behavior.Tick();
		}
	}
}
