// Stand-in for Unity's EventSystem (UnityEngine.EventSystems): the current event system and the selected UI object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_systems = new List<EventSystem>();

		GameObject m_selected;
		bool m_selecting;

		public static EventSystem current
		{
			get { return s_systems.Count > 0 ? s_systems[0] : null; }
			// Here any system, even one that is unknown or disabled, is put in front; Unity logs
			// an error for a system not in its list and leaves current as it is.
			set
			{
				s_systems.Remove(value);
				if (value != null)
					s_systems.Insert(0, value);
			}
		}

		public GameObject currentSelectedGameObject { get { return m_selected; } }
		internal bool alreadySelecting { get { return m_selecting; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			s_systems.Add(this);
		}

		protected override void OnDisable()
		{
			s_systems.Remove(this);
			base.OnDisable();
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		internal void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_selecting)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			m_selecting = true;
			if (selected != m_selected)
			{
				ExecuteEvents.Execute(m_selected, pointer, ExecuteEvents.deselectHandler);
				m_selected = selected;
				ExecuteEvents.Execute(m_selected, pointer, ExecuteEvents.selectHandler);
			}
			m_selecting = false;
		}
	}
}
