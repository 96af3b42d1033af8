// Stand-in for Unity's ExecuteEvents (UnityEngine.EventSystems): sends an event to the handlers on a game object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
		internal static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
		internal static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

		static List<T> GetHandlers<T>(GameObject target) where T : IEventSystemHandler
		{
			var list = new List<T>();
			if (target == null || !target.activeInHierarchy)
				return list;
			foreach (var c in target.GetComponents<Component>())
			{
				if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled))
					list.Add(h);
			}
			return list;
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			var handlers = GetHandlers<T>(target);
			foreach (var h in handlers)
			{
				try
				{
					functor(h, eventData);
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}
	}
}
