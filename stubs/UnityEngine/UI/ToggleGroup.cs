// Stand-in for Unity's ToggleGroup (UnityEngine.UI): keeps at most one of its toggles on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	internal class ToggleGroup : UIBehaviour
	{
		readonly List<Toggle> m_toggles = new List<Toggle>();

		internal bool allowSwitchOff { get; set; }

		internal void RegisterToggle(Toggle toggle)
		{
			if (!m_toggles.Contains(toggle))
				m_toggles.Add(toggle);
		}

		internal void UnregisterToggle(Toggle toggle)
		{
			m_toggles.Remove(toggle);
		}

		/// <summary>
		/// Unity throws if the toggle is not in this group; this stub skips that check.
		/// </summary>
		internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			foreach (var t in m_toggles.ToArray())
			{
				if (t == toggle)
					continue;
				if (sendCallback)
					t.isOn = false;
				else
					t.SetIsOnWithoutNotify(false);
			}
		}

		internal bool AnyTogglesOn()
		{
			return m_toggles.Any(t => t.isOn);
		}
	}
}
