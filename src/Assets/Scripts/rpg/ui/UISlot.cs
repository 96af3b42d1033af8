/*
 * A single UI cell that holds at most one UIItem, used for equipment, inventory, chest, quest,
 * shop and quick-panel slots. The slot type is fixed by the first Init call, made by Awake or
 * earlier by an owner. The type decides which items CanSet accepts, whether the button is enabled,
 * and whether selection and equipped visuals apply. SetItem moves an item in: the current item is
 * destroyed, the item's previous slot is emptied, the item is linked to this slot and onSetItem
 * fires. Drag-and-drop goes through OnDrop, which also reports the target and source slots through
 * onSwapItems.
 */
using System;
using pellavel.unity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using rpg.gameitem;

namespace rpg.ui
{
	public class UISlot : MonoBehaviour, IDropHandler, ISelectHandler, IDeselectHandler
	{
        public enum SlotType { Hat, Weapon, Inventory, NonInteractable, Shop, QuickPanel, Chest, Quest, Shield }

        [SerializeField] private SlotType _SlotType;
        [SerializeField] private Button _Button;
        [SerializeField] private Image _Background;
        [SerializeField] private Sprite _BackgroundSprite;
        [SerializeField] private Sprite _EquippedBackgroundSprite;
        [SerializeField] private Image _SelectedImage;


        GridLayoutGroup m_grid;

        /// <summary>
        /// Once set, later Init calls are ignored; SetSlotType can still change the type directly.
        /// </summary>
        bool m_initialized = false;

        SlotType m_slotType;

        public SlotType slotType { get { return m_slotType; } }

        public bool empty { get { return item == null; } }

        public UIItem item { get; private set; }

        public Button button { get { return _Button; } }

        public Action<UISlot> onSetItem { private get; set; }
        public Action<UISlot, UISlot> onSwapItems { private get; set; }
        public Action<UISlot> onPressItem { private get; set; }


        void Awake()
        {
            Init(_SlotType);
        }


        public void Init(SlotType slotType)
        {
            if (m_initialized)
                return;

            m_grid = GetComponent<GridLayoutGroup>();
            SetSlotType(slotType);

            m_initialized = true;
        }


        public bool SetItem(UIItem newItem)
        {
            return SetItem(newItem, false);
        }


        bool SetItem(UIItem newItem, bool drop)
        {
            if (!newItem || !CanSet(newItem))
                return false;

            var currentItem = item;
            var otherSlot = newItem.slot;

            switch (m_slotType)
            {
                // Quick-panel slots always replace their item and never report a swap.
                case SlotType.QuickPanel:
                    DoSetItem(newItem);
                    break;

                case SlotType.Hat:
                case SlotType.Weapon:
                case SlotType.Inventory:
                case SlotType.Chest:
                case SlotType.Shield:
                    // An occupied slot of these types refuses an item that has no previous slot,
                    // such as a freshly created one, so it isn't overwritten.
                    if (currentItem && !otherSlot)
                        return false;

                    DoSetItem(newItem);

                    if (drop && onSwapItems != null)
                    {
                        onSwapItems(this, otherSlot);
                    }
                    break;

                default:
                    DoSetItem(newItem);

                    if (drop && onSwapItems != null)
                    {
                        onSwapItems(this, otherSlot);
                    }
                    break;
            }

            return true;
        }


        public void PressButton()
        {
            _Button.onClick.Invoke();
        }


        void DoSetItem(UIItem newItem)
        {
            // Setting the item already held does nothing, so it is not destroyed.
            if (item == newItem)
                return;

            // The old item is destroyed, not handed to another slot.
            ObjectHelper.DestroyImmediate(item);
            item = newItem;

            // The previous slot must be emptied before the item is linked here. Its SetEmpty
            // clears the item's slot link, which would undo a SetSlot(this) done first.
            if (newItem.slot)
                newItem.slot.SetEmpty();

            newItem.SetSlot(this);

            if (onSetItem != null)
                onSetItem(this);
        }


        public void SetEquipped(bool equipped)
        {
            // Only inventory slots switch between the normal and equipped backgrounds.
            if (m_slotType != SlotType.Inventory)
                return;

            _Background.sprite = equipped ?
                _EquippedBackgroundSprite :
                _BackgroundSprite;
        }


        public void OnSelect(BaseEventData eventData)
        {
            if (m_slotType == SlotType.Inventory || m_slotType == SlotType.Chest)
                _SelectedImage.gameObject.SetActive(true);
        }


        public void OnDeselect(BaseEventData eventData)
        {
            if (m_slotType == SlotType.Inventory || m_slotType == SlotType.Chest)
                _SelectedImage.gameObject.SetActive(false);
        }


        public void ClearSlot()
        {
            // The equipped background is reset before the item is destroyed, and listeners are
            // told the slot changed.
            SetEquipped(false);
            ObjectHelper.DestroyImmediate(item);

            if (onSetItem != null)
                onSetItem(this);
        }


        /// <summary>
        /// Unlike ClearSlot, this only detaches the item and leaves it alive; DoSetItem uses it
        /// when an item moves to another slot.
        /// </summary>
        public void SetEmpty()
        {
            SetEquipped(false);

            if (item)
                item.SetSlot(null);

            item = null;

            if (onSetItem != null)
                onSetItem(this);
        }


        public void EnableGrid(bool enable)
        {
            if (m_grid)
                m_grid.enabled = enable;
        }


        public void OnPress()
        {
            if (onPressItem != null)
                onPressItem(this);
        }


        public void SetSlotType(SlotType slotType)
        {
            m_slotType = slotType;

            if (_Button)
            {
                switch (slotType)
                {
                    case SlotType.Hat:
                    case SlotType.Weapon:
                    case SlotType.Inventory:
                    case SlotType.QuickPanel:
                    case SlotType.Chest:
                    case SlotType.Quest:
                    case SlotType.Shield:
                        _Button.enabled = true;
                        break;

                    // NonInteractable and Shop slots get a disabled button.
                    default:
                        _Button.enabled = false;
                        break;
                }
            }
        }


        bool CanSet(UIItem item)
        {
            // A null item passes here, but SetItem already rejects null before asking.
            if (!item)
                return true;

            var gameItem = item.gameItem;
            if (!gameItem)
                return false;

            var type = gameItem.type;

            switch(m_slotType)
            {
                case SlotType.Weapon:
                    return type == GameItem.Type.Weapon;

                case SlotType.Hat:
                    return type == GameItem.Type.Hat;

                case SlotType.Shield:
                    return type == GameItem.Type.Shield;

                case SlotType.QuickPanel:
                    return Shop.IsUsableItem(gameItem);

                case SlotType.Quest:
                    return rpg.game.Game.IsQuestItem(gameItem);
            }
            // Inventory, Chest, Shop and NonInteractable slots accept any item that has a game
            // item.
            return true;
        }


        void IDropHandler.OnDrop(PointerEventData eventData)
        {
            if (!eventData.pointerDrag)
                return;

            var draggedSlotItem = eventData.pointerDrag.GetComponent<UIItem>();
            // Drops onto quick-panel slots and drops of non-draggable items are ignored here. drop
            // is true, so a successful move reports the swap.
            if (draggedSlotItem && draggedSlotItem.draggable && m_slotType != SlotType.QuickPanel)
            {
                SetItem(draggedSlotItem, true);
            }
        }
    }
}
