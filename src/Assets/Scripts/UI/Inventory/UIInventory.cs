/*
 * Drives a hero inventory screen that shows the hero's stats, experience, three equipment slots
 * and a grid of backpack slots, and turns player actions into server-bound events. Init must run
 * first: it creates the item-detail and drop-amount popups, wires the slot callbacks and
 * subscribes to server events. Opening the window resizes the backpack grid to the hero's slot
 * count, redraws it and links controller navigation. Player actions (drop, use, equip, drag-swap,
 * sort) only send requests through QHEvents. The screen changes only when a matching S2S event for
 * this hero arrives and OnGameEvent redraws from the hero's state. m_currentSlot is the slot that
 * every popup action works on.
 */
using System;
using System.Collections.Generic;
using pellavel.unity;
using rpg.game;
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;

namespace rpg.ui
{
    public class UIInventory : Window
    {
        [SerializeField]
        private Image _HeroIcon;
        [SerializeField]
        private Text _Health;
        [SerializeField]
        private Text _Damage;
        [SerializeField]
        private Text _Armor;
        [SerializeField]
        private Text _Block;
        [SerializeField]
        private Slider _ExperienceProgress;
        [SerializeField]
        private Text _Experience;
        [SerializeField]
        private Text _HeroLevel;
        [SerializeField]
        private UISlot _HatSlot;
        [SerializeField]
        private UISlot _WeaponSlot;
        [SerializeField]
        private UISlot _ShieldSlot;
        [SerializeField]
        private GameObject _BlockIcon;
        [SerializeField]
        private RectTransform _BackpackSlots;
        [SerializeField]
        private Button _BackpackSortButton;
        [SerializeField]
        private RectTransform _SlotDragParent;
        [SerializeField]
        private InventoryItemWindow _InventoryItemWindow;
        [SerializeField]
        private RectTransform _InventoryItemWindowPoint;
        [SerializeField]
        private DropWindow _DropWindow;
        [SerializeField]
        private GameObject _WindowsBack;
        [SerializeField]
        private AudioSource _ItemSlotDropSound;
        /// <summary>
        /// Slot whose item the detail popup is showing; Drop, DropAmount, Use, Equip and Unequip
        /// act on it, and hiding either popup returns selection to it.
        /// </summary>
        private UISlot m_currentSlot; //item window

        /// <summary>
        /// Column count of the backpack grid, read from its GridLayoutGroup constraint; used for
        /// matrix navigation and for finding the first slot of each row.
        /// </summary>
        private int m_slotsInRow;

        private InventoryItemWindow m_inventoryItemWindow;
        private DropWindow m_dropWindow;
        NavigationBuilder m_navigation;

        List<UISlot> m_inventorySlots = new List<UISlot>();

        /// <summary>
        /// Sort orders that repeated sort presses cycle through when the backpack has no gap to
        /// pack.
        /// </summary>
        private static readonly Hero.BackpackSortingType[] BACKPACK_SORTING_TYPES = {
            Hero.BackpackSortingType.IWHS,
            Hero.BackpackSortingType.WHSI,
        };

        private Hero m_hero;
        private string m_heroID;

        /// <summary>
        /// Position in BACKPACK_SORTING_TYPES of the last sort sent; -1 makes the next cycling sort
        /// start at the first entry.
        /// </summary>
        private int m_currentBackpackSortingIndex;

        /// <summary>
        /// The ID is null when hero is null, and the portrait sprite is looked up with that same
        /// ID.
        /// </summary>
        public void SetHero(Hero hero)
        {
            m_hero = hero;
            m_heroID = m_hero?.instanceID;
            _HeroIcon.sprite = HeroCustomisationTextures.GetFullSprite(m_heroID);
        }

