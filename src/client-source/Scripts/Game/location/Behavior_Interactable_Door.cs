/*
 * One-way door: a completed interaction opens it, after which it is unavailable and refuses every
 * state change.
 */
using rpg.game;

namespace rpg.location
{
	public class Interactable_Door : Interactable_StateMachine
	{
		public override BehaviorType type { get { return BehaviorType.iDoor; } }
		public override bool availableForInteraction { get { return !interacted; } }

		protected override void CompleteInteraction(IInteraction i)
		{
			base.CompleteInteraction(i);
			AvailableForInteractionChanged();
			SetState("open");
		}

		protected override bool IsValidState(string state)
		{
			// Once interacted, no state is valid, so set-state events can no longer close it.
			if(!availableForInteraction) return false;
			return state == "open" || state == "closed";
		}
	}
}
