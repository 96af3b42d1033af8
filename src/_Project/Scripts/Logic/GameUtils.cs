/*
 * Static combat and item helpers: armor-scaled damage with a floor of 1, a frontal block test,
 * linear explosion falloff for damage and pushback, quick-panel eligibility, and a melee range
 * test.
 */
using System;
using rpg.gameitem;
using UnityEngine;

namespace rpg.game
{
    public static class GameUtils
    {
        const float ARMOR_DAMAGE_DEMULTIPLIER = 0.06f;

        const float EXPLOSION_DAMAGE_TO_PUSHBACK = 0.05f;

        /// <summary>
        /// Poison, Fall and Wave damage bypass armor, while every other damage type is reduced by
        /// it.
        /// </summary>
        public static bool IsDamageReducedByArmor(DamageType type)
        {
            return !(type == DamageType.Poison || type == DamageType.Fall || type == DamageType.Wave);
        }

        public static bool IsDamageBlocked(ITransformation heroTransform, Position attackerPos)
        {
            Position dir = attackerPos - heroTransform.position;
            
            dir = dir.normalized;
            
            Vector3 attackFrom = dir.asVector;

            // Blocked when the direction to the attacker lies within 80 degrees of the hero's
            // forward vector, a 160-degree frontal arc.
            return Vector3.Angle(heroTransform.rotation.asQuaternion * Vector3.forward, attackFrom) < 80;
        }

        public static float CalculateDamage(float damage, DamageType type, float armor, float damageDemultiplier = 1.0f)
        {
            return CalculateDamage(damage, IsDamageReducedByArmor(type) ? armor : 0, damageDemultiplier);
        }

        /// <summary>
        /// The reduction 0.06a/(1+0.06a) approaches but never reaches full reduction. For example,
        /// armor 50 gives 3/4 reduction, so 100 damage becomes 25. The floor of 1 means every hit
        /// deals at least 1, even with a demultiplier of 0.
        /// </summary>
        public static float CalculateDamage(float damage, float armor, float damageDemultiplier = 1.0f)
        {
            float armorDemult = (1.0f - ARMOR_DAMAGE_DEMULTIPLIER * armor / (1.0f + ARMOR_DAMAGE_DEMULTIPLIER * armor));
            
            damage *= armorDemult * damageDemultiplier;

            if (damage <= 1)
            {
                damage = 1;
            }

            return damage;
        }
        
        /// <summary>
        /// Falls off linearly from full damage at the center to zero at explosionRadius and is
        /// clamped to 0 beyond it. For example, 100 damage with radius 10 at distance 4 gives 60.
        /// </summary>
        public static float CalculateExplosionDamage(float distance, float explosionDamage, float explosionRadius)
        {
            float damage = explosionDamage * (1.0f - (distance / explosionRadius));

            if (damage <= 0)
            {
                damage = 0;
            }

            return damage;
        }

        /// <summary>
        /// Scales with the square root of damage, so 100 damage gives 10 × 0.05 = 0.5 at the
        /// center, with the same linear falloff and clamp as the damage.
        /// </summary>
        public static float CalculateExplosionPushback(float distance, float explosionDamage, float explosionRadius)
        {
            float pushback = (float)Math.Sqrt(explosionDamage) * EXPLOSION_DAMAGE_TO_PUSHBACK * (1.0f - (distance / explosionRadius));

            if (pushback <= 0)
            {
                pushback = 0;
            }

            return pushback;
        }
        
        /// <summary>
        /// Heal items qualify only with a positive itemValue, while explosions and traps always
        /// qualify; every other item type and GameItem type does not.
        /// </summary>
        public static bool IsQuickPanelItem(GameItem gi)
        {
            if (!gi)
            {
                return false;
            }

            switch (gi.type)
            {
                case GameItem.Type.Item:
                {
                    Item item = gi.asItem;
                    
                    switch (item.itemType)
                    {
                        case Item.ItemType.Heal:
                            return item.itemValue > 0;
                        case Item.ItemType.Explosion:
                            return true;
                        case Item.ItemType.Trap:
                            return true;
                    }

                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Subtracts both the target's radius and this radius from the value returned by
        /// Helpers.GetDist2 before comparing it with meleeDistance.
        /// </summary>
        public static bool IsAtMeleeDistance(Vector3 pos, float radius, gameobject.SceneTarget target, float meleeDistance)
        {
            return Helpers.GetDist2(pos, target.GetPosition()) - target.target.radius - radius <= meleeDistance;
        }

        /// <summary>
        /// Unity reports eulerAngles in degrees, so the yaw is converted to radians here.
        /// </summary>
        public static float RotationY(Transform transform)
        {
            return transform.eulerAngles.y * Mathf.Deg2Rad;
        }
    }
}
