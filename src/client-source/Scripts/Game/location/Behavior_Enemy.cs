/*
 * Combat target for an enemy object. Health and protection are stored as fractions of the enemy
 * item's values and scaled when read or written. Damage drains protection first, then health. When
 * a hit takes the total to zero it sends a drop event, preferring the behavior's own drop ID over
 * the enemy item's. Damage is ignored for a short time after init and while the enemy is marked
 * immune.
 */
using UnityEngine;
using rpg.game;
using pellavel;
using rpg.gameitem;
using System.Runtime.Serialization;

namespace rpg.location
{
	[DataContract]
	public class Enemy	: Behavior, ITarget
	{
		/// <summary>
		/// Fractions of the enemy item's health and protection, where 1 means full; these are what
		/// get saved.
		/// </summary>
		[DataMember] float	eh;
		[DataMember] float	eph;
		double 				m_creationTime;
		bool 				m_immune;

		float _enemyHealth {
			get { return eh; }
			set { eh = value; }
		}
		float _protectionHealth {
			get { return eph; }
			set { eph = value; }
		}
    public override BehaviorType type { get { return BehaviorType.Enemy; } }
		public override bool changed { 
			get {
				// A boss counts as changed as soon as either fraction drops below 1.
				return base.changed || (enemy.isBoss && (_enemyHealth < 1 || _protectionHealth < 1));
			}
		}

		const double IMMUNE_TIME = 0.5;

		public rpg.gameitem.Enemy enemy { get; private set; }

		public float protectionHealth { 
			get { return _protectionHealth * enemy.protectionHealth; }
			set { _protectionHealth = value / enemy.protectionHealth; }
		}

		/// <summary>
		/// Scales the stored fraction by the item's value: a fraction of 0.5 with enemy health 200
		/// reads as 100, and setting 50 stores 0.25.
		/// </summary>
		public float enemyHealth {
			get { return _enemyHealth * enemy.enemyHealth; }
			set { _enemyHealth = value / enemy.enemyHealth; }
		}

		public float health { get { return enemyHealth + protectionHealth; } }
		public float maxHealth { get { return enemy.fullHealth; } }
		public bool alive { get { return health > 0; } }
		public float radius { get { return enemy.radius; } }
		public bool stationary { get { return enemy.stationary; } }
		public string enemyGroupID { get; set; }
		/// <summary>
		/// Immune for IMMUNE_TIME seconds of game time after OnInit, and also while SetImmune(true)
		/// holds.
		/// </summary>
		bool inImunne { get { return (m_creationTime + IMMUNE_TIME) > GameTime.gameTime || m_immune; } }

		public void SetImmune(bool immune)
		{
			m_immune = immune;
		}

		protected override void OnInit(LocationObjectParams param)
		{
			enemy = me.gameItem.asEnemy;
			m_creationTime = GameTime.gameTime;
			// A zero fraction, as on a fresh object, is set to full.
			if(_enemyHealth == 0) {
				_enemyHealth = 1;
			}
			if(_protectionHealth == 0) {
				_protectionHealth = 1;
			}
		}

		void ITarget.OnDamage(float damage, DamageType damageType)
		{
			var wasAlive = alive;

			// All of a hit goes to protection while any is left, and protection may go negative.
			// For example, protection 10 and health 100 hit for 30 leaves protection -20 and a
			// total of 80. Later hits then go to health.
			if(protectionHealth > 0) {
				protectionHealth -= damage;
			} else {
				enemyHealth -= damage;
			}

			// Only the hit that takes the total from above zero to zero or below calls Die, so
			// further hits on a dead enemy send no more drops.
			if(wasAlive && !alive) Die(damageType);
		}
		
		float ITarget.CalculateReceivedDamage (float damage, DamageType damageType, ITransformation attackerTransform, out float blockedDamage)
		{
			blockedDamage = 0;
			if(inImunne) return 0;
			switch(damageType) {
				case DamageType.Poison:
					var id = me.gameItem.itemID;
					// Items whose ID contains zombie or skeleton ignore poison. Freeze and stun
					// never hurt an enemy.
					if(id.Contains("zombie") || id.Contains("skeleton")) return 0;
					break;
				case DamageType.Freeze:
				case DamageType.Stun:
					return 0;
			}
			return damage;
		}
		
		void ITarget.OnFreeze (float duration)
		{
		}

		void Die(DamageType damageType)
		{
			string did = enemy.drop;
			// The behavior's own drop, when set, overrides the enemy item's drop.
			if(!string.IsNullOrEmpty(drop)) did = drop;
			if(!string.IsNullOrEmpty(did)) {
				QHEvents.SendM2M_Drop(me.loid, new QHEvents.DropParams() {
					dropID = did,
					position = me.transform.position
				});
			}
		}
	}
}
