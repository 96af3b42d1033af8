/*
 * Precomputes Animator hashes for the enemy animation states, taking each name from the StringEnum
 * text of its EnemyAnimationType member, so animator calls can pass ints instead of strings.
 */
using UnityEngine;
using pellavel;

namespace rpg.bd
{
    public static class EnemyAnimationNames
    {
        public static readonly int IdleHash = Hash(EnemyAnimationType.Idle);
        public static readonly int RunHash = Hash(EnemyAnimationType.Run);
        public static readonly int MeleeHash = Hash(EnemyAnimationType.Melee);
        public static readonly int DieHash = Hash(EnemyAnimationType.Die);
        public static readonly int AttackIdleHash = Hash(EnemyAnimationType.AttackIdle);
        public static readonly int CastHash = Hash(EnemyAnimationType.Cast);
        public static readonly int Cast2Hash = Hash(EnemyAnimationType.Cast2);
        /// <summary>
        /// This hash comes from a literal name, not from an enum member.
        /// </summary>
        public static readonly int DeadHash = Animator.StringToHash("dead");

        static int Hash(EnemyAnimationType type)
        {
            return Animator.StringToHash(type.GetStringValue());
        }
    }
}
