// Stand-in for Unity's Slider (UnityEngine.UI): a value kept within min/max (whole numbers if asked) that raises onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		float m_minValue;
		float m_maxValue = 1f;
		bool m_wholeNumbers;
		float m_value;
		SliderEvent m_onValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_onValueChanged; } set { m_onValueChanged = value; } }

		public float minValue { get { return m_minValue; } set { if (m_minValue == value) return; m_minValue = value; Set(m_value, true); } }
		public float maxValue { get { return m_maxValue; } set { if (m_maxValue == value) return; m_maxValue = value; Set(m_value, true); } }
		public bool wholeNumbers { get { return m_wholeNumbers; } set { if (m_wholeNumbers == value) return; m_wholeNumbers = value; Set(m_value, true); } }

		public virtual float value
		{
			get { return m_wholeNumbers ? Mathf.Round(m_value) : m_value; }
			set { Set(value, true); }
		}

		protected virtual void Set(float input, bool sendCallback)
		{
			float v = Mathf.Clamp(input, m_minValue, m_maxValue);
			if (m_wholeNumbers)
				v = Mathf.Round(v);
			if (m_value == v)
				return;
			// No fill or handle is moved here, while Unity updates the slider's visuals before
			// invoking the callback.
			m_value = v;
			if (sendCallback)
				m_onValueChanged.Invoke(v);
		}
	}
}
