// Stand-in for Unity's Button (UnityEngine.UI): a click on an active, interactable button invokes onClick.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent m_onClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_onClick; } set { m_onClick = value; } }

		void Press()
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_onClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			Press();
		}
	}
}
