/*
 * A shared behavior tree variable holding a list of enemies; converting from a list keeps that
 * same list object.
 */
using BehaviorDesigner.Runtime;
using System.Collections.Generic;
using rpg.location;

namespace rpg.bd
{
    [System.Serializable]
    public class SharedEnemyList : SharedVariable<List<Enemy>>
    {
        public static implicit operator SharedEnemyList(List<Enemy> value) { return new SharedEnemyList { mValue = value }; }
    }
}
