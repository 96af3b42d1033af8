/*
 * One container slot: the item it holds, the item's amount and an empty flag.
 */
using rpg.gameitem;

namespace rpg.game {
    public interface IBackpackSlot {
        GameItem item { get; }
        int amount { get; }
        bool empty { get; }
    }
}
