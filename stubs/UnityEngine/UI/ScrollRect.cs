// Stand-in for Unity's ScrollRect (UnityEngine.UI): normalized scroll positions computed from, and applied to, the content's place in the viewport.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		static readonly Vector3[] s_corners = new Vector3[4];

		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public float scrollSensitivity { get; set; } = 1f;

		RectTransform viewRect { get { return viewport != null ? viewport : transform as RectTransform; } }

		void GetBounds(out Vector2 contentMin, out Vector2 contentSize, out Vector2 viewMin, out Vector2 viewSize)
		{
			var view = viewRect;
			var vr = view.rect;
			viewMin = vr.min;
			viewSize = vr.size;
			contentMin = viewMin;
			contentSize = Vector2.zero;
			if (content == null)
				return;
			content.GetWorldCorners(s_corners);
			Vector2 min = view.InverseTransformPoint(s_corners[0]);
			Vector2 max = min;
			for (int i = 1; i < 4; i++)
			{
				Vector2 p = view.InverseTransformPoint(s_corners[i]);
				min = Vector2.Min(min, p);
				max = Vector2.Max(max, p);
			}
			contentMin = min;
			contentSize = max - min;
		}

		float GetNormalizedPosition(int axis)
		{
			Vector2 cMin, cSize, vMin, vSize;
			GetBounds(out cMin, out cSize, out vMin, out vSize);
			if (cSize[axis] <= vSize[axis] || Mathf.Approximately(cSize[axis], vSize[axis]))
				return vMin[axis] > cMin[axis] ? 1f : 0f;
			return (vMin[axis] - cMin[axis]) / (cSize[axis] - vSize[axis]);
		}

		void SetNormalizedPosition(float value, int axis)
		{
			if (content == null)
				return;
			Vector2 cMin, cSize, vMin, vSize;
			// Unity first forces any pending layout rebuild and, after moving the content, zeroes
			// that axis's scroll velocity and refreshes its bounds; this stub only moves the
			// content.
			GetBounds(out cMin, out cSize, out vMin, out vSize);
			float hidden = cSize[axis] - vSize[axis];
			float offset = vMin[axis] - value * hidden - cMin[axis];
			var local = content.localPosition;
			if (Mathf.Abs(offset) <= 0.01f)
				return;
			local[axis] += offset;
			content.localPosition = local;
		}

		public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}
	}
}
