// Stand-in for Unity's CanvasGroup (UnityEngine): alpha, interactable and raycast blocking for a subtree of the UI.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		internal bool ignoreParentGroups { get; set; }
	}
}
