/*
 * Keeps a list of slots that grows only through IncreaseSlotCount, matching items by instanceID.
 * An instance item needs a slot of its own with amount 1 and may be held once, while other items
 * add to an existing stack. Put checks CanPut and picks the slot, Take removes across stacks from
 * the end, and Pack and Sort reorder whole slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using rpg.gameitem;

namespace rpg.game {
	// Slots of items: an item instance (weapon, hat, shield) takes a slot of its own, other items stack in a slot.
	[DataContract]
	public class Backpack : IBackpack {
		[DataContract]
		private class Slot : IBackpackSlot {
			[DataMember]
			public GameItem item { get; set; }
			[DataMember]
			public int amount { get; set; }

			/// <summary>
			/// A slot with no item or a non-positive amount counts as empty, whatever else it still
			/// holds.
			/// </summary>
			public bool empty { get { return !item || amount <= 0; } }

			public void Clear() {
				item = null;
				amount = 0;
			}
		}

		[DataMember]
		private List<Slot> m_slots = new List<Slot>();

		/// <summary>
		/// A new array each call: reordering it leaves the backpack unchanged.
		/// </summary>
		public IBackpackSlot[] slots { get { return m_slots.ToArray(); } }
		public int slotCount { get { return m_slots.Count; } }

		public Backpack(int slotCount) {
			IncreaseSlotCount(slotCount);
		}

		private Backpack() {}

		/// <summary>
		/// Only adds slots; a count at or below the current one does nothing.
		/// </summary>
		public void IncreaseSlotCount(int slotCount) {
			while(m_slots.Count < slotCount)
				m_slots.Add(new Slot());
		}

		public IBackpackSlot GetSlot(int slotIndex) {
			return IsValidIndex(slotIndex) ? m_slots[slotIndex] : null;
		}

		public IBackpackSlot GetSlot(GameItem gi) {
			return gi ? GetSlot(gi.instanceID) : null;
		}

		public IBackpackSlot GetSlot(string enityID) {
			int index = GetSlotIndex(enityID);
			return index == -1 ? null : m_slots[index];
		}

		public int GetSlotIndex(string enityID) {
			if(string.IsNullOrEmpty(enityID))
				return -1;
			return m_slots.FindIndex(s => !s.empty && s.item.instanceID == enityID);
		}

		public bool HasItem(GameItem gi) {
			return GetAmount(gi) > 0;
		}

		public bool HasItem(string entityID) {
			return GetAmount(entityID) > 0;
		}

		public int GetAmount(GameItem gi) {
			return gi ? GetAmount(gi.instanceID) : 0;
		}

		public int GetAmount(string entityID) {
			if(string.IsNullOrEmpty(entityID))
				return 0;
			// Sums over every matching slot, as one item can sit in several stacks after Put to a
			// chosen slot.
			return m_slots.Where(s => !s.empty && s.item.instanceID == entityID).Sum(s => s.amount);
		}

		public bool CanPut(GameItem gi, int amount) {
			if(!gi || amount <= 0)
				return false;
			// An instance item goes in alone, once, into an empty slot.
			if(gi.instance)
				return amount == 1 && !HasItem(gi) && HasEmptySlot();
			return GetSlotIndex(gi.instanceID) != -1 || HasEmptySlot();
		}

		public bool CanPutByItemID(string itemID, int amount) {
			if(string.IsNullOrEmpty(itemID) || amount <= 0)
				return false;
			// Each instance needs its own slot, so 3 of them need 3 empty slots.
			if(GameItemManager.IsInstanceItem(itemID))
				return GetEmptySlotCount() >= amount;
			return GetSlotIndex(itemID) != -1 || HasEmptySlot();
		}

		public bool HasEmptySlot() {
			return GetEmptySlotIndex() != -1;
		}

		public int GetEmptySlotCount() {
			return m_slots.Count(s => s.empty);
		}

		public int GetEmptySlotIndex() {
			return m_slots.FindIndex(s => s.empty);
		}

		// Puts into the slot that holds the item already, or else into the first empty one.
		public bool Put(GameItem gi, int amount) {
			if(!CanPut(gi, amount))
				return false;
			int slotIndex = gi.instance ? -1 : GetSlotIndex(gi.instanceID);
			if(slotIndex == -1)
				slotIndex = GetEmptySlotIndex();
			return Put(gi, amount, slotIndex);
		}

		public bool Put(GameItem gi, int amount, int slotIndex) {
			if(!gi || amount <= 0 || !IsValidIndex(slotIndex))
				return false;
			Slot slot = m_slots[slotIndex];
			if(slot.empty) {
				// An empty slot takes any amount of a stackable item, but an instance item only
				// once and with amount 1.
				if(gi.instance && (amount != 1 || HasItem(gi)))
					return false;
				slot.item = gi;
				slot.amount = amount;
				return true;
			}
			// An occupied slot only grows when it holds this same stackable item.
			if(gi.instance || slot.item != gi)
				return false;
			slot.amount += amount;
			return true;
		}

		// Takes from the slots that hold the item, the last first; nothing is taken if there are fewer than amount.
		public bool Take(string entityID, int amount) {
			// The check up front makes the take all or nothing.
			if(amount <= 0 || GetAmount(entityID) < amount)
				return false;
			// Example: 5 in slot 1 and 3 in slot 4; taking 4 empties slot 4 and leaves 4 in slot
			// 1.
			for(int i = m_slots.Count - 1; i >= 0 && amount > 0; --i) {
				Slot slot = m_slots[i];
				if(slot.empty || slot.item.instanceID != entityID)
					continue;
				int taken = Math.Min(amount, slot.amount);
				TakeFromSlot(slot, taken);
				amount -= taken;
			}
			return true;
		}

		public bool Take(string entityID, int amount, int slotIndex) {
			IBackpackSlot slot = GetSlot(slotIndex);
			if(amount <= 0 || slot == null || slot.empty || slot.item.instanceID != entityID || slot.amount < amount)
				return false;
			TakeFromSlot(m_slots[slotIndex], amount);
			return true;
		}

		public bool Take(GameItem gi, int amount, int slotIndex) {
			return gi && Take(gi.instanceID, amount, slotIndex);
		}

		public void ClearSlot(int slotIndex) {
			if(IsValidIndex(slotIndex))
				m_slots[slotIndex].Clear();
		}

		public bool SwapSlots(int slotIndex1, int slotIndex2) {
			if(!IsValidIndex(slotIndex1) || !IsValidIndex(slotIndex2))
				return false;
			// Moves the slot objects as they are; stacks of the same item are not joined.
			Slot s = m_slots[slotIndex1];
			m_slots[slotIndex1] = m_slots[slotIndex2];
			m_slots[slotIndex2] = s;
			return true;
		}

		// Joins the stacks of each item and moves the items to the first slots, keeping their order.
		public void Pack() {
			List<Slot> packed = new List<Slot>();
			foreach(Slot s in m_slots) {
				if(s.empty)
					continue;
				// Stacks join the first packed slot with the same item; instance items never join.
				Slot same = s.item.instance ? null : packed.Find(p => p.item == s.item);
				if(same != null)
					same.amount += s.amount;
				else
					packed.Add(new Slot { item = s.item, amount = s.amount });
			}
			// Refills with empty slots up to the old count: [A×2, empty, B, A×3] becomes [A×5, B,
			// empty, empty].
			int count = m_slots.Count;
			m_slots = packed;
			IncreaseSlotCount(count);
		}

		public void Sort(Comparison<IBackpackSlot> comparison) {
			// Whole slots, empty ones included, go to the comparison; OrderBy is stable, so slots
			// it calls equal keep their order.
			m_slots = m_slots.OrderBy(s => (IBackpackSlot)s, Comparer<IBackpackSlot>.Create(comparison)).ToList();
		}

		private void TakeFromSlot(Slot slot, int amount) {
			slot.amount -= amount;
			if(slot.amount <= 0)
				slot.Clear();
		}

		private bool IsValidIndex(int slotIndex) {
			return slotIndex >= 0 && slotIndex < m_slots.Count;
		}
	}
}
