/*
 * State-machine object whose only valid states are open and closed, with no extra logic on
 * interaction.
 */
using rpg.game;
using rpg.gameitem;

namespace rpg.location
{
	public class Interactable_Gate : Interactable_StateMachine
	{
		public override BehaviorType type { get { return BehaviorType.iGate; } }

		protected override bool IsValidState(string state)
		{
			return state == "open" || state == "closed";
		}
	}
}