        /// <summary>
        /// Popups are instantiated under _InventoryItemWindowPoint and given delegates back into
        /// this class, so their buttons act on m_currentSlot. Every server event subscription sends
        /// events to OnGameEvent, which ignores them while the window is closed.
        /// </summary>
        public void Init()
        {
            m_inventoryItemWindow = Instantiate(_InventoryItemWindow, _InventoryItemWindowPoint);
            m_inventoryItemWindow.drop      = Drop;
            m_inventoryItemWindow.use       = Use;
            m_inventoryItemWindow.equip     = Equip;
            m_inventoryItemWindow.unequip   = Unequip;
            m_inventoryItemWindow.SetControlInfoPanel(controlInfoPanel);

            m_dropWindow = Instantiate(_DropWindow, _InventoryItemWindowPoint);
            m_dropWindow.drop = DropAmount;
            m_dropWindow.SetControlInfoPanel(controlInfoPanel);

            _HatSlot.Init(UISlot.SlotType.Hat);
            _WeaponSlot.Init(UISlot.SlotType.Weapon);
            _ShieldSlot.Init(UISlot.SlotType.Shield);

            _HatSlot.onSwapItems    = OnSwapItems;
            _WeaponSlot.onSwapItems = OnSwapItems;
            _ShieldSlot.onSwapItems = OnSwapItems;

            _HatSlot.onPressItem    = ShowInventoryItemWindow;
            _WeaponSlot.onPressItem = ShowInventoryItemWindow;
            _ShieldSlot.onPressItem = ShowInventoryItemWindow;

            // Backpack slots are created later, in UpdateSlotCount; the navigation builder works
            // on the grid object and is rebuilt on each open.
            m_slotsInRow = _BackpackSlots.GetComponent<GridLayoutGroup>().constraintCount;
            m_navigation = new NavigationBuilder(_BackpackSlots.gameObject);
            m_navigation.SetNavigationMode(NavigationBuilder.NavigationMode.Matrix, m_slotsInRow);

            GameEvents.SubscribeForEvent<UIInventory>(QHEventType.S2S_ItemUsed, this, (me, e) => me.OnGameEvent(e));
            GameEvents.SubscribeForEvent<UIInventory>(QHEventType.S2S_ItemEquipped, this, (me, e) => me.OnGameEvent(e));
            GameEvents.SubscribeForEvent<UIInventory>(QHEventType.S2S_BackpackSlotsSwapped, this, (me, e) => me.OnGameEvent(e));
            GameEvents.SubscribeForEvent<UIInventory>(QHEventType.S2S_BackpackSlotsSorted, this, (me, e) => me.OnGameEvent(e));
            GameEvents.SubscribeForEvent<UIInventory>(QHEventType.S2S_TakenFromBackpack, this, (me, e) => me.OnGameEvent(e));
        }

        /// <summary>
        /// Makes the number of backpack UI slots match the hero's backpack slot count, or zero with
        /// no hero. New slots get an index suffix on their name and the same callbacks as the
        /// equipment slots. Extra slots are destroyed from the end, so with 20 UI slots and a count
        /// of 16, slots 16 to 19 are destroyed and RemoveRange(16, 4) drops them from the list.
        /// </summary>
        private void UpdateSlotCount()
        {
            int count = m_hero ? m_hero.GetBackpack(Hero.BackpackType.Backpack).slotCount : 0;
            for (int i = m_inventorySlots.Count; i < count; ++i)
            {
                UISlot slot = ObjectCreator.CreateSlot();
                slot.name += i.ToString();
                // Passing false keeps the slot's local layout instead of its world position, so
                // the grid layout places it.
                slot.transform.SetParent(_BackpackSlots, false);
                slot.onSwapItems = OnSwapItems;
                slot.onPressItem = ShowInventoryItemWindow;
                m_inventorySlots.Add(slot);
            }

            if (count < m_inventorySlots.Count)
            {
                for (int i = count; i < m_inventorySlots.Count; ++i)
                    ObjectHelper.DestroyImmediate(m_inventorySlots[i]);
                m_inventorySlots.RemoveRange(count, m_inventorySlots.Count - count);
            }
        }

