/*
 * Interactable whose availability is set by dialog-available events addressed to its object. Each
 * event stores the flag, which is saved, and announces the change. While available, the object
 * also counts as changed.
 */
using UnityEngine;
using rpg.game;
using rpg.gameitem;
using System.Runtime.Serialization;

namespace rpg.location
{
	public class Interactable_NPC : Interactable
	{
		[DataMember]
		bool available;

		public override BehaviorType type { get { return BehaviorType.iNPC; } }
		public override bool changed { get { return base.changed || available; } }
		public override bool availableForInteraction { get { return available; } }

		protected override void OnInit (LocationObjectParams param)
		{
			base.OnInit(param);
			GameEvents.SubscribeForReceiver<Interactable_NPC>(me.loid, this, (me, e) => {
				var et = e.eventType;
				if(et == QHEventType.M2A_DialogAvailable) {
					var p = e.As<QHEvents.DialogAvailableParams>();
					me.available = p.available;
					me.AvailableForInteractionChanged();
				}
			});
		}

		protected override void OnDeinit ()
		{
			GameEvents.UnsubscribeReceiver(me.loid, this);
		}
	}
}
