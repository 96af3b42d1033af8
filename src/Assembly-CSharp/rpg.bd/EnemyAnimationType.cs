/*
 * Lists enemy animation kinds, each tagged with a StringEnum string except None. The numbers do
 * not follow declaration order: Melee2 is 9, Activation 10, Cast2 11 and RangedAttack2 12. Any
 * stored or compared integer depends on these exact values, not on member position.
 */
using UnityEngine;
using pellavel;

namespace rpg.bd
{
    public enum EnemyAnimationType
    {
        /// <summary>
        /// None is the only member without a StringEnum attribute.
        /// </summary>
        None = 0,

        [StringEnum("idle")]
        Idle = 1,

        [StringEnum("run")]
        Run = 2,

        [StringEnum("melee")]
        Melee = 3,

        [StringEnum("melee2")]
        Melee2 = 9,

        [StringEnum("die")]
        Die = 4,

        [StringEnum("attackIdle")]
        AttackIdle = 5,

        [StringEnum("cast")]
        Cast = 6,

        [StringEnum("cast2")]
        Cast2 = 11,

        [StringEnum("rangedAttack")]
        RangedAttack = 7,

        [StringEnum("rangedAttack2")]
        RangedAttack2 = 12,

        [StringEnum("instantRangedAttack")]
        InstantRangedAttack = 8,

        [StringEnum("activation")]
        Activation = 10
    }
}
