/*
 * Heals any number of actors at once and gradually. The amount to heal arrives as the interaction
 * parameter, and the duration follows from the item's heal rate.
 */
using UnityEngine;
using rpg.game;
using rpg.gameitem;

namespace rpg.location
{
	public class Interactable_HealingPoint : Interactable
	{
		public override BehaviorType type { get { return BehaviorType.iHealingPoint; } }
		protected override bool needUpdate { get { return true; } }
		protected override bool allowMultipleInteractions { get { return true; } }

		protected override void StartInteraction(IInteraction i)
		{
			// For example, 30 to heal at a rate of 10 lasts 3 s, and anything under 0.5 s is
			// raised to 0.5 s.
			i.duration = i.paramAsFloat / interactable.value;
			if(i.duration < 0.5f)
				i.duration = 0.5f;

			i.data = (float)0; // healed
			base.StartInteraction(i);
		}

		protected override void CompleteInteraction(IInteraction i)
		{
			SentHeal(true, i);
			base.CompleteInteraction(i);
		}

		protected override void OnUpdate(float dt, IInteraction i)
		{
			SentHeal(false, i);
		}

		void SentHeal(bool final, IInteraction i)
		{
			float healed = (float)i.data;
			// Sends heals in chunks of at least 1 from the progress so far, and the final call
			// sends whatever remains; progress 0.5 of 30 with 12 already healed sends 3.
			float healProg = i.interactionProgress * i.paramAsFloat - healed;
			if(!final) {
				if(healProg < 1) return;
			}
			i.data = healed + healProg;
			QHEvents.SendA2A_Heal(i.actorID, new QHEvents.HealParam() {
				value = healProg
				, healer = me.loid
			});
		}
	}
}
