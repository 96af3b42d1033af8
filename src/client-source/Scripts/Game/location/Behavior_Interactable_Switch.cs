/*
 * Multi-position switch whose state is a position number from 0 to the item's value minus one.
 * Each completed interaction advances it by one and wraps round. For example, with a value of 3,
 * state 2 goes to 0, and an unparsable state counts as -1 and goes to 0.
 */
using rpg.game;
using rpg.gameitem;

namespace rpg.location
{
	public class Interactable_Switch : Interactable_StateMachine
	{
		public override BehaviorType type { get { return BehaviorType.iSwitch; } }
		public int switchPosition { get { return GetPosition(state); } }

		protected override void CompleteInteraction (IInteraction i)
		{
			base.CompleteInteraction(i);
			int pos = GetPosition(state) + 1;
			if(pos >= interactable.value) pos = 0;
			SetState(pos.ToString());
			interacted = true;
		}

		protected override bool IsValidState (string state)
		{
			var pos = GetPosition(state);
			return pos != -1;
		}

		int GetPosition(string state)
		{
			int pos = -1;
			if(!int.TryParse(state, out pos)) return -1;
			if(pos < 0 || pos >= interactable.value) return -1;
			return pos;
		}
	}
}
