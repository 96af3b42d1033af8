/*
 * Read-only view of a slotted item container. Callers fetch a slot by index, by item or by id,
 * check whether an item is present and how much of it there is, and ask whether more fits or which
 * slots are free. No member here changes the contents.
 */
using rpg.gameitem;

namespace rpg.game {
    public interface IBackpack {
        IBackpackSlot[] slots { get; }
        int slotCount { get; }

        IBackpackSlot GetSlot(int slotIndex);
        IBackpackSlot GetSlot(GameItem gi);
        IBackpackSlot GetSlot(string enityID);
        int GetSlotIndex(string enityID);

        bool HasItem(GameItem gi);
        bool HasItem(string entityID);

        int GetAmount(GameItem gi);
        int GetAmount(string entityID);

        bool CanPut(GameItem gi, int amount);
        bool CanPutByItemID(string itemID, int amount);

        bool HasEmptySlot();
        int GetEmptySlotCount();
        int GetEmptySlotIndex();
    }
}
