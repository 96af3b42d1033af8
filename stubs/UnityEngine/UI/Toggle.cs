// Stand-in for Unity's Toggle (UnityEngine.UI): an on/off value that raises onValueChanged and keeps its toggle group's rule.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		bool m_isOn;
		ToggleGroup m_group;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn { get { return m_isOn; } set { Set(value, true); } }

		internal void SetIsOnWithoutNotify(bool value)
		{
			Set(value, false);
		}

		void Set(bool value, bool sendCallback)
		{
			if (m_isOn == value)
				return;
			m_isOn = value;
			if (m_group != null && m_group.isActiveAndEnabled && IsActive())
			{
				if (m_isOn || (!m_group.AnyTogglesOn() && !m_group.allowSwitchOff))
				{
					m_isOn = true;
					m_group.NotifyToggleOn(this, sendCallback);
				}
			}
			// Unlike Unity, which plays the toggle's graphic transition here before the callback,
			// this stub changes no graphic.
			if (sendCallback)
				onValueChanged.Invoke(m_isOn);
		}

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			if (m_group != null)
				m_group.UnregisterToggle(this);
			if (setMemberValue)
				m_group = newGroup;
			if (newGroup != null && IsActive())
				newGroup.RegisterToggle(this);
			if (newGroup != null && m_isOn && IsActive())
				newGroup.NotifyToggleOn(this);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(m_group, false);
		}

		protected override void OnDisable()
		{
			SetToggleGroup(null, false);
			base.OnDisable();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left)
				return;
			if (!IsActive() || !IsInteractable())
				return;
			isOn = !isOn;
		}
	}
}
