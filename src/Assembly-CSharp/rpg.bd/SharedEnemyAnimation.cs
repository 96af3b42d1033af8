/*
 * A shared behavior tree variable of an EnemyAnimationType, made implicitly from a bare value.
 */
using BehaviorDesigner.Runtime;

namespace rpg.bd
{
    [System.Serializable]
    public class SharedEnemyAnimation : SharedVariable<EnemyAnimationType>
    {
        public static implicit operator SharedEnemyAnimation(EnemyAnimationType value) { return new SharedEnemyAnimation { mValue = value }; }
    }
}
