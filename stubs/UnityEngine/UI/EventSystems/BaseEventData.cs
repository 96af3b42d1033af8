// Stand-in for Unity's BaseEventData (UnityEngine.EventSystems): event data carrying its event system and a used flag.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		readonly EventSystem m_eventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			m_eventSystem = eventSystem;
		}

		internal bool used { get; private set; }
		public void Reset() { used = false; }
	}
}
