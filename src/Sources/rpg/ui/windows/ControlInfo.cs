/*
 * Gathers the ControlHint components under this object, tagged with one ControlInfo.ControlType,
 * so they can be refreshed together through UpdateInfo.
 */
using UnityEngine;
using UnityEngine.UI;

using rpg.game;
using pellavel;

namespace rpg.ui
{
    public class ControlInfo : MonoBehaviour
    {
        public enum ControlType
        {
            Apply,
            Close,
            Use,
            Drop,
            Equip,
            Unequip,
            Info,
            MoveToChestBackpack,
            Buy,
            Upgrade,
            Sell,
            SellAll,
            SelectLocation,
            ScrollMap,
            ChangeCharacter,
            Pause,
            ApplyToClose,
            Sort,
            /// <summary>
            /// QuickSlots is fixed at 100, so QuickSkills is 101 and ChangeTab is 102.
            /// </summary>
            QuickSlots = 100,
            QuickSkills,
            ChangeTab
        }

        [SerializeField]
        private ControlType _Type = ControlType.Apply;
        [SerializeField]
        private Text _Text = null;
		
		public ControlType type
		{
			get { return _Type; }
		}

		private ControlHint[] m_hits;

        private void Awake()
        {
            m_hits = GetComponentsInChildren<ControlHint>();
        }

        public void UpdateInfo()
        {
            // Collects the hints here as well, in case UpdateInfo runs before Awake.
            if (m_hits == null) m_hits = GetComponentsInChildren<ControlHint>();

            foreach (var h in m_hits) h.UpdateHint();
        }
    }
}
