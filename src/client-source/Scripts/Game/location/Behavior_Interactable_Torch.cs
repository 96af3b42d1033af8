/*
 * Interactable with the Torch type that relies entirely on the base interaction logic.
 */
using rpg.game;
using rpg.gameitem;

namespace rpg.location
{
	public class Interactable_Torch : Interactable
	{
		public override BehaviorType type { get { return BehaviorType.iTorch; } }
	}
}
