/*
 * A shared behavior tree variable holding a GameItem, made implicitly from one.
 */
using BehaviorDesigner.Runtime;
using rpg.gameitem;

namespace rpg.bd
{
    [System.Serializable]
    public class SharedGameItem : SharedVariable<GameItem>
    {
        public static implicit operator SharedGameItem(GameItem value) { return new SharedGameItem { mValue = value }; }
    }
}
