/*
 * Enemy states numbered by declaration order, from None as 0 to InstantRangedAttack as 4.
 */
namespace rpg.bd
{
    public enum EnemyState
    {
        None,
        Idle,
        Melee,
        RangedAttack,
        InstantRangedAttack
    }
}
