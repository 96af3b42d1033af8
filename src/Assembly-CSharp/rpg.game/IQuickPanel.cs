/*
 * Quick slots holding strings, readable as a whole array or one index at a time.
 */
using rpg.gameitem;

namespace rpg.game {
    public interface IQuickPanel {
        string[] slots { get; }
        int slotCount { get; }

        string GetItem(int slotIndex);
    }
}