        /// <summary>
        /// Redraws all values from the hero. Existing UI items are reused when they still hold the
        /// same game item, and they are only rebuilt when the item changed, so unchanged slots keep
        /// their objects.
        /// </summary>
        private void UpdateInventory()
        {
            if (!m_hero) return;            
            // Opening the inventory clears the hero's better-item flag.
            if (m_hero.betterItem)
            {
                m_hero.DropBetterItemFlag();
            }

            _Health.text   = m_hero.maxHealth.ToString();
            _Damage.text   = m_hero.fullDamage.ToString();
            _Armor.text    = m_hero.fullArmor.ToString();
            _Block.text    = m_hero.fullBlock.ToString();

            int experience = m_hero.levelExperience;
            int nextLevelExperience = m_hero.GetNextLevelExperience();
            _ExperienceProgress.maxValue = nextLevelExperience;
            // The slider is capped at the threshold while the text is not, so 120 experience
            // against 100 needed shows a full bar and "120/100".
            _ExperienceProgress.value = Mathf.Min(experience, nextLevelExperience);
            _Experience.text = experience.ToString() + "/" + nextLevelExperience;

            _HeroLevel.text = m_hero.level.ToString();

            if (m_hero.hat) 
            {
                if (_HatSlot.item && _HatSlot.item.gameItem == m_hero.hat)
                    _HatSlot.item.UpdateItem();
                else
                {
                    _HatSlot.ClearSlot();
                    _HatSlot.SetItem(CreateItem(m_hero.hat));
                }                
            }
            else
                _HatSlot.ClearSlot();

            // The block icon is shown only when no shield is equipped.
            _BlockIcon.SetActive(!m_hero.shield);
            if (m_hero.shield)
            {
                if (_ShieldSlot.item && _ShieldSlot.item.gameItem == m_hero.shield)
                    _ShieldSlot.item.UpdateItem();
                else
                {
                    _ShieldSlot.ClearSlot();
                    _ShieldSlot.SetItem(CreateItem(m_hero.shield));
                }
            }
            else
                _ShieldSlot.ClearSlot();

            if (m_hero.weapon)
            {
                if (_WeaponSlot.item && _WeaponSlot.item.gameItem == m_hero.weapon)
                    _WeaponSlot.item.UpdateItem();
                else
                {
                    _WeaponSlot.ClearSlot();
                    _WeaponSlot.SetItem(CreateItem(m_hero.weapon));
                }
            }
            else
                _WeaponSlot.ClearSlot();            

            // Only indices present in both the hero backpack and the UI list are drawn, so a
            // length mismatch skips the extra entries instead of going out of range.
            IBackpack backpack = m_hero.backpack;
            int inventorySlotCount = Mathf.Min(backpack.slots.Length, m_inventorySlots.Count);
            for (int i = 0; i < inventorySlotCount; ++i)
            {
                IBackpackSlot bSlot = backpack.slots[i];
                UISlot uiSlot = m_inventorySlots[i];
                if (bSlot.empty) 
                {
                    uiSlot.ClearSlot();
                    continue;
                }
                GameItem gi = bSlot.item;
                if (!gi)
                {
                    uiSlot.ClearSlot();
                    continue;
                }
                // Same item still in place: only the stack amount and equipped marker are
                // refreshed.
                if (!uiSlot.empty && uiSlot.item.gameItem == gi) 
                {
                    uiSlot.item.SetAmount(bSlot.amount);
                    UpdateSlotEquipment(uiSlot);
                    continue;
                }
                
                uiSlot.ClearSlot();
                UIItem item = CreateItem(gi, bSlot.amount);
                uiSlot.SetItem(item);
                UpdateSlotEquipment(uiSlot);            
            }
        }

        /// <summary>
        /// Opens the detail popup for a filled slot of one of the listed types; any other slot type
        /// is ignored. This is the only place m_currentSlot is set.
        /// </summary>
        private void ShowInventoryItemWindow(UISlot slot)
        {
            if (!open) return;
            if (slot.empty) return;
            switch (slot.slotType)
            {
                case UISlot.SlotType.Hat:
                case UISlot.SlotType.Weapon:
                case UISlot.SlotType.Inventory:
                case UISlot.SlotType.Shield:
                case UISlot.SlotType.Quest:
                    break;
                default: return;
            }

            m_currentSlot = slot;
            UI.ClearSelection();
            _WindowsBack.SetActive(true);
            m_inventoryItemWindow.transform.localPosition = Vector3.zero;
            m_inventoryItemWindow.SetItem(slot.item, m_hero);
            m_inventoryItemWindow.OpenWindow();
        }

        /// <summary>
        /// Restores selection to m_currentSlot, which must still be set from the last
        /// ShowInventoryItemWindow call.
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
        /// Lets the player pick how many of a stacked backpack item to drop, starting from the
        /// slot's icon and current amount. It is reached only through Drop, after m_currentSlot is
        /// set.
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
        /// Hides both popups; each hide returns at once if its popup is already closed.
        /// </summary>
        public void UI_HideWindows()
        {
            HideInventoryItemWindow();
            HideDropWindow();
        }

