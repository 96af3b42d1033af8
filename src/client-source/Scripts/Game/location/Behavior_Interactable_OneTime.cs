/*
 * Interactable that completes once: after the first completion it reports itself unavailable and
 * announces that.
 */
using rpg.gameitem;

namespace rpg.location
{
	public class Interactable_OneTime : Interactable
	{
		public override BehaviorType type { get { return BehaviorType.iOneTime; } }
		public override bool availableForInteraction { get { return !interacted; } }

		protected override void CompleteInteraction(IInteraction i)
		{
			base.CompleteInteraction(i);
			AvailableForInteractionChanged();
		}
	}
}
