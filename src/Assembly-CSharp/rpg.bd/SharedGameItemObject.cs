/*
 * A shared behavior tree variable holding a GameItemObject, made implicitly from one.
 */
using BehaviorDesigner.Runtime;
using rpg.gameobject;

namespace rpg.bd
{
    [System.Serializable]
    public class SharedGameItemObject : SharedVariable<GameItemObject>
    {
        public static implicit operator SharedGameItemObject(GameItemObject value) { return new SharedGameItemObject { mValue = value }; }
    }
}
