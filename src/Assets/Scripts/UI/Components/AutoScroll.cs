using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
	/// <summary>
	/// Плавная прокрутка контента вручную или по фокусу.
	/// </summary>
	public class AutoScroll
	{
		private ScrollRect m_scrollRect;
		private float m_scrollBound;
		private bool m_onScroll;
		private float m_desiredAnchorPos;
		private float m_downBound;

		private bool m_enableAutoscroll;
		private Transform m_currentAutoscroll;

		/// <summary>
		/// Until Init runs, the bounds are up 1 and down 0; Init's own defaults are up 0 and down
		/// 1.
		/// </summary>
		private float m_upBound = 1;

		private Vector3[] m_wcorners = new Vector3[4];
		private Vector3[] m_ccorners = new Vector3[4];

		/// <summary>
		/// Each Update closes SPEED * dt of the remaining gap. For example, at dt 0.016 that is 16%
		/// of the distance left.
		/// </summary>
		private const float SPEED = 10f;

		/// <summary>
		/// Граница при достижении которой сцена перестанет прокручиваться вверх при прокрутке до элемента.
		/// </summary>
		/// <remarks>Должно быть в диапазоне (0.0f;1.0f).</remarks>
		public float upScrollBound { set { m_upBound = Mathf.Clamp01(value); } }

		/// <summary>
		/// Граница при достижении которой сцена перестанет прокручиваться вниз при прокрутке до элемента.
		/// </summary>
		/// <remarks>Должно быть в диапазоне (0.0f;1.0f).</remarks>
		public float downScrollBound { set { m_downBound = Mathf.Clamp01(value); } }

		/// <summary>
		/// Инициализация автовыбора.
		/// </summary>
		/// <param name="scrollRect"></param>
		/// <param name="upBound">Граница при достижении которой сцена перестанет прокручиваться.</param>
		/// <param name="autoScroll">Автоматическая прокрутка при выборе другого элемента.</param>
		public void Init(ScrollRect scrollRect, float upBound = 0, float downBound = 1, bool autoScroll = false)
		{
			m_scrollRect = scrollRect;
			upScrollBound = upBound;
			downScrollBound = downBound;
			m_enableAutoscroll = autoScroll;
		}

		/// <summary>
		/// Установить автоматическую прокрутку при выборе другого элемента.
		/// </summary>
		public void SetAutoScroll(bool enable)
		{
			m_enableAutoscroll = enable;
		}

		/// <summary>
		/// Вручую прокрутить.
		/// </summary>
		/// <param name="pos">Позиция прокрутки.</param>
		public void SetScrollPos(float pos)
		{
			// Manual scrolling switches off following the selection.
			m_enableAutoscroll = false;
			SetScrollPosInt(pos);
		}

		/// <summary>
		/// Прокрутить до выбранного элемента.
		/// </summary>
		public void ScrollTo(Transform element)
		{
			m_enableAutoscroll = false;
			ScrollToInt(element);
		}

		private void SetScrollPosInt(float pos)
		{
			m_desiredAnchorPos = Mathf.Clamp01(pos);
			m_onScroll = true;
		}

		private void ScrollToInt(Transform element)
		{
			if (!element) return;

			// Forces a layout pass so the corners reflect the current content size.
			Canvas.ForceUpdateCanvases();

			m_scrollRect.viewport.GetWorldCorners(m_wcorners);
			m_scrollRect.content.GetWorldCorners(m_ccorners);

			// World corners: index 0 is bottom-left and index 1 is top-left. cExpand is how far
			// the content top sits above the viewport top.
			float vSize = Mathf.Abs(m_wcorners[1].y - m_wcorners[0].y);
			float cSize = Mathf.Abs(m_ccorners[1].y - m_ccorners[0].y);
			float cExpand = m_ccorners[1].y - m_wcorners[1].y;

			float yc = element.position.y;
			float ymin = m_wcorners[1].y;
			float ymax = m_wcorners[0].y;

			// Shrinks the band the element may sit in: ymin drops by upBound of the viewport
			// height, and ymax rises by (1 - downBound). Up 0 and down 1 leave the whole viewport.
			ymin -= vSize * m_upBound;
			ymax += vSize * (1 - m_downBound);

			if (yc > ymin)
			{
				cExpand += ymin - yc;
				// Result is a normalized position, where 1 is the top. Example: cSize 1000, vSize
				// 200, cExpand 400 give 0.5. An element 50 above the band makes cExpand 350,
				// giving 0.5625.
				float pos = 1f - cExpand / (cSize - vSize);
				SetScrollPosInt(pos);
			}
			else if (yc < ymax)
			{
				cExpand += ymax - yc;
				float pos = 1f - cExpand / (cSize - vSize);
				SetScrollPosInt(pos);
			}
		}



		/// <summary>
		/// Обновить. Вызывать каждый апдейт.
		/// </summary>
		/// <param name="dt"></param>
		public void Update(float dt)
		{
			if (m_enableAutoscroll)
			{
				var selectable = UI.selected;
				// Scrolls only when the selection changes and lies inside this ScrollRect.
				if (selectable && selectable.transform != m_currentAutoscroll && selectable.transform.GetComponentInParent<ScrollRect>() == m_scrollRect)
				{
					m_currentAutoscroll = selectable.transform;
					ScrollToInt(m_currentAutoscroll);
				}
			}

			if (!m_onScroll) return;

			float anchorPos = m_scrollRect.verticalNormalizedPosition;
			// Movement stops once the position is within 0.001 of the target.
			if (Mathf.Abs(anchorPos - m_desiredAnchorPos) < 0.001f)
			{
				m_onScroll = false;
				return;
			}

			float t = SPEED * dt;
			// The factor is capped at 1, so a long frame never overshoots the target.
			float delta = (m_desiredAnchorPos - anchorPos) * (t < 1 ? t : 1);
			anchorPos += delta;

			m_scrollRect.verticalNormalizedPosition = anchorPos;
		}

		/// <summary>
		/// Прокрутить до данного элемента в одном кадре. Для показа окна например вызывается для выбранной кнопки.
		/// </summary>
		public static void ScrollTo(ScrollRect scrollRect, Transform element)
		{
			if (!scrollRect || !element) return;

			AutoScroll scroll = new AutoScroll();
			scroll.Init(scrollRect, 0f, 1f, false);
			scroll.ScrollTo(element);
			// The huge dt makes the factor 1, so this single Update jumps straight to the target.
			scroll.Update(1e9f); // советский тайм степ
		}

		/// <summary>
		/// Определить, видимый ли данный элемент.
		/// </summary>
		/// <param name="element"></param>
		/// <returns></returns>
		public bool IsVisible(Transform element)
		{
			if (!element) return false;

			m_scrollRect.viewport.GetWorldCorners(m_wcorners);
			m_scrollRect.content.GetWorldCorners(m_ccorners);

			float vSize = Mathf.Abs(m_wcorners[1].y - m_wcorners[0].y);
			float cSize = Mathf.Abs(m_ccorners[1].y - m_ccorners[0].y);
			float cExpand = m_ccorners[1].y - m_wcorners[1].y;

			float yc = element.position.y;
			float ymin = m_wcorners[1].y;
			float ymax = m_wcorners[0].y;

			// Only the element's pivot height is checked against the full viewport; the scroll
			// bounds are ignored.
			return yc >= m_wcorners[0].y && yc <= ymin;
		}
	}
}
