/*
 * A shared behavior tree variable of an EnemyState, made implicitly from a value.
 */
using BehaviorDesigner.Runtime;

namespace rpg.bd
{
    [System.Serializable]
    public class SharedEnemyState : SharedVariable<EnemyState>
    {
        public static implicit operator SharedEnemyState(EnemyState value) { return new SharedEnemyState { mValue = value }; }
    }
}
