/*
 * A shared behavior tree variable of an enemy sound type, made implicitly from a bare value.
 */
using BehaviorDesigner.Runtime;
using rpg.gameobject;

namespace rpg.bd
{
    [System.Serializable]
    public class SharedEnemySound : SharedVariable<EnemySounds.SoundType>
    {
        public static implicit operator SharedEnemySound(EnemySounds.SoundType value) { return new SharedEnemySound { mValue = value }; }
    }
}