        /// <summary>
        /// When an empty slot has a filled slot somewhere after it, the backpack has gaps and a
        /// Packing sort is sent. The cycle index is then reset, so the next cycling press starts
        /// from the first order. Otherwise the index is advanced through Repeat with the array
        /// length and selects the next order in BACKPACK_SORTING_TYPES. The UI is redrawn only when
        /// S2S_BackpackSlotsSorted comes back.
        /// </summary>
        public void UI_SortInventory()
        {
            Hero.BackpackSortingType type = Hero.BackpackSortingType.None;
            if (m_hero.backpack.HasEmptySlot())
            {
                int emptyIndex = Array.FindIndex(m_hero.backpack.slots, s => s.empty);
                if (emptyIndex != -1)
                {
                    int itemIndex = Array.FindIndex(m_hero.backpack.slots, emptyIndex, s => !s.empty);
                    if (itemIndex != -1)
                    {
                        type = Hero.BackpackSortingType.Packing;
                        m_currentBackpackSortingIndex = -1;
                    }
                }
            }

            if (type == Hero.BackpackSortingType.None)
            {
                m_currentBackpackSortingIndex =
                    pellavel.math.Math.Repeat(++m_currentBackpackSortingIndex, BACKPACK_SORTING_TYPES.Length);
                type = BACKPACK_SORTING_TYPES[m_currentBackpackSortingIndex];
            }

            QHEvents.SendS2S_SortBackpackSlots(m_heroID, new QHEvents.SortBackpackSlotsParams
            {
                backpackType = Hero.BackpackType.Backpack,
                sortingType = type
            });
        }

        /// <summary>
        /// Slots must exist before drawing and linking navigation. The links below index
        /// m_inventorySlots[slotsInRow * 3], so the backpack needs at least three full rows plus
        /// one slot. Every top-row slot moves up to the sort button, and the sort button moves down
        /// to the middle slot of the top row.
        /// </summary>
        protected override void OnOpenWindow()
        {
            UpdateSlotCount();
            UpdateInventory();

            m_navigation.BuildNavigation(false);
            m_navigation.SelectFirst();
            for (int i = 0; i < m_slotsInRow; i++)
                NavigationBuilder.SetUp(m_inventorySlots[i].button, _BackpackSortButton); 

            NavigationBuilder.SetDown(_BackpackSortButton, m_inventorySlots[m_slotsInRow / 2].button);

            m_currentBackpackSortingIndex = -1;

            // The first slots of rows 0, 1 and 2 link left to hat, shield and weapon, and those
            // equipment slots link right back to them. Row 3's first slot also links left to the
            // weapon slot, but the weapon slot's right link still leads to row 2.
            int slotsInRow = _BackpackSlots.GetComponent<GridLayoutGroup>().constraintCount;
            Button navButtons = m_inventorySlots[0].button;
            NavigationBuilder.SetLeft(navButtons, _HatSlot.button);
            NavigationBuilder.SetRight(_HatSlot.button, navButtons);

            navButtons = m_inventorySlots[slotsInRow].button;
            NavigationBuilder.SetLeft(navButtons, _ShieldSlot.button);
            NavigationBuilder.SetRight(_ShieldSlot.button, navButtons);

            navButtons = m_inventorySlots[slotsInRow*2].button;
            NavigationBuilder.SetLeft(navButtons, _WeaponSlot.button);
            NavigationBuilder.SetRight(_WeaponSlot.button, navButtons);

            navButtons = m_inventorySlots[slotsInRow*3].button;
            NavigationBuilder.SetLeft(navButtons, _WeaponSlot.button);
        }

        protected override void OnCloseWindow()
        {
            HideInventoryItemWindow();
            HideDropWindow();
        }

        /// <summary>
        /// The detail popup first gets its own cancel handling; if it does not consume the cancel,
        /// the popup is hidden. Returning true stops the cancel from closing the inventory itself.
        /// </summary>
        public override bool OnCancel()
        {
            if (m_inventoryItemWindow.open)
            {
                if (m_inventoryItemWindow.OnCancel()) return true;
                HideInventoryItemWindow();
                return true;
            }
            if (m_dropWindow.open)
            {
                HideDropWindow();
                return true;
            }
            return base.OnCancel();
        }

        /// <summary>
        /// An open popup takes all per-frame input, so the sort shortcut (uiAction2) only works
        /// when neither popup is open.
        /// </summary>
        public override void ManualUpdate(float dt)
        {
            if (m_inventoryItemWindow.open)
            {
                m_inventoryItemWindow.ManualUpdate();
                return;
            }
            if (m_dropWindow.open)
            {
                m_dropWindow.ManualUpdate(dt);
                return;
            }

            if (UI.input != null && UI.input.uiAction2.down)
            {
                UI_SortInventory();
            }
        }

