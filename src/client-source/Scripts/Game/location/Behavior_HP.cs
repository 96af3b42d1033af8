/*
 * Plain health pool for a stationary destructible object, filled from its HP item on init. Poison,
 * freeze and stun do no damage. When a hit takes health from above zero to zero or below, it sends
 * a drop event at the object's position, using the behavior's drop or else the item's drop.
 */
using rpg.game;
using rpg.gameitem;
using System.Runtime.Serialization;

namespace rpg.location
{
	[DataContract]
	public class HP : Behavior, ITarget
	{
		public override BehaviorType type { get { return BehaviorType.HP; } }

		public rpg.gameitem.HP hp { get; private set; }
		public float health { get; private set; }
		public float maxHealth { get { return hp.health; } }
		public bool alive { get { return health > 0; } }
		public float radius { get { return hp.radius; } }
		public bool stationary { get { return true; } }

		protected override void OnInit (LocationObjectParams param)
		{
			base.OnInit(param);
			hp = me.gameItem.asHP;
			health = hp.health;
		}
		
		float ITarget.CalculateReceivedDamage(float damage, DamageType damageType, ITransformation attackerTransform, out float blockedDamage)
		{
			blockedDamage = 0;
			switch(damageType) {
				case DamageType.Poison:
				case DamageType.Freeze:
				case DamageType.Stun:
					return 0;
			}
			return damage;
		}
		
		void ITarget.OnDamage(float damage, DamageType damageType)
		{
			var wasAlive = alive;
			// Health is not clamped and can go below zero; alive checks only the sign.
			health -= damage;
			if(wasAlive && !alive) {
				string _drop = string.IsNullOrEmpty(drop) ? hp.drop : drop;
				if(!string.IsNullOrEmpty(_drop)) {
					QHEvents.SendM2M_Drop(me.loid, new QHEvents.DropParams() {
						dropID = _drop,
						position = me.transform.position
					});
				}
			}
		}
		
		void ITarget.OnFreeze (float duration)
		{
		}
	}
}
