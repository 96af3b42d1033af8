/*
 * Shows a detail popup for one item taken from the inventory, a chest or an equipment slot. The
 * caller sets `chest` and then calls SetItem before opening, and SetItem uses the item and hero to
 * decide which stats, action buttons and quick slots are visible. It also wires explicit gamepad
 * navigation between them. The action buttons only invoke the public Action callbacks the caller
 * assigned, so the drop, equip and move work happens elsewhere; OnUse only spawns a heal effect.
 * While the window is fully shown, the owner's ManualUpdate calls turn quick-panel keys into slot
 * presses. Each press sends a SetQuickPanelItem event that assigns this item to that slot or
 * clears it.
 */
using rpg.game;
using rpg.gameitem;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class InventoryItemWindow : Window
    {
		/// <summary>
		/// SetItem only ever assigns None, Heal, Poison, Explosion or Trap, and OnUse reacts only
		/// to Heal.
		/// </summary>
		public enum UseType
        {
			None,
			Heal,
			Poison,
			Explosion,
			Trap,
			Drink,
			Food,
			Cooking,
			CookingLine
        }

		/// <summary>
		/// Reset to None at the start of every SetItem and changed only for Item-type heal,
		/// explosion and trap items.
		/// </summary>
		public UseType useType
        {
			get;
			private set;
        }

		/// <summary>
		/// True only while animator layer 0 is in a state named "On", so ManualUpdate ignores
		/// quick-slot keys during the open and close transitions.
		/// </summary>
		public bool active
        {
            get
            {
                return _Animator.GetCurrentAnimatorStateInfo(0).IsName("On");
			}
        }

        /// <summary>
        /// Assigned by the owner; each UI_ method invokes its matching callback, and a null
        /// callback makes that button click do nothing.
        /// </summary>
        public System.Action drop;
        public System.Action use;
        public System.Action toChest;
        public System.Action toInventory;
        public System.Action equip;
        public System.Action unequip;

		[SerializeField]
		Image _ArmorIcon;
		[SerializeField]
        Text _ArmorValue;
		[SerializeField]
		Image _DamageIcon;
		[SerializeField]
		Text _DamageValue;
		[SerializeField]
		Image _ItemIcon;
		[SerializeField]
		Text _ItemName;
		[SerializeField]
		Text _ItemAmount;
		[SerializeField]
		Button _EquipButton;
		[SerializeField]
		Button _UnequipButton;
		[SerializeField]
		Button _DropButton;
		[SerializeField]
		Button _ToChestButton;
		[SerializeField]
		Button _ToInventoryButton;
		[SerializeField]
		Button _UseButton;
		/// <summary>
		/// The order of this array sets the left-to-right navigation order of the visible,
		/// interactable action buttons built in SetItem.
		/// </summary>
		[SerializeField]
		Button[] _Buttons;
		[SerializeField]
		Text _Description;
		[SerializeField]
        Text _UseValue;
		[SerializeField]
		GameObject _Heal;
		[SerializeField]
		Slider _HealthBar;
		[SerializeField]
		Text _HealthValue;
        [SerializeField]
        AutoEffect _HealEffectPrefab;
		[SerializeField]
		AudioSource _OpenSound;
		[SerializeField]
		AudioSource _CloseSound;
		[SerializeField]
		AudioSource _SetItemSound;
		[SerializeField]
		Animator _Animator;
		[SerializeField]
		QuickPanel _QuickPanel;
		[SerializeField]
		MessageWindow _InfoWindow;

		/// <summary>
		/// Both set by SetItem; OnQuickPanelSlot reads the item's instance ID and the hero's quick
		/// panel from them.
		/// </summary>
		UIItem m_item;
		Hero m_hero;

		/// <summary>
		/// Must be set before SetItem: it gates the to-chest and to-inventory buttons and
		/// suppresses equip and unequip for inventory items.
		/// </summary>
		public bool chest { get; set; }

		/// <summary>
		/// Reused across SetItem calls and cleared each time before the control hints are rebuilt.
		/// </summary>
		List<ControlInfo.ControlType> m_infoTypes = new List<ControlInfo.ControlType>(8);

        /// <summary>
        /// Localizes the window's texts once and routes quick panel presses to OnQuickPanelSlot.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
			
			Localization.LocalizeUI(gameObject);
            _QuickPanel.Init();
            _QuickPanel.onPressItem = OnQuickPanelSlot;
        }

        /// <summary>
        /// Relies on SetItem having run already, because it selects the first active button in the
        /// fixed order equip, unequip, to chest, to inventory, use, drop, and otherwise clears the
        /// selection.
        /// </summary>
        protected override void OnOpenWindow()
		{
			_Animator.SetBool("display", true);
			_OpenSound.Play();

			if (_EquipButton.gameObject.activeSelf) UI.Select(_EquipButton.gameObject);
			else if (_UnequipButton.gameObject.activeSelf) UI.Select(_UnequipButton.gameObject);
			else if (_ToChestButton.gameObject.activeSelf) UI.Select(_ToChestButton.gameObject);
			else if (_ToInventoryButton.gameObject.activeSelf) UI.Select(_ToInventoryButton.gameObject);
			else if (_UseButton.gameObject.activeSelf) UI.Select(_UseButton.gameObject);
            else if (_DropButton.gameObject.activeSelf) UI.Select(_DropButton.gameObject);
			else UI.ClearSelection();
		}

        protected override void OnCloseWindow()
        {
            _Animator.SetBool("display", false);
			_CloseSound.Play();
        }

        /// <summary>
        /// Only the Heal case does anything: the effect is created under this window and then
        /// unparented so it no longer follows the window; a null result from Create is skipped.
        /// </summary>
        public void OnUse()
        {
			switch (useType)
            {
				case UseType.Heal:
                    AutoEffect healEffect = AutoEffect.Create(_HealEffectPrefab, null, transform);

                    if (healEffect) {
						healEffect.transform.SetParent(null);
					}
				break;
            }
        }

		/// <summary>
		/// Works in stages: it hides every optional element, re-enables the ones that match the
		/// item's type and slot, builds navigation from the final visible set, and finally
		/// publishes the control hints.
		/// </summary>
		public void SetItem(UIItem item, Hero hero)
		{
			m_item = item;
			m_hero = hero;
            _QuickPanel.SetHero(hero);

			useType = UseType.None;

			bool questItem = Game.IsQuestItem(item.gameItem);
			bool inventoryItem = item.slot.slotType == UISlot.SlotType.Inventory;
			bool chestItem = item.slot.slotType == UISlot.SlotType.Chest;

			// defaultWeapon can only be true in a Weapon, Hat or Shield slot, so a default weapon
			// lying in the inventory still counts as droppable.
			bool equippedSlot = item.slot.slotType == UISlot.SlotType.Weapon || item.slot.slotType == UISlot.SlotType.Hat || item.slot.slotType == UISlot.SlotType.Shield;
			bool defaultWeapon = equippedSlot && item.gameItem && item.gameItem == hero.defaultWeapon;

			_ItemIcon.sprite = item.icon;

            _ArmorIcon.gameObject.SetActive(false);
            _ArmorValue.gameObject.SetActive(false);

			_DamageIcon.gameObject.SetActive(false);
			_DamageValue.gameObject.SetActive(false);

			_Heal.SetActive(false);

			_UseButton.gameObject.SetActive(false);
            _UseValue.gameObject.SetActive(false);
            
			_EquipButton.gameObject.SetActive(false);
			_UnequipButton.gameObject.SetActive(false);
			// Drop is hidden for quest items and for the hero's default weapon while it sits in an
			// equip slot.
			_DropButton.gameObject.SetActive(!questItem && !defaultWeapon);

			// Both transfers need chest mode and a destination that can hold the full stack.
			// Example: 5 arrows in the chest show "to inventory" only if backpack.CanPut accepts
			// all 5.
			_ToInventoryButton.gameObject.SetActive(chest && chestItem && m_hero.backpack.CanPut(m_item.gameItem, m_item.amount));
			_ToChestButton.gameObject.SetActive(chest && !chestItem && m_hero.GetBackpack(Hero.BackpackType.CampChest).CanPut(m_item.gameItem, m_item.amount));
			
			_QuickPanel.gameObject.SetActive(false);

			_ItemName.text = item.gameItem.title;
			_Description.text = item.gameItem.description;

			// The amount text is always written but shown only for stacks above one.
			_ItemAmount.gameObject.SetActive(item.amount > 1);
			_ItemAmount.text = item.amount.ToString();

			switch(item.gameItem.type)
            {
				case GameItem.Type.Weapon:
					_DamageIcon.gameObject.SetActive(true);
					_DamageValue.gameObject.SetActive(true);
					_DamageValue.text = item.gameItem.asWeapon.weaponParams.damage.ToString();
					
					// Items in equip slots only offer unequip, and never for the default weapon.
					// Inventory items outside chest mode toggle equip or unequip by comparing
					// against the hero's current weapon; chest items get neither button.
					if (equippedSlot)
                    {
						_UnequipButton.gameObject.SetActive(!defaultWeapon);
                    }
                    else if (inventoryItem && !chest)
                    {
						bool isEquiped = (GameItem)m_hero.weapon == item.gameItem;
						
						_EquipButton.gameObject.SetActive(!isEquiped);
						_UnequipButton.gameObject.SetActive(isEquiped);
                    }
				break;

				case GameItem.Type.Hat:
					_ArmorIcon.gameObject.SetActive(true);
					_ArmorValue.gameObject.SetActive(true);
					_ArmorValue.text = item.gameItem.asHat.armor.ToString();

					if (equippedSlot)
					{
						_UnequipButton.gameObject.SetActive(!defaultWeapon);
					}
					else if (inventoryItem && !chest)
					{
						bool isEquiped = (GameItem)m_hero.hat == item.gameItem;
						
						_EquipButton.gameObject.SetActive(!isEquiped);
						_UnequipButton.gameObject.SetActive(isEquiped);
					}
				break;

				case GameItem.Type.Shield:
					_ArmorIcon.gameObject.SetActive(true);
					_ArmorValue.gameObject.SetActive(true);
					_ArmorValue.text = item.gameItem.asShield.block.ToString();

					if (equippedSlot)
					{
						// A shield in an equip slot always shows unequip, without the
						// default-weapon check used for weapons and hats.
						_UnequipButton.gameObject.SetActive(true);
					}
					else if (inventoryItem && !chest)
					{
						bool isEquiped = (GameItem)m_hero.shield == item.gameItem;
						
						_EquipButton.gameObject.SetActive(!isEquiped);
						_UnequipButton.gameObject.SetActive(isEquiped);
					}
				break;

				case GameItem.Type.Item:
					rpg.gameitem.Item gameItem = item.gameItem.asItem;

					switch (gameItem.itemType)
					{
						case rpg.gameitem.Item.ItemType.Heal:
							ShowHeal(gameItem.itemValue);
							// Positive values count as healing; zero and negatives count as
							// poison. Example: 25 gives Heal, -10 and 0 give Poison. Quick slots
							// are offered only for items in the inventory.
							useType = gameItem.itemValue > 0 ? UseType.Heal : UseType.Poison;
							_QuickPanel.gameObject.SetActive(inventoryItem);
							break;

						case rpg.gameitem.Item.ItemType.Explosion:
							useType = UseType.Explosion;
							_UseButton.gameObject.SetActive(true);
							_QuickPanel.gameObject.SetActive(inventoryItem);
							break;

						case rpg.gameitem.Item.ItemType.Trap:
							useType = UseType.Trap;
							_UseButton.gameObject.SetActive(true);
							_QuickPanel.gameObject.SetActive(inventoryItem);
							break;
					}
				break;
            }

            // Computed after every SetActive above, so only buttons that end up visible and
            // interactable, in _Buttons order, join the row.
            Button[] buttons = _Buttons.Where(b => b.gameObject.activeSelf && b.interactable).ToArray();
			Button defaultButton = null;
            
            // For Item-type items this runs even when the quick panel is hidden. Slots 0 to 3 are
            // chained left and right, each slot's up goes to the first action button (or null),
            // and slot 0 becomes the row's down target. This expects at least four quick slots.
            if (item.gameItem.type == GameItem.Type.Item)
            {
				defaultButton = _QuickPanel.slots[0].button;

                Button q2 = _QuickPanel.slots[1].button;
                Button q3 = _QuickPanel.slots[2].button;
                Button q4 = _QuickPanel.slots[3].button;
				Button firstButton = buttons.Length > 0 ? buttons[0] : null;

                defaultButton.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = firstButton,
                    selectOnRight = q2,
                };

                q2.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = firstButton,
                    selectOnLeft = defaultButton,
                    selectOnRight = q3,
                };

                q3.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = firstButton,
                    selectOnLeft = q2,
                    selectOnRight = q4,
                };

                q4.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = firstButton,
                    selectOnLeft = q3,
                };
            }

            // Example with row [Equip, Drop, ToChest]: Drop goes left to Equip and right to
            // ToChest, ToChest has no right neighbour, and every button goes down to quick slot 0,
            // or to nothing for non-Item items.
            for (int i = 0; i < buttons.Length; i++)
            {
                Button leftButton = i - 1 >= 0 ? buttons[i-1] : null;
				Button b = buttons[i];
                Button rightButton = i + 1 < buttons.Length ? buttons[i+1] : null;

				b.navigation = new Navigation
				{
					mode = Navigation.Mode.Explicit,
					selectOnLeft = leftButton,
					selectOnRight = rightButton,
					selectOnDown = defaultButton ?? null,
				};
            }

			// The QuickSlots hint appears only when the quick panel is visible; Apply and Close
			// are always listed.
			m_infoTypes.Clear();

			if (_QuickPanel.gameObject.activeSelf) {
				m_infoTypes.Add(ControlInfo.ControlType.QuickSlots);
			}

			m_infoTypes.Add(ControlInfo.ControlType.Apply);
			m_infoTypes.Add(ControlInfo.ControlType.Close);

			SetControlInfos(m_infoTypes.ToArray());
		}

		/// <summary>
		/// The owner must call this every frame. Keys 1 to 4 map to slots 0 to 3, and several keys
		/// pressed in the same frame each fire.
		/// </summary>
		public void ManualUpdate()
        {
			if (!active || UI.input == null) {
				return;
			}

			if (_QuickPanel.gameObject.activeSelf) {
				if (UI.input.quickPanel1.down) {
					_QuickPanel.slots[0].PressButton();
				}

				if (UI.input.quickPanel2.down) {
					_QuickPanel.slots[1].PressButton();
				}

				if (UI.input.quickPanel3.down) {
					_QuickPanel.slots[2].PressButton();
				}

				if (UI.input.quickPanel4.down) {
					_QuickPanel.slots[3].PressButton();
				}
			}
        }

        public void UI_Drop()
        {
            if (drop != null) {
                drop();
			}
        }

        public void UI_Equip()
        {
            if (equip != null) {
                equip();
            }
        }

        public void UI_Unequip()
        {
            if (unequip != null) {
                unequip();
            }
        }

        public void UI_Use()
        {
            if (use != null) {
                use();
			}
        }

        public void UI_ToChest()
        {
            if (toChest != null) {
                toChest();
            }
        }

        public void UI_ToInventory()
        {
            if (toInventory != null) {
                toInventory();
            }
        }

		/// <summary>
		/// Without a hero it returns early and leaves the use button hidden. Values of magnitude
		/// 1000 or more keep the button but hide the number; for example 1500 is hidden, while -30
		/// shows "-30". The heal widget is shown only for non-negative values.
		/// </summary>
		void ShowHeal(int healValue)
		{
			if (!m_hero) {
				return;
			}

			bool isPoison = healValue < 0;
			bool showValue = Mathf.Abs(healValue) < 1000;

			_UseButton.gameObject.SetActive(true);
			_UseValue.text = healValue.ToString();
            _UseValue.gameObject.SetActive(showValue);

            _Heal.SetActive(!isPoison);
			_HealthBar.minValue = 0;
			// The bar spans 0 to the hero's maxHealth and shows uiHealth.
			_HealthBar.maxValue = m_hero.maxHealth;
			_HealthBar.value = m_hero.uiHealth;
			_HealthValue.text = m_hero.uiHealth.ToString();
		}

        /// <summary>
        /// Toggles the slot: if the hero's quick panel already holds this item's instance ID at
        /// that index, a null ID is sent to clear it; otherwise the item is assigned. No local
        /// quick panel state is changed here.
        /// </summary>
        void OnQuickPanelSlot(UISlot slot)
        {
            if (!m_hero) {
                return;
            }

			if (_SetItemSound) {
				_SetItemSound.Play();
			}

            int index = _QuickPanel.GetSlotIndex(slot);
            string entityId = m_item.gameItem.instanceID;

            if (m_hero.quickPanel.GetItem(index) == entityId) {
                entityId = null;
            }

			QHEvents.SendS2S_SetQuickPanelItem(m_hero.instanceID, new QHEvents.SetQuickPanelItemParams()
			{
				slot = index,
				enityID = entityId
			});
        }
    }
}
