// Stand-in for Unity's InputField (UnityEngine.UI): text that raises onValueChanged, and onEndEdit when editing ends.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		string m_text = "";
		bool m_focused;

		internal OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

		public string text
		{
			get { return m_text; }
			set { SetText(value, true); }
		}

		void SetText(string value, bool sendCallback)
		{
			// Text is stored as given, with null becoming empty; Unity also strips line breaks for
			// single-line fields and truncates to the character limit.
			value = value ?? "";
			if (m_text == value)
				return;
			m_text = value;
			if (sendCallback)
				onValueChanged.Invoke(m_text);
		}

		internal void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_focused = true;
		}

		internal void DeactivateInputField()
		{
			if (!m_focused)
				return;
			m_focused = false;
			onEndEdit.Invoke(m_text);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}
	}
}
