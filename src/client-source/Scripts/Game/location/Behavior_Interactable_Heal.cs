/*
 * One-time object that heals the interacting actor by the item's value on completion, before the
 * base marks it used and unavailable.
 */
using rpg.game;

namespace rpg.location
{
	public class Interactable_Heal : Interactable_OneTime
	{
		public override BehaviorType type { get { return BehaviorType.iHeal; } }
		
		protected override void CompleteInteraction(IInteraction i)
		{
			QHEvents.SendA2A_Heal(i.actorID, new QHEvents.HealParam() {
				value = interactable.value
				, healer = me.loid
			});
			base.CompleteInteraction(i);
		}
	}
}
