// Stand-in for Unity's PointerEventData (UnityEngine.EventSystems): a pointer's button, positions and the objects it touches.
namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }
		public int pointerId { get; set; } = -1;
		public Vector2 position { get; set; }
		public GameObject pointerDrag { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		internal RaycastResult pointerPressRaycast { get; set; }
		public Camera pressEventCamera { get { return pointerPressRaycast.module != null ? pointerPressRaycast.module.eventCamera : null; } }
	}
}
