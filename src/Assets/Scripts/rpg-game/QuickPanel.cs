/*
 * Stores entity IDs in a fixed number of slots and keeps each ID in at most one slot. Only the
 * slot array is serialized.
 */
using System.Runtime.Serialization;

namespace rpg.game {
	[DataContract]
	public class QuickPanel : IQuickPanel {
		[DataMember]
		private string[] m_slots;
        
		public string[] slots { get { return m_slots; } }
		public int slotCount { get { return m_slots.Length; } }

		public QuickPanel(int slotCount) {
			m_slots = new string[slotCount];
		}

		public string GetItem(int slotIndex) {
			return IsValidIndex(slotIndex) ? m_slots[slotIndex] : null;
		}

		/// <summary>
		/// Assigning an ID clears every other slot that holds it, so moving an ID from slot 0 to
		/// slot 3 leaves slot 0 empty. A null or empty ID clears the slot, and only an out-of-range
		/// index returns false.
		/// </summary>
		public bool SetSlot(int slotIndex, string entityID) {
			if(!IsValidIndex(slotIndex))
				return false;

			if(string.IsNullOrEmpty(entityID)) {
				m_slots[slotIndex] = null;
				return true;
			}

			for(var i = 0; i < m_slots.Length; ++i) {
				if(m_slots[i] == entityID)
					m_slots[i] = null;
			}

			m_slots[slotIndex] = entityID;
			return true;
		}

		public void ClearSlot(int slotIndex) {
			if(IsValidIndex(slotIndex))
				m_slots[slotIndex] = null;
		}

		private bool IsValidIndex(int slotIndex) {
			return slotIndex >= 0 && slotIndex < m_slots.Length;
		}
	}
}
