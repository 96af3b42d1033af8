/*
 * Shows a hero's camp chest and backpack side by side as grids of UI slots and turns player
 * actions into QHEvents requests. Opening the window creates the item-details and drop-amount
 * popups once, resizes and fills both slot lists from the hero's containers, and builds gamepad
 * navigation between the grids and their sort buttons. Drag swaps, moves between containers, drop,
 * use, equip and sort only send requests. The grids are redrawn when matching S2S events for the
 * same hero arrive. m_currentSlot is set when a slot's item window opens or by the move shortcut,
 * and it is the slot every popup action works on.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using pellavel;
using pellavel.math;
using pellavel.unity;
using rpg.game;
using rpg.gameitem;

namespace rpg.ui
{
    public class ChestWindow : Window
    {
        [SerializeField]
        private RectTransform _ChestSlots = null;
        [SerializeField]
        private Button _ChestSortButton = null;
        [SerializeField]
        private RectTransform _BackpackSlots = null;
        [SerializeField]
        private Button _BackpackSortButton = null;
        [SerializeField]
        private RectTransform _SlotDragParent = null;
        [SerializeField]
        private InventoryItemWindow _InventoryItemWindow = null;
        [SerializeField]
        private RectTransform _InventoryItemWindowPoint = null;
        [SerializeField]
        private DropWindow _DropWindow = null;
        [SerializeField]
        private GameObject _WindowsBack = null;

        [SerializeField]
        private AudioSource _ItemSlotDropSound = null;

        /// <summary>
        /// Sort orders cycled through when a container has no gaps to pack; indexed by the
        /// per-container sorting index.
        /// </summary>
        private static readonly Hero.BackpackSortingType[] BACKPACK_SORTING_TYPES = new Hero.BackpackSortingType[]
        {
            Hero.BackpackSortingType.IWHS,
            Hero.BackpackSortingType.WHSI
        };

        /// <summary>
        /// Slot whose item the popups and their action callbacks operate on.
        /// </summary>
        private UISlot m_currentSlot;

        /// <summary>
        /// Per-container position in BACKPACK_SORTING_TYPES; reset to -1 on open and after a
        /// Packing sort.
        /// </summary>
        private int m_currentBackpackSortingIndex = 0;
        private int m_currentChestSortingIndex = 0;

        /// <summary>
        /// Each UI slot list mirrors its container by index: list entry i shows backpack.slots[i],
        /// which GetSlotIndex relies on.
        /// </summary>
        private List<UISlot> m_chestSlots = new List<UISlot>();
        private List<UISlot> m_backpackSlots = new List<UISlot>();

        private Hero m_hero;
        /// <summary>
        /// Cached instance ID, used as the request target and to filter incoming events by
        /// receiver.
        /// </summary>
        private string m_heroID;

        private InventoryItemWindow m_inventoryItemWindow;
        private DropWindow m_dropWindow;

        private bool m_initialized;

        /// <summary>
        /// Must be called before opening: OnCloseWindow clears both fields, and UpdateWindow does
        /// nothing without a hero.
        /// </summary>
        public void SetHero(Hero hero)
        {
            m_hero = hero;
            m_heroID = m_hero ? m_hero.instanceID : null;
        }

        /// <summary>
        /// Runs once per instance, guarded by m_initialized. It creates the two popups under the
        /// popup anchor, wires their callbacks to this window's actions, and subscribes to the five
        /// events that require a redraw.
        /// </summary>
        private void Init()
        {
            if (m_initialized) return;
            m_initialized = true;

            m_inventoryItemWindow = GameObject.Instantiate(_InventoryItemWindow, _InventoryItemWindowPoint);
            m_inventoryItemWindow.chest = true;
            m_inventoryItemWindow.drop = Drop;
            m_inventoryItemWindow.use = Use;
            m_inventoryItemWindow.equip = Equip;
            m_inventoryItemWindow.unequip = Unequip;
            m_inventoryItemWindow.toChest = ToChest;
            m_inventoryItemWindow.toInventory = ToInventory;
            m_inventoryItemWindow.SetControlInfoPanel(controlInfoPanel);

            m_dropWindow = GameObject.Instantiate(_DropWindow, _InventoryItemWindowPoint);
            m_dropWindow.drop = DropAmount;
            m_dropWindow.SetControlInfoPanel(controlInfoPanel);

            GameEvents.SubscribeForEvent<ChestWindow>(QHEventType.S2S_ItemEquipped, this, (ChestWindow me, IEvent e) => me.OnGameEvent(e));
            GameEvents.SubscribeForEvent<ChestWindow>(QHEventType.S2S_ItemUsed, this, (ChestWindow me, IEvent e) => me.OnGameEvent(e));
            GameEvents.SubscribeForEvent<ChestWindow>(QHEventType.S2S_BackpackSlotsSwapped, this, (ChestWindow me, IEvent e) => me.OnGameEvent(e));
            GameEvents.SubscribeForEvent<ChestWindow>(QHEventType.S2S_BackpackSlotsSorted, this, (ChestWindow me, IEvent e) => me.OnGameEvent(e));
            GameEvents.SubscribeForEvent<ChestWindow>(QHEventType.S2S_TakenFromBackpack, this, (ChestWindow me, IEvent e) => me.OnGameEvent(e));
        }

        /// <summary>
        /// The slot's name gets the index appended, and both drag-swap and press are routed back to
        /// this window.
        /// </summary>
        private void CreateSlot(int slotIndex, UISlot.SlotType slotType, List<UISlot> slots, RectTransform slotsRect)
        {
            var uiSlot = ObjectCreator.CreateSlot();
            uiSlot.SetSlotType(slotType);
            uiSlot.name += slotIndex.ToString();
            uiSlot.transform.SetParent(slotsRect, false);
            uiSlot.onSwapItems = OnSwapItems;
            uiSlot.onPressItem = ShowInventoryItemWindow;
            slots.Add(uiSlot);
        }

        /// <summary>
        /// The chest is updated before the backpack; for each container, the slot count is matched
        /// first, then the contents.
        /// </summary>
        private void UpdateWindow()
        {
            if (!m_hero) return;

            UpdateSlotCount(Hero.BackpackType.CampChest, UISlot.SlotType.Chest, m_chestSlots, _ChestSlots);
            UpdateSlots(m_hero.GetBackpack(Hero.BackpackType.CampChest), m_chestSlots);

            UpdateSlotCount(Hero.BackpackType.Backpack, UISlot.SlotType.Inventory, m_backpackSlots, _BackpackSlots);
            UpdateSlots(m_hero.backpack, m_backpackSlots);
        }

        /// <summary>
        /// Grows or shrinks the UI list to the container's slot count. For example, 12 UI slots
        /// against a count of 8 destroys slots 8 to 11 and removes the range starting at 8 with
        /// length 4. A list of 8 against a count of 12 creates slots 8 to 11.
        /// </summary>
        private void UpdateSlotCount(Hero.BackpackType backpackType, UISlot.SlotType slotType, List<UISlot> slots, RectTransform slotsRect)
        {
            int slotCount = m_hero ? m_hero.GetBackpack(backpackType).slotCount : 0;

            for (int i = slots.Count; i < slotCount; i++)
            {
                CreateSlot(i, slotType, slots, slotsRect);
            }
            if (slotCount < slots.Count)
            {
                for(int i = slotCount; i < slots.Count; i++)
                {
                    ObjectHelper.DestroyImmediate(slots[i]);
                }
                slots.RemoveRange(slotCount, slots.Count - slotCount);
            }
        }

        private void UpdateSlots(IBackpack backpack, List<UISlot> slots)
        {
            // Only the overlap of the container and the list is filled, so a length mismatch
            // cannot index past either one.
            int iMax = Mathf.Min(backpack.slots.Length, slots.Count);
            for (int i = 0; i < iMax; ++i)
            {
                var s = backpack.slots[i];
                var uiSlot = slots[i];

                if(s.empty)
                {
                    uiSlot.ClearSlot();
                    continue;
                }

                var gi = s.item;
                if (!gi)
                {
                    uiSlot.ClearSlot();
                    continue;
                }

                var uiItem = uiSlot.item;

				// When the slot already shows the same game item, only its amount is refreshed and
				// the existing UI item is kept. Otherwise the old item is cleared and a new one is
				// created.
				if(!uiSlot.empty && uiItem.gameItem == gi)
				{
					uiItem.SetAmount(s.amount);
					continue;
				}

                uiSlot.ClearSlot();
                var item = CreateItem(gi, s.amount);
                uiSlot.SetItem(item);
            }
        }

        /// <summary>
        /// Ignored while this window is closed or when the slot is empty. Selection is cleared
        /// while the popup is up, and HideInventoryItemWindow restores it to the slot recorded
        /// here.
        /// </summary>
        private void ShowInventoryItemWindow(UISlot slot)
        {
            if (!open) return;

            if (slot.empty) return;

            m_currentSlot = slot;

            UI.ClearSelection();
            _WindowsBack.SetActive(true);
            m_inventoryItemWindow.transform.localPosition = Vector3.zero;
            m_inventoryItemWindow.SetItem(slot.item, m_hero);
            m_inventoryItemWindow.OpenWindow();
        }

        /// <summary>
        /// Returns early when already hidden, so callers may invoke it unconditionally.
        /// </summary>
        private void HideInventoryItemWindow()
        {
            if (!m_inventoryItemWindow.open) return;

            _WindowsBack.SetActive(false);
            m_inventoryItemWindow.CloseWindow();

            UpdateControlInfoPanel();
			UI.Select(m_currentSlot.gameObject);
        }

        /// <summary>
        /// Does not set m_currentSlot. It is reached from Drop, which already works on
        /// m_currentSlot, so HideDropWindow returns selection to the same slot.
        /// </summary>
        private void ShowDropWindow(UISlot slot)
        {
            if (!open) return;

            if (slot.empty) return;

            UI.ClearSelection();
            _WindowsBack.SetActive(true);
            m_dropWindow.transform.localPosition = Vector3.zero;
            m_dropWindow.Reset(slot.item.icon, slot.item.amount);
            m_dropWindow.OpenWindow();
        }

        private void HideDropWindow()
        {
            if (!m_dropWindow.open) return;

            _WindowsBack.SetActive(false);
            m_dropWindow.CloseWindow();

            UpdateControlInfoPanel();
			UI.Select(m_currentSlot.gameObject);
        }

        /// <summary>
        /// Each hide checks its own popup, so calling both is harmless when only one is open.
        /// </summary>
        public void UI_HideWindows()
        {
            HideInventoryItemWindow();
            HideDropWindow();
        }

        public void UI_SortBackpack()
        {
            SortBackpack(Hero.BackpackType.Backpack, ref m_currentBackpackSortingIndex);
        }

        public void UI_SortChest()
        {
            SortBackpack(Hero.BackpackType.CampChest, ref m_currentChestSortingIndex);
        }

        /// <summary>
        /// Packing is chosen whenever a filled slot follows an empty one. Slots [A, empty, B] give
        /// a first empty index of 1 and a filled slot at 2, so Packing is chosen. Slots [A, B,
        /// empty] find no filled slot from 2 on, so the next entry of BACKPACK_SORTING_TYPES is
        /// used instead.
        /// </summary>
        private void SortBackpack(Hero.BackpackType backpackType, ref int currentSortingIndex)
        {
            var backpack = m_hero.GetBackpack(backpackType);

            Hero.BackpackSortingType sortingType = Hero.BackpackSortingType.None;
            if (backpack.HasEmptySlot())
            {
                int firstEmptyIndex = System.Array.FindIndex(backpack.slots, (s) => s.empty);
                if (firstEmptyIndex != -1)
                {
                    int firstFilledIndex = System.Array.FindIndex(backpack.slots, firstEmptyIndex, (s) => !s.empty);
                    if (firstFilledIndex != -1)
                    {
                        sortingType = Hero.BackpackSortingType.Packing;
                        // Setting the index to -1 means the next non-packing sort increments it to
                        // 0 before the Math.Repeat call.
                        currentSortingIndex = -1;
                    }
                }
            }

            if (sortingType == Hero.BackpackSortingType.None)
            {
                currentSortingIndex = Math.Repeat(++currentSortingIndex, BACKPACK_SORTING_TYPES.Length);
                sortingType = BACKPACK_SORTING_TYPES[currentSortingIndex];
            }

            // Only a request is sent; the grid is redrawn on S2S_BackpackSlotsSorted.
            QHEvents.SendS2S_SortBackpackSlots(m_heroID, new QHEvents.SortBackpackSlotsParams() { backpackType = backpackType, sortingType = sortingType });
        }

        /// <summary>
        /// UpdateWindow must come before BuildNavigation, because navigation is built from the slot
        /// objects under each grid.
        /// </summary>
        protected override void OnOpenWindow()
        {
            Init();
            UpdateWindow();
            BuildNavigation();

            m_currentBackpackSortingIndex = -1;
            m_currentChestSortingIndex = -1;
        }

        /// <summary>
        /// Each grid gets matrix navigation using its GridLayoutGroup column count. The grids are
        /// then stitched to each other and to their sort buttons.
        /// </summary>
        private void BuildNavigation()
        {
            int chestHorisontalCount = _ChestSlots.GetComponent<GridLayoutGroup>().constraintCount;
            int backpackHorisontalCount = _BackpackSlots.GetComponent<GridLayoutGroup>().constraintCount;

            NavigationBuilder chestNavigation = new NavigationBuilder(_ChestSlots.gameObject);
            chestNavigation.SetNavigationMode(NavigationBuilder.NavigationMode.Matrix, chestHorisontalCount);
            chestNavigation.BuildNavigation(false);

            NavigationBuilder backpackNavigation = new NavigationBuilder(_BackpackSlots.gameObject);
            backpackNavigation.SetNavigationMode(NavigationBuilder.NavigationMode.Matrix, backpackHorisontalCount);
            backpackNavigation.BuildNavigation(false);

            var chestSelectables = chestNavigation.selectables;
            var backpackSelectables = backpackNavigation.selectables;

            // Chest rows are rounded down and backpack rows up. For example, 10 backpack slots
            // with 4 columns give 10 / 4 = 2, and since 2 * 4 < 10, the backpack has 3 rows.
            int chestHeight = chestSelectables.Length / chestHorisontalCount;
            int backpackHeight = backpackSelectables.Length / backpackHorisontalCount;
            if (backpackHeight * backpackHorisontalCount < backpackSelectables.Length)
            {
                ++backpackHeight;
            }
            for (int i = 0; i < Mathf.Min(chestHeight, backpackHeight); ++i)
            {
                // The last cell of chest row i links right to the first cell of backpack row i.
                // With 4 chest columns, row 1 uses chest index 1 * 4 + 4 - 1 = 7.
                var chestSelectable = chestSelectables[i * chestHorisontalCount + chestHorisontalCount - 1];
                var backpackSelectable = backpackSelectables[i * backpackHorisontalCount];
                NavigationBuilder.SetRight(chestSelectable, backpackSelectable);
                NavigationBuilder.SetLeft(backpackSelectable, chestSelectable);
            }

            // Backpack rows below the last chest row point left to the last chest selectable.
            for (int i = Mathf.Min(chestHeight, backpackHeight); i < backpackHeight; ++i)
            {
                var chestSelectable = chestSelectables.Last();
                var backpackSelectable = backpackSelectables[i * backpackHorisontalCount];
                NavigationBuilder.SetLeft(backpackSelectable, chestSelectable);
            }


            // The first row of each grid points up to that grid's sort button.
            for (int i = 0; i < backpackHorisontalCount; ++i)
            {
                var backpackSelectable = backpackSelectables[i];
                NavigationBuilder.SetUp(backpackSelectable, _BackpackSortButton);
            }

            for (int i = 0; i < chestHorisontalCount; ++i)
            {
                var chestSelectable = chestSelectables[i];
                NavigationBuilder.SetUp(chestSelectable, _ChestSortButton);
            }

            // Each sort button points down to the middle of its grid's top row, for example index
            // 5 / 2 = 2 for 5 columns. The two buttons point sideways to each other.
            NavigationBuilder.SetDown(_BackpackSortButton, backpackSelectables[backpackHorisontalCount / 2]);
            NavigationBuilder.SetDown(_ChestSortButton, chestSelectables[chestHorisontalCount / 2]);
            NavigationBuilder.SetLeft(_BackpackSortButton, _ChestSortButton);
            NavigationBuilder.SetRight(_ChestSortButton, _BackpackSortButton);

            // Opening starts with the backpack's first selectable selected.
            backpackNavigation.SelectFirst();
        }

        /// <summary>
        /// Hides both popups and clears the hero, so SetHero is needed before the next open.
        /// </summary>
        protected override void OnCloseWindow()
        {
            HideInventoryItemWindow();
            HideDropWindow();
            m_hero = null;
            m_heroID = null;
        }

        /// <summary>
        /// The item window gets the first chance to handle cancel; if it does not, it is hidden.
        /// Returns true whenever a popup consumed the cancel.
        /// </summary>
        public override bool OnCancel()
        {
            if(m_inventoryItemWindow.open)
            {
                if (m_inventoryItemWindow.OnCancel()) return true;
                HideInventoryItemWindow();
                return true;
            }

            if(m_dropWindow.open)
            {
                HideDropWindow();
                return true;
            }

            return base.OnCancel();
        }

        /// <summary>
        /// An open popup takes all input. Otherwise, the move-to-chest/backpack control sends the
        /// selected slot's item to the other container, and uiAction2 sorts the container holding
        /// the selected slot. GetComponentInParent finds the slot even when one of its children is
        /// selected.
        /// </summary>
        public override void ManualUpdate(float dt)
        {
            if (m_inventoryItemWindow.open) m_inventoryItemWindow.ManualUpdate();
            else if (m_dropWindow.open) m_dropWindow.ManualUpdate(dt);
            else if(UI.input != null)
            {
                if(UI.input.moveToChestBackpack.pressed && UI.selected)
                {
                    var slot = UI.selected.GetComponentInParent<UISlot>();
                    if(slot)
                    {
                        if(m_chestSlots.Contains(slot))
                        {
                            //Chest -> Backpack
                            m_currentSlot = slot;
                            ToInventory();
                            return;
                        }
                        if(m_backpackSlots.Contains(slot))
                        {
                            m_currentSlot = slot;
                            ToChest();
                            return;
                        }
                    }
                }
                else if(UI.input.uiAction2.down && UI.selected)
                {
                    var slot = UI.selected.GetComponentInParent<UISlot>();
                    if(slot)
                    {
                        if(m_chestSlots.Contains(slot))
                        {
                            UI_SortChest();
                            return;
                        }
                        if(m_backpackSlots.Contains(slot))
                        {
                            UI_SortBackpack();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A stack larger than one opens the drop window to choose an amount. A single item is
        /// dropped at once with no amount given, and the item window is then hidden.
        /// </summary>
        public void Drop()
        {
            if (!m_currentSlot) return;
            if (m_currentSlot.empty) return;

            //If amount > 1 show drop window to select amount
            if(m_currentSlot.item.amount > 1)
            {
                HideInventoryItemWindow();
                ShowDropWindow(m_currentSlot);
                return;
            }
            else
            {
                QHEvents.SendS2S_DropFromBackpack(m_heroID, new QHEvents.DromFromBackpackParams() { type = GetBackpackType(m_currentSlot), slot = GetSlotIndex(m_currentSlot) });
            }

            HideInventoryItemWindow();
        }

        /// <summary>
        /// Callback from the drop window with the chosen amount for m_currentSlot.
        /// </summary>
        private void DropAmount(int amount)
        {
            if (!m_currentSlot) return;
            if (m_currentSlot.empty) return;

            QHEvents.SendS2S_DropFromBackpack(m_heroID, new QHEvents.DromFromBackpackParams() { type = GetBackpackType(m_currentSlot), slot = GetSlotIndex(m_currentSlot), amount = amount });

            HideDropWindow();
        }

        /// <summary>
        /// Equip and Unequip identify the item by its game instance ID; the window redraws on
        /// S2S_ItemEquipped.
        /// </summary>
        public void Equip()
        {
            if (m_currentSlot && !m_currentSlot.empty)
            {
                QHEvents.SendS2S_EquipItem(m_heroID, m_currentSlot.item.gameItem.instanceID);
            }
        }

        public void Unequip()
        {
            if (m_currentSlot && !m_currentSlot.empty)
            {
                QHEvents.SendS2S_UnequipItem(m_heroID, m_currentSlot.item.gameItem.instanceID);
            }
        }

        public void Use()
        {
            if (!m_currentSlot) return;
            if (m_currentSlot.empty) return;

            // Inventory slots map to the hero's backpack, and every other slot type maps to the
            // camp chest.
            int itemSlotIndex = GetSlotIndex(m_currentSlot);

            QHEvents.SendS2S_UseItem(m_heroID, new QHEvents.UseItemParams() { slot = itemSlotIndex, backpack = m_currentSlot.slotType == UISlot.SlotType.Inventory ? Hero.BackpackType.Backpack : Hero.BackpackType.CampChest });
        }

        /// <summary>
        /// The source is always treated as a backpack slot. A chest slot already holding the same
        /// item instance is preferred as the target, otherwise the first empty chest slot; with
        /// neither, nothing is sent.
        /// </summary>
        public void ToChest()
        {
            if (!m_currentSlot) return;
            if (m_currentSlot.empty) return;
            if (!m_hero) return;

            var chestBackpack = m_hero.GetBackpack(Hero.BackpackType.CampChest);

            int slotIndex = chestBackpack.GetSlotIndex(m_currentSlot.item.gameItem.instanceID);
            if(slotIndex == -1)
            {
                //Chest doesn't have item - find empty slot
                slotIndex = chestBackpack.GetEmptySlotIndex();
            }

            if (slotIndex == -1) return; //No empty slots

            QHEvents.SendS2S_SwapBackpackSlots(m_heroID, new QHEvents.SwapBackpackSlotsParams() { type1 = Hero.BackpackType.Backpack, slot1 = GetSlotIndex(m_currentSlot), type2 = Hero.BackpackType.CampChest, slot2 = slotIndex });
        }

        /// <summary>
        /// Mirror of ToChest, with the chest as source and the backpack as target.
        /// </summary>
        public void ToInventory()
        {
            if (!m_currentSlot) return;
            if (m_currentSlot.empty) return;
            if (!m_hero) return;

            var backpack = m_hero.backpack;

            int slotIndex = backpack.GetSlotIndex(m_currentSlot.item.gameItem.instanceID);
            if (slotIndex == -1)
            {
                //Hero doesn't have item in backpack - find empty slot
                slotIndex = backpack.GetEmptySlotIndex();
            }

            if (slotIndex == -1) return; //No empty slots

            QHEvents.SendS2S_SwapBackpackSlots(m_heroID, new QHEvents.SwapBackpackSlotsParams() { type1 = Hero.BackpackType.CampChest, slot1 = GetSlotIndex(m_currentSlot), type2 = Hero.BackpackType.Backpack, slot2 = slotIndex });
        }

        /// <summary>
        /// Events arriving while the window is closed, or addressed to another hero, are ignored.
        /// </summary>
        private void OnGameEvent(IEvent e)
        {
            if (!open) return;

            if (e.receiver != m_heroID) return;

            switch (e.eventType)
            {
                case QHEventType.S2S_ItemEquipped:
                    UpdateWindow();
                    HideInventoryItemWindow();
                    break;

                case QHEventType.S2S_ItemUsed:
                    UpdateWindow();
                    // The item window is refreshed with the slot's updated item before OnUse is
                    // called.
                    if (m_inventoryItemWindow.open && m_currentSlot.item)
                    {
                        m_inventoryItemWindow.SetItem(m_currentSlot.item, m_hero);
                    }

                    m_inventoryItemWindow.OnUse();
                    if (m_inventoryItemWindow.open)
                    {
                        switch (m_inventoryItemWindow.useType)
                        {
                            // Cooking uses close both the item window and the chest window itself.
                            case InventoryItemWindow.UseType.Cooking:
                            case InventoryItemWindow.UseType.CookingLine:
                                HideInventoryItemWindow();
                                CloseWindow();
                                break;
                        }

                        // A used-up stack closes the item window.
                        if (m_currentSlot.item.amount == 0)
                        {
                            HideInventoryItemWindow();
                        }
                    }
                    break;

                case QHEventType.S2S_BackpackSlotsSwapped:
                    UpdateWindow();
                    break;

                case QHEventType.S2S_BackpackSlotsSorted:
                    UpdateWindow();
                    break;

                case QHEventType.S2S_TakenFromBackpack:
                    UpdateWindow();
                    // After a take, an item window left on a now-empty slot is closed.
                    if (m_currentSlot != null && m_currentSlot.empty)
                    {
                        HideInventoryItemWindow();
                    }
                    break;
            }
        }

        private UIItem CreateItem(GameItem gi)
        {
            return CreateItem(gi, 1);
        }

        /// <summary>
        /// Returns null for a missing game item; otherwise the new UI item is initialised with the
        /// drag parent, hero, item and amount.
        /// </summary>
        private UIItem CreateItem(GameItem gi, int amount)
        {
            if (!gi) return null;
            var item = ObjectCreator.CreateSlotItem();
            item.Init(_SlotDragParent, m_hero, gi, amount);
            return item;
        }

        /// <summary>
        /// A missing slot, as when a drag ends outside any slot, only redraws the grids from the
        /// containers. A request is sent only when source and target differ, so dropping an item on
        /// its own slot sends nothing; the drop sound plays either way.
        /// </summary>
        private void OnSwapItems(UISlot slot1, UISlot slot2)
        {
            if(!slot1 || !slot2)
            {
                UpdateWindow();
                return;
            }

            QHEvents.SwapBackpackSlotsParams param = new QHEvents.SwapBackpackSlotsParams()
            {
                type1 = GetBackpackType(slot2),
                slot1 = GetSlotIndex(slot2),
                type2 = GetBackpackType(slot1),
                slot2 = GetSlotIndex(slot1)
            };

            if (param.type1 != param.type2 || param.slot1 != param.slot2)
            {
                QHEvents.SendS2S_SwapBackpackSlots(m_heroID, param);
            }

            _ItemSlotDropSound.Play();
        }

        /// <summary>
        /// Slot types other than Inventory and Chest map to None.
        /// </summary>
        private Hero.BackpackType GetBackpackType(UISlot slot)
        {
            switch (slot.slotType)
            {
                case UISlot.SlotType.Inventory: return Hero.BackpackType.Backpack;
                case UISlot.SlotType.Chest: return Hero.BackpackType.CampChest;
                default: return Hero.BackpackType.None;
            }
        }

        /// <summary>
        /// The index is the slot's position in its list, which matches the container's slot index;
        /// a slot missing from the list gives -1.
        /// </summary>
        private int GetSlotIndex(UISlot slot)
        {
            switch (slot.slotType)
            {
                case UISlot.SlotType.Inventory: return m_backpackSlots.IndexOf(slot);
                case UISlot.SlotType.Chest: return m_chestSlots.IndexOf(slot);
                default: return -1;
            }
        }
    }
}
