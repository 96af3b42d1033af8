/*
 * Base for carryable interactables; it is never saved or marked changed unless a subclass
 * overrides that.
 */
using rpg.game;

namespace rpg.location
{
	public class Interactable_Transportable : Interactable
	{
		public override BehaviorType type { get { return BehaviorType.iTransportable; } }
		public override bool needSave { get { return false; } }
		public override bool changed { get { return false; } }
	}
}
