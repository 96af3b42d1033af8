/*
 * Bomb that can be carried and dropped. Dropping it from the hand starts a countdown of the item's
 * cooldown, and picking it up again stops the countdown. It explodes once, either when the
 * countdown ends or when fire or explosion damage destroys it. Exploding zeroes health, makes it
 * unavailable and sends an explode event naming the dropper. It is always saved and marked
 * changed.
 */
using rpg.game;
using rpg.gameitem;
using System.Runtime.Serialization;

namespace rpg.location
{
	public class Interactable_Bomb : Interactable_Transportable, IUpdatable, ITarget
	{
		[DataMember]
		public string dropperID { get; set; }

		[DataMember]
		float timeToExplode;
		[DataMember]
		bool dropped;
		[DataMember]
		bool exploded;

		public override BehaviorType type { get { return BehaviorType.iBomb; } }
		public override bool needSave { get { return true; } }
		public override bool changed { get { return true; } }
		public float maxHealth { get { return interactable.health; } }
		public float health { get; private set; }
		public float radius { get { return interactable.radius; } }
		public bool alive { get { return health > 0; } }
		public bool stationary { get { return false; } }
		public override bool availableForInteraction { get { return !exploded; } }
		bool IUpdatable.needUpdate { get { return true; } }

		protected override void OnInit (LocationObjectParams param)
		{
			base.OnInit(param);
			// Health is not saved, so a bomb loaded as exploded keeps health 0.
			if(!exploded) health = interactable.health;
			GameEvents.SubscribeForEvent<Interactable_Bomb>(QHEventType.M2A_DroppedFromHand, this, (me, e) => {
				// Drop and pick-up events reach every bomb, so each one checks that the event
				// names its own object ID.
				if(me.me.loid == e.asString) {
					me.timeToExplode = me.interactable.cooldown;
					me.dropped = true;
				}
			});
			GameEvents.SubscribeForEvent<Interactable_Bomb>(QHEventType.M2A_TakenToHand, this, (me, e) => {
				// Taking it back cancels the countdown only if it has not exploded yet.
				if(!me.exploded && me.dropped && e.asString == me.me.loid) {
					me.dropped = false;
					me.timeToExplode = 0;
				}
			});
		}

		protected override void OnDeinit ()
		{
			GameEvents.UnsubscribeEvent(QHEventType.M2A_DroppedFromHand, this);
			GameEvents.UnsubscribeEvent(QHEventType.M2A_TakenToHand, this);
			base.OnDeinit();
		}

		void IUpdatable.Update(float dt)
		{
			if(!dropped || exploded) return;
			timeToExplode -= dt;
			// With a cooldown of 3 and frames of 0.5 s, the sixth update reaches 0 and explodes.
			if(timeToExplode > 0) return;
			Explode();
		}

		void Explode()
		{
			// Both the countdown and damage can call Explode, so this guard makes it run once.
			if(exploded) return;
			exploded = true;
			health = 0;
			AvailableForInteractionChanged();
			QHEvents.SendM2M_Explode(me.loid, dropperID);
		}

		float ITarget.CalculateReceivedDamage(float damage, DamageType type, ITransformation attackerTransform, out float blockedDamage)
		{
			blockedDamage = 0;
			switch(type) {
				// Only explosion and fire damage hurt a bomb; every other type does nothing.
				case DamageType.Explosion:
				case DamageType.Fire:
					return damage;
			}
			return 0;
		}
		
		void ITarget.OnDamage(float damage, DamageType damageType)
		{
			var wasAlive = alive;
			health -= damage;
			if(wasAlive && !alive) Explode();
		}
		
		void ITarget.OnFreeze (float duration)
		{
		}
	}
}
