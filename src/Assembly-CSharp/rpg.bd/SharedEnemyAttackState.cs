/*
 * A shared behavior tree variable of an EnemyAttack.State, made implicitly from a bare value.
 */
using BehaviorDesigner.Runtime;

namespace rpg.bd
{
    [System.Serializable]
    public class SharedEnemyAttackState : SharedVariable<EnemyAttack.State>
    {
        public static implicit operator SharedEnemyAttackState(EnemyAttack.State value) { return new SharedEnemyAttackState { mValue = value }; }
    }
}
