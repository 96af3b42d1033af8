// Stand-in for Behavior Designer's editor namespace (BehaviorDesigner.Designer), which the scripts import but do not call.
namespace BehaviorDesigner.Designer {
	internal static class Designer { }
}
