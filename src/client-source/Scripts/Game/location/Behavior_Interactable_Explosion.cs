/*
 * Carryable object that explodes once when damage of any type takes its health from above zero to
 * zero or below. On exploding it becomes unavailable for interaction and sends an explode event
 * with no dropper. Only the exploded flag is saved; health refills on init unless it has already
 * exploded.
 */
using UnityEngine;
using rpg.game;
using rpg.gameitem;
using System.Runtime.Serialization;

namespace rpg.location
{
	public class Interactable_Explosion : Interactable_Transportable, ITarget
	{
		[DataMember]
		bool exploded;

		public override BehaviorType type { get { return BehaviorType.iExplosion; } }
		public override bool needSave { get { return true; } }
		public override bool changed { get { return true; } }
		public float maxHealth { get { return interactable.health; } }
		public float health { get; private set; }
		public float radius { get { return interactable.radius; } }
		public bool alive { get { return health > 0; } }
		public bool stationary { get { return false; } }
		public override bool availableForInteraction { get { return !exploded; } }

		protected override void OnInit (LocationObjectParams param)
		{
			base.OnInit(param);
			if(!exploded) health = interactable.health;
		}

		float ITarget.CalculateReceivedDamage(float damage, DamageType type, ITransformation attackerTransform, out float blockedDamage)
		{
			blockedDamage = 0;
			return damage;
		}
		
		void ITarget.OnDamage(float damage, DamageType damageType)
		{
			var wasAlive = alive;
			health -= damage;
			if(wasAlive && !alive) {
				exploded = true;
				AvailableForInteractionChanged();
				QHEvents.SendM2M_Explode(me.loid, null);
			}
		}
		
		void ITarget.OnFreeze (float duration)
		{
		}
	}
}