        /// <summary>
        /// Equipped items are dropped by item instance ID. A backpack stack larger than one opens
        /// the amount picker instead of dropping. A single backpack item is sent with its slot
        /// index and no amount.
        /// </summary>
        private void Drop()
        {
            if (!m_currentSlot) return;
            if (m_currentSlot.empty) return;
            switch (m_currentSlot.slotType)
            {                
                case UISlot.SlotType.Hat:
                case UISlot.SlotType.Weapon:
                case UISlot.SlotType.Shield:
                    QHEvents.SendS2S_DropEquipped(m_heroID, m_currentSlot.item.gameItem.instanceID);
                    break;
                case UISlot.SlotType.Inventory:                    
                    if (m_currentSlot.item.amount > 1)
                    {
                        //show DropWindow
                        HideInventoryItemWindow();
                        ShowDropWindow(m_currentSlot);
                        return;
                    }

                    QHEvents.DromFromBackpackParams param = new QHEvents.DromFromBackpackParams()
                    {
                        type = Hero.BackpackType.Backpack,
                        slot = GetSlotIndex(m_currentSlot),
                    };                                        
                    QHEvents.SendS2S_DropFromBackpack(m_heroID, param);
                    break;
                default: break;
            }
            HideInventoryItemWindow();
        }

        /// <summary>
        /// Called by the drop window with the chosen amount for the stack in m_currentSlot.
        /// </summary>
        private void DropAmount(int amount)
        {
            if (!m_currentSlot) return;
            if (m_currentSlot.empty) return;

            QHEvents.DromFromBackpackParams param = new QHEvents.DromFromBackpackParams()
            { 
                type = Hero.BackpackType.Backpack,                
                slot = GetSlotIndex(m_currentSlot),
                amount = amount,
            };
            QHEvents.SendS2S_DropFromBackpack(m_heroID, param);
            HideDropWindow();
        }

        /// <summary>
        /// Sends the equip request by the selected item's instance ID; the popup is closed when
        /// S2S_ItemEquipped arrives.
        /// </summary>
        public void Equip()
        {
            if (m_currentSlot && !m_currentSlot.empty)
                QHEvents.SendS2S_EquipItem(m_heroID, m_currentSlot.item.gameItem.instanceID);
        }

        public void Unequip()
        {
            if (m_currentSlot && !m_currentSlot.empty)
                QHEvents.SendS2S_UnequipItem(m_heroID, m_currentSlot.item.gameItem.instanceID);
        }

        /// <summary>
        /// Items are used by backpack slot index, not by item ID, so an equipment slot gives an
        /// index of -1 here.
        /// </summary>
        public void Use()
        {
            if (!m_currentSlot) return;
            if (m_currentSlot.empty) return;            
            int slot = GetSlotIndex(m_currentSlot);            
            QHEvents.UseItemParams param = new QHEvents.UseItemParams()
            {
                slot = slot,
                backpack = Hero.BackpackType.Backpack,
            };            
            QHEvents.SendS2S_UseItem(m_heroID, param);            
        }

        /// <summary>
        /// Events for other heroes, or arriving while the window is closed, are ignored.
        /// </summary>
        private void OnGameEvent(IEvent e)
        {
            if (!open) return;
            if (e.receiver != m_heroID) return;
            switch (e.eventType)
            {
                case QHEventType.S2S_ItemEquipped:
                    UpdateInventory();
                    HideInventoryItemWindow();
                    break;
                case QHEventType.S2S_ItemUsed: 
                    UpdateInventory();

                    // The popup is re-bound to whatever item is now in the slot, so it shows the
                    // updated stack before OnUse runs.
                    if (m_inventoryItemWindow.open && m_currentSlot.item)
                    {                        
                        m_inventoryItemWindow.SetItem(m_currentSlot.item, m_hero);
                    }
                    m_inventoryItemWindow.OnUse();
                    if (!m_inventoryItemWindow.open) return;

                    // e.asString is checked as an item ID still in the backpack; when the last one
                    // was used, the popup closes.
                    if (!m_hero.backpack.HasItem(e.asString))
                    {
                        HideInventoryItemWindow();
                        return;
                    }
                    
                    // Drink and food uses close the popup and the whole inventory.
                    switch (m_inventoryItemWindow.useType)
                    {
                        case InventoryItemWindow.UseType.Drink:
                        case InventoryItemWindow.UseType.Food:
                            HideInventoryItemWindow();
                            CloseWindow();
                            break;                            
                    }
                    break;
                case QHEventType.S2S_BackpackSlotsSwapped:
                case QHEventType.S2S_BackpackSlotsSorted:
                    UpdateInventory();
                    break;
                // A redraw is done only when the taken entity is the item in the selected slot; if
                // that slot is now empty, the popup is closed.
                case QHEventType.S2S_TakenFromBackpack:
                    if (m_currentSlot && !m_currentSlot.empty && 
                        (m_currentSlot.item.gameItem.instanceID == e.As<QHEvents.TakeFromBackpackParams>().entityID))
                    {
                        UpdateInventory();
                        if (m_currentSlot.empty) HideInventoryItemWindow();
                    }
                    break;
            }
        }

