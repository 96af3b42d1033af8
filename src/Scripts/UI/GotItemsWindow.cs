/*
 * A Dialog variant that lists received items. Each AddItem puts a non-interactable slot under
 * _Slots, holding the item for the first hero.
 */
using rpg.gameitem;
using UnityEngine;

namespace rpg.ui {
  public class GotItemsWindow : Dialog {
    [SerializeField]
    private Transform _Slots;

    public void AddItem(GameItem gameItem, int amount) {
      UIItem item = ObjectCreator.CreateSlotItem();
      item.Init((RectTransform)null, App.game.firstHero, gameItem, amount);
      UISlot slot = ObjectCreator.CreateSlot();
      slot.transform.SetParent(_Slots, false);
      slot.SetSlotType(UISlot.SlotType.NonInteractable);
      slot.SetItem(item);
      // Registered so the inherited Clear destroys the slot.
      m_toDestroy.Add(slot);
    }
  }
}
