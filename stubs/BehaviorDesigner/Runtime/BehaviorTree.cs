// Stand-in for Behavior Designer's BehaviorTree component (BehaviorDesigner.Runtime).
namespace BehaviorDesigner.Runtime {
	public class BehaviorTree : Behavior { }
}
