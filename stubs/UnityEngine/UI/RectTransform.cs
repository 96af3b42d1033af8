// Stand-in for Unity's RectTransform (UnityEngine): anchors, pivot and size laid out against the parent's rect.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_sizeDelta = new Vector2(100f, 100f);
		Vector2 m_pivot = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// A rect transform with no RectTransform parent, such as a root canvas, is measured
		/// against an empty rect here and keeps its sizeDelta (100 by 100 by default); Unity sizes
		/// a screen-space canvas to the screen.
		/// </summary>
		Rect parentRect { get { return parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

		Vector2 anchorReference
		{
			get
			{
				var pr = parentRect;
				return pr.position + Vector2.Scale(m_anchorMin + Vector2.Scale(m_anchorMax - m_anchorMin, m_pivot), pr.size);
			}
		}

		public Rect rect
		{
			get
			{
				var size = m_sizeDelta + Vector2.Scale(m_anchorMax - m_anchorMin, parentRect.size);
				return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 anchoredPosition
		{
			get { return (Vector2)localPosition - anchorReference; }
			set
			{
				var p = anchorReference + value;
				localPosition = new Vector3(p.x, p.y, localPosition.z);
			}
		}

		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
		public Vector2 anchorMin { get { return m_anchorMin; } set { var a = anchoredPosition; m_anchorMin = value; anchoredPosition = a; } }
		public Vector2 anchorMax { get { return m_anchorMax; } set { var a = anchoredPosition; m_anchorMax = value; anchoredPosition = a; } }

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot); }
			set
			{
				Vector2 d = value - offsetMin;
				m_sizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - m_pivot);
			}
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot); }
			set
			{
				Vector2 d = value - offsetMax;
				m_sizeDelta += d;
				anchoredPosition += Vector2.Scale(d, m_pivot);
			}
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			var r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}
	}
}
