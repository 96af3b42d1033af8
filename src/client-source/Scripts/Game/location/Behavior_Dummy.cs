/*
 * Behavior with the Dummy type that never asks to be saved.
 */
using rpg.gameitem;

namespace rpg.location
{
	public class Dummy : Behavior
	{
		public override BehaviorType type { get { return BehaviorType.Dummy; } }
		public override bool needSave { get { return false; } }
	}
}
