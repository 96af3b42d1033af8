/*
 * Interactable with the LocationDoor type that is never saved or marked changed; all interaction
 * logic is the base class's.
 */
using rpg.game;
using pellavel;
using rpg.gameitem;

namespace rpg.location
{
	public class Interactable_LocationDoor : Interactable
	{
		public override BehaviorType type { get { return BehaviorType.iLocationDoor; } }
		public override bool needSave { get { return false; } }
		public override bool changed { get { return false; } }
	}
}
