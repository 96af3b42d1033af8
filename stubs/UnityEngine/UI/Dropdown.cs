// Stand-in for Unity's Dropdown (UnityEngine.UI): a list of options and the chosen index, raising onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		List<string> m_options = new List<string>();
		int m_value;

		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		public int value
		{
			get { return m_value; }
			set
			{
				if (m_options.Count == 0)
					return;
				int v = Mathf.Clamp(value, 0, m_options.Count - 1);
				if (m_value == v)
					return;
				m_value = v;
				onValueChanged.Invoke(m_value);
			}
		}

		public void AddOptions(List<string> options)
		{
			m_options.AddRange(options);
		}

		public void ClearOptions()
		{
			m_options.Clear();
			m_value = 0;
		}
	}
}
