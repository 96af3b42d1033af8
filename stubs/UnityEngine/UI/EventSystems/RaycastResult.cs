// Stand-in for Unity's RaycastResult (UnityEngine.EventSystems): one UI object hit by a pointer raycast.
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		public GameObject gameObject;
		public BaseRaycaster module;
		public int index;
		public int depth;
	}
}
