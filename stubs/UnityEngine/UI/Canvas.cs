// Stand-in for Unity's Canvas (UnityEngine): the root of a UI, holding its sorting and camera; nothing is drawn.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }

		public static void ForceUpdateCanvases() { }
	}
}
