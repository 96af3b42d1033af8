/*
 * Shows a hero's quick panel as four item slots and three skill slots and keeps them in step with
 * the hero's data. Init creates the slots once and subscribes to item events. Those events and
 * SetHero only set a flag, and the next Update rebuilds the slot contents from the hero's quick
 * panel and backpack. Items placed in slots through the UI are reported as events. A press goes to
 * an external handler when one is set; otherwise an item press sends a use request.
 */
using rpg.game;
using rpg.gameitem;
using System;
using pellavel.unity;
using UnityEngine;

namespace rpg.ui
{
    public class QuickPanel : MonoBehaviour
    {
        [SerializeField] private RectTransform _Slots;
        [SerializeField] private RectTransform[] _SlotPoints;
        [SerializeField] private RectTransform _SkillSlots;
        [SerializeField] private RectTransform[] _SkillSlotPoints;
        [SerializeField] private RectTransform _DragParent;
        [SerializeField] private bool _DontAllowSlotsSelection;
        [SerializeField] private bool _NotInteractable;

        public UISlot[] slots { get { return m_slots; } }
        public UISkillSlot[] skillSlots { get { return m_skillSlots; } }

        public Transform root { get { return _Slots.parent; } }

        /// <summary>
        /// When set, these handlers take over slot presses from the default behaviour.
        /// </summary>
        public Action<UISlot> onPressItem { private get; set; }
        public Action<int> onPressSkill { private get; set; }

        private Hero m_hero = null;
        private UISlot[] m_slots = null;
        private UISkillSlot[] m_skillSlots = null;

        /// <summary>
        /// Dirty flag: several events in one frame lead to a single refresh in Update.
        /// </summary>
        private bool m_updateSlots = false;

        private bool m_initialized = false;

        public void SetHero(Hero hero)
        {
            m_hero = hero;
            UpdateSlots();
        }

        public void Init()
        {
            // The guard keeps repeated calls from creating the slots or the subscriptions twice.
            if(m_initialized)
                return;

            m_initialized = true;

            // Item slots are made only if there is a container or at least four anchor points.
            // When both exist the anchor points win, and slot i is placed under point i.
            if(_Slots || (_SlotPoints != null && _SlotPoints.Length >= 4))
            {
                m_slots = new UISlot[4];
                for(int i = 0; i < m_slots.Length; ++i)
                {
                    UISlot slot = ObjectCreator.CreateSlot();
                    slot.SetSlotType(UISlot.SlotType.QuickPanel);
                    slot.onSetItem = OnSlotSetItem;
                    slot.onPressItem = OnPressItem;
                    slot.transform.SetParent(_SlotPoints != null && _SlotPoints.Length >= 4 ? _SlotPoints[i] : _Slots, false);

                    if(_DontAllowSlotsSelection)
                        slot.button.navigation = new UnityEngine.UI.Navigation() { mode = UnityEngine.UI.Navigation.Mode.None };

                    if(_NotInteractable)
                        slot.button.interactable = false;

                    m_slots[i] = slot;
                }
            }

            // The same rule applies to the three skill slots, which need at least three points.
            if(_SkillSlots || (_SkillSlotPoints != null && _SkillSlotPoints.Length >= 3))
            {
                m_skillSlots = new UISkillSlot[3];
                for(int i = 0; i < m_skillSlots.Length; ++i)
                {
                    UISkillSlot skillSlot = ObjectCreator.CreateSkillSlot();
                    skillSlot.onPress = OnPressSkillSlot;
                    skillSlot.transform.SetParent(_SkillSlotPoints != null && _SkillSlotPoints.Length >= 3 ? _SkillSlotPoints[i] : _SkillSlots, false);

                    if(_DontAllowSlotsSelection)
                        skillSlot.button.navigation = new UnityEngine.UI.Navigation() { mode = UnityEngine.UI.Navigation.Mode.None };

                    if(_NotInteractable)
                        skillSlot.button.interactable = false;

                    m_skillSlots[i] = skillSlot;
                }
            }

            // Each of these handlers refreshes only when the event's receiver is this panel's
            // hero; events for other heroes, or events that arrive before a hero is set, are
            // ignored.
            GameEvents.SubscribeForEvent<QuickPanel>(QHEventType.S2S_ItemUsed, this, (me, e) =>
            {
                if(me.m_hero && e.receiver == me.m_hero.instanceID)
                    me.UpdateSlots();
            });

            GameEvents.SubscribeForEvent<QuickPanel>(QHEventType.S2S_QuickPanelItemSet, this, (me, e) =>
            {
                if(me.m_hero && e.receiver == me.m_hero.instanceID)
                    me.UpdateSlots();
            });

            GameEvents.SubscribeForEvent<QuickPanel>(QHEventType.S2S_OnPutToBackpack, this, (me, e) =>
            {
                if(me.m_hero && e.receiver == me.m_hero.instanceID)
                    me.UpdateSlots();
            });

            GameEvents.SubscribeForEvent<QuickPanel>(QHEventType.S2S_TakenFromBackpack, this, (me, e) =>
            {
                if(me.m_hero && e.receiver == me.m_hero.instanceID)
                    me.UpdateSlots();
            });
        }

