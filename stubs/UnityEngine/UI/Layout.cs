// Stand-in for Unity's layout components (UnityEngine.UI): layout groups and fitters hold their settings; no layout pass is run.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public int constraintCount { get; set; } = 2;
	}

	public class ContentSizeFitter : UIBehaviour
	{
		public virtual void SetLayoutVertical() { }
	}

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