        private UIItem CreateItem(GameItem gi)
        {
            return CreateItem(gi, 1);
        }

        /// <summary>
        /// Returns null for a missing game item, which SetItem then receives. Items are given the
        /// drag parent so they can be dragged above the slot layout.
        /// </summary>
        private UIItem CreateItem(GameItem gi, int amount)
        {
            if (!gi) return null;
            UIItem item = ObjectCreator.CreateSlotItem();
            item.Init(_SlotDragParent, m_hero, gi, amount);
            return item;
        }

        /// <summary>
        /// A missing end of a drag only redraws from hero state. Moves between two equipment slots
        /// are ignored. Two backpack slots send a swap only when their indices differ, while the
        /// drop sound plays either way.
        /// </summary>
        private void OnSwapItems(UISlot to, UISlot from)
        {
            if (!to || !from)
            {
                UpdateInventory();
                return;
            }
            if (to.slotType != UISlot.SlotType.Inventory && from.slotType != UISlot.SlotType.Inventory) return;

            if (to.slotType == UISlot.SlotType.Inventory && from.slotType == UISlot.SlotType.Inventory)
            {
                QHEvents.SwapBackpackSlotsParams param = new QHEvents.SwapBackpackSlotsParams
                {
                    slot1 = GetSlotIndex(from),
                    slot2 = GetSlotIndex(to),
                    type1 = Hero.BackpackType.Backpack,
                    type2 = Hero.BackpackType.Backpack,
                };
                if (param.slot1 != param.slot2)
                    QHEvents.SendS2S_SwapBackpackSlots(m_heroID, param);
                _ItemSlotDropSound.Play();
                return;
            }

            // Exactly one side is a backpack slot here. Dragging from the backpack sends an equip
            // request for the item now in the equipment slot. Dragging out of an equipment slot
            // sends EquipFromBackpack with the backpack slot index and the item now in that slot.
            UISlot notInventorySlot = to.slotType != UISlot.SlotType.Inventory ? to : from;
            UISlot inventorySlot = to.slotType == UISlot.SlotType.Inventory ? to : from;
            switch (notInventorySlot.slotType)
            {
                case UISlot.SlotType.Hat:
                case UISlot.SlotType.Weapon:
                case UISlot.SlotType.Shield:
                    if (from.slotType == UISlot.SlotType.Inventory)
                        QHEvents.SendS2S_EquipItem(m_heroID, notInventorySlot.item.gameItem.instanceID);
                    else
                        QHEvents.SendS2S_EquipFromBackpack(m_heroID, new QHEvents.EquipFromBackpack
                        {
                            slot = GetSlotIndex(inventorySlot),
                            equipped = inventorySlot.item.gameItem.instanceID,
                        });                    
                    _ItemSlotDropSound.Play();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Items are compared by reference with the hero's current equipment of the same type;
        /// items of any other type are never marked as equipped.
        /// </summary>
        private void UpdateSlotEquipment(UISlot slot)
        {
            if (slot.empty) return;
            if (!m_hero) return;
            GameItem gi = slot.item.gameItem;
            switch (gi.type)
            {
                case GameItem.Type.Weapon: slot.SetEquipped(m_hero.weapon == gi); break;
                case GameItem.Type.Hat:    slot.SetEquipped(m_hero.hat    == gi); break;
                case GameItem.Type.Shield: slot.SetEquipped(m_hero.shield == gi); break;
                default: slot.SetEquipped(false); break;
            }
        }


        /// <summary>
        /// Index in the backpack slot list, or -1 for a slot that is not in it, such as an
        /// equipment slot.
        /// </summary>
        private int GetSlotIndex(UISlot slot)
        {
            return m_inventorySlots.IndexOf(slot);
        }
    }
}