        public void UpdateSlots()
        {
            m_updateSlots = true;
        }

        /// <summary>
        /// Returns -1 for a slot that does not belong to this panel.
        /// </summary>
        public int GetSlotIndex(UISlot slot)
        {
            return Array.IndexOf(m_slots, slot);
        }

        /// <summary>
        /// Needs a hero; without one the call does nothing, and the flag has already been cleared
        /// by Update.
        /// </summary>
        private void DoUpdateSlots()
        {
            if(!m_hero)
                return;

            IQuickPanel quickPanel = m_hero.quickPanel;
            if(m_slots != null)
            {
                for(int i = 0; i < m_slots.Length; ++i)
                {
                    string itemID = quickPanel.GetItem(i);
                    UISlot slot = m_slots[i];

                    // An empty ID clears the slot.
                    if(string.IsNullOrEmpty(itemID))
                    {
                        slot.ClearSlot();
                        continue;
                    }

                    int amount = m_hero.backpack.GetAmount(itemID);

                    // Compares the item's instance ID with the stored ID. On a match only the
                    // amount from the backpack is updated, for example from 5 to 4 after a use;
                    // otherwise a new view is made, and it is destroyed if the slot refuses it.
                    if(slot.empty || slot.item.gameItem.instanceID != itemID)
                    {
                        UIItem uiItem = ObjectCreator.CreateSlotItem();
                        uiItem.Init(_DragParent, m_hero, GameItemManager.CreateGameItem(itemID), amount);
                        slot.ClearSlot();
                        if(!slot.SetItem(uiItem))
                            ObjectHelper.Destroy(uiItem);
                    }
                    else
                    {
                        slot.item.SetAmount(amount);
                    }
                }
            }

            if(m_skillSlots != null)
            {
                for(int i = 0; i < m_skillSlots.Length; ++i)
                {
                    UISkillSlot skillSlot = m_skillSlots[i];
                    Hero.SkillType skillType = m_hero.GetQuickSkill(i);
                    // Skill slots are reassigned only when they are empty or show another skill
                    // type.
                    if(skillSlot.empty || skillSlot.skillType != skillType)
                    {
                        skillSlot.SetSkillType(m_hero.GetSkill(skillType));
                    }
                }
            }
        }

        /// <summary>
        /// Handles the flag at most once per frame.
        /// </summary>
        private void Update()
        {
            if(m_updateSlots)
            {
                m_updateSlots = false;
                DoUpdateSlots();
            }
        }

        /// <summary>
        /// Reports an item placed in a slot with the slot's index and the item's instance ID; null
        /// or empty slots send nothing.
        /// </summary>
        private void OnSlotSetItem(UISlot slot)
        {
            if(!slot || slot.empty)
                return;

            int slotIndex = GetSlotIndex(slot);
            QHEvents.SendS2S_SetQuickPanelItem(m_hero.instanceID, new QHEvents.SetQuickPanelItemParams() { slot = slotIndex, enityID = slot.item.gameItem.instanceID });
        }

        /// <summary>
        /// An external handler takes priority; otherwise pressing a filled slot sends a use request
        /// for that quick panel index.
        /// </summary>
        private void OnPressItem(UISlot slot)
        {
            if(onPressItem != null)
            {
                onPressItem(slot);
                return;
            }

            if(slot.empty)
                return;

            int slotIndex = GetSlotIndex(slot);
            QHEvents.SendS2S_UseItem(m_hero.instanceID, new QHEvents.UseItemParams() { slot = slotIndex, quickPanel = true});
        }

        /// <summary>
        /// Only passes the skill slot index to the external handler; with no handler set, a press
        /// does nothing.
        /// </summary>
        private void OnPressSkillSlot(UISkillSlot slot)
        {
            if(onPressSkill != null)
            {
                int skillSlotIndex = Array.IndexOf(m_skillSlots, slot);
                onPressSkill(skillSlotIndex);
                return;
            }
        }
    }
}
