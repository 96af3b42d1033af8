/*
 * Maps presses and drags on its rect to a stick value, measured from the rect's pivot in units of
 * the radius, and moves the handle to match. The pointer callbacks only store the value; nothing
 * is sent until ManualUpdate is called, so the owner decides when in a frame listeners hear it.
 * m_released makes the first call after a release send the zero once, even though dragging has
 * already stopped.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace pellavel.input
{
    /// <summary>
    /// On-screen stick: dragging the handle gives an axis of length up to 1, sent on each manual update while dragged and once as zero when released
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Joystick : UIBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        [Serializable]
        public class ValueChangeEvent : UnityEvent<Vector2> {}

        [SerializeField] private RectTransform _Handle = null;
        [SerializeField] private float _Radius = 100;

        public ValueChangeEvent OnValueChange = new ValueChangeEvent();

        public bool isDragging { get { return m_dragging; } }

        private bool m_dragging;
        private bool m_released;
        private Vector2 m_value;

        public void OnPointerDown(PointerEventData eventData)
        {
            m_dragging = true;
            OnDrag(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!m_dragging)
                return;
            Vector2 local;
            // A pointer that can't be mapped into the rect's plane is ignored, leaving the last
            // value.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform) transform, eventData.position, eventData.pressEventCamera, out local))
                return;
            // Example: radius 100 and a local point (150, 0) give (1.5, 0), clamped to (1, 0), so
            // the handle stops at the rim at (100, 0).
            m_value = Vector2.ClampMagnitude(local / _Radius, 1);
            if (_Handle)
                _Handle.anchoredPosition = m_value * _Radius;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            m_dragging = false;
            m_released = true;
            m_value = Vector2.zero;
            if (_Handle)
                _Handle.anchoredPosition = Vector2.zero;
        }

        public void ManualUpdate()
        {
            if (m_dragging || m_released)
            {
                m_released = false;
                OnValueChange.Invoke(m_value);
            }
        }
    }
}
