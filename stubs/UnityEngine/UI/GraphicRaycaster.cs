// Stand-in for Unity's GraphicRaycaster (UnityEngine.UI): finds the raycast-target graphics of its canvas under a screen point.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		public override Camera eventCamera
		{
			get
			{
				var canvas = GetComponent<Canvas>();
				return canvas != null ? canvas.worldCamera : null;
			}
		}

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var cam = eventCamera;
			var hits = new List<RaycastResult>();
			var graphics = GetComponentsInChildren<Graphic>();
			for (int i = 0; i < graphics.Length; i++)
			{
				var g = graphics[i];
				if (!g.raycastTarget || !g.IsActive() || g.rectTransform == null)
					continue;
				if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam))
					continue;
				// Depth here is the index in child order, so later children come first; Unity uses
				// the canvas draw depth and also honours CanvasGroup blocksRaycasts.
				hits.Add(new RaycastResult { gameObject = g.gameObject, module = this, depth = i });
			}
			hits.Sort((a, b) => b.depth.CompareTo(a.depth));
			for (int i = 0; i < hits.Count; i++)
			{
				var r = hits[i];
				r.index = resultAppendList.Count;
				resultAppendList.Add(r);
			}
		}
	}
}
