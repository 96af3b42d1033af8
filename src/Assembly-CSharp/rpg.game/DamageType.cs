/*
 * Damage kinds: Unknown is 0 and each later member counts up by one, so Hit is 1 and Wave is 14.
 */
using pellavel;

namespace rpg.game {
    public enum DamageType {
        Unknown = 0,
        Hit,
        HitNotBlockable,
        Explosion,
        Poison,
        Fall,
        PoisonOnlyHero,
        Drown,
        Fire,
        Common,
        Magic,
        Freeze,
        Stun,
        Nitro,
        Wave
    }
}
