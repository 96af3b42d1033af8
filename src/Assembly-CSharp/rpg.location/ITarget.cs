/*
 * A damageable target with health, radius, alive and stationary flags. It computes the damage it
 * receives and reports the blocked part through an out value, and takes damage and freeze calls.
 */
using rpg.game;

namespace rpg.location {
    public interface ITarget {
        bool alive { get; }
        float health { get; }
        float maxHealth { get; }
        float radius { get; }
        bool stationary { get; }

        float CalculateReceivedDamage(float damage, DamageType type, ITransformation attackerTransform, out float blockedDamage);
        void OnDamage(float damage, DamageType damageType);
        void OnFreeze(float duration);
    }
}
