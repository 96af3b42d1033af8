/*
 * Implements a pet's location behavior as a damage target. Health is split into a protection pool
 * and a pet pool, each stored as a fraction of the maximum from the pet game item and reset to
 * full by OnInit. Damage goes to protection first. The pet takes no damage for half a second after
 * initialization or while SetImmune is on, and requests its drop when a hit takes it from alive to
 * dead.
 */
using System.Runtime.Serialization;
using UnityEngine;

namespace rpg.location
{
    [DataContract]
    public class Pet : Behavior, ITarget
    {
        private double  m_creationTime;
        private float   m_petHealth;
        private float   m_protectionHealth;
        private bool    m_immune;

        public override BehaviorType type { get { return BehaviorType.Pet; } }

        public gameitem.Pet pet { get; private set; }

        /// <summary>
        /// Stored as a fraction: with a pet protectionHealth of 20, a stored 1.0 reads as 20, and
        /// setting 5 stores 0.25.
        /// </summary>
        public float protectionHealth
        {
            get { return  m_protectionHealth * pet.protectionHealth; }
            set { m_protectionHealth = value / pet.protectionHealth; }
        }
        public float petHealth
        {
            get { return m_petHealth * pet.petHealth; }
            set { m_petHealth = value / pet.petHealth; }
        }

        public float health { get { return petHealth + protectionHealth; } }
        public float maxHealth { get { return pet.fullHealth; } }
        public bool alive { get { return health > 0; } }

        public float radius { get { return pet.radius; } }
        public bool stationary { get { return false; } }

        private const double IMMUNE_TIME = 5e-1;
        /// <summary>
        /// True while less than IMMUNE_TIME, 0.5 seconds of game time, has passed since OnInit, or
        /// while the immune flag is set.
        /// </summary>
        private bool inImunne { get { return m_creationTime + IMMUNE_TIME > pellavel.GameTime.gameTime || m_immune; } }
        
        //////////////////////////////////////////////////////////////////////////
        public void SetImmune(bool immune)
        {
            m_immune = immune;
        }

        protected override void OnInit(LocationObjectParams param)
        {
            pet = me.gameItem.asPet;

            m_petHealth = 1.0f;
            m_protectionHealth = 1.0f;
            m_creationTime = pellavel.GameTime.gameTime;
        }

        void ITarget.OnDamage(float damage, game.DamageType damageType)
        {
            bool isAlive = alive;
            // The whole hit goes to protection while any remains, so protection 3 hit by 10
            // becomes -7 and the pet pool is untouched; health then sums both pools.
            if (protectionHealth > 0.0f)
                protectionHealth -= damage;
            else
                petHealth -= damage;

            // Comparing against the value taken before the hit means Die runs only on the
            // alive-to-dead transition, not on later hits.
            if (isAlive && !alive)
                Die(damageType);
        }
        float ITarget.CalculateReceivedDamage(float damage, game.DamageType damageType, game.ITransformation attackerTransform, out float blockedDamage)
        {
            blockedDamage = 0.0f;
            if (inImunne)
                return 0.0f;

            // Nitro and Fall damage never reach a pet; every other type passes through at full
            // value with nothing blocked.
            switch(damageType)
            {
                case game.DamageType.Nitro:
                case game.DamageType.Fall:
                    return 0.0f;
            }

            return damage;
        }
        void ITarget.OnFreeze(float duration)
        {
        }

        //////////////////////////////////////////////////////////////////////////
        private void Die(game.DamageType damageType)
        {
            if (string.IsNullOrEmpty(drop) == false)
            {
                game.QHEvents.SendM2M_Drop(me.loid, new game.QHEvents.DropParams()
                    {
                        dropID = drop,
                        position = me.transform.position
                    });
            }
        }
    }

}
