/*
 * Trigger with the Platform type and no behavior of its own.
 */
using rpg.game;
using rpg.gameitem;

namespace rpg.location
{
	public class Interactable_Platform : Interactable_Trigger
	{
		public override BehaviorType type { get { return BehaviorType.iPlatform; } }
	}
}
