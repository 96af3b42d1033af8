/*
 * Converts pointer events on this UI element into touch phases for OnTouchEvent. Pointer down
 * becomes Begin, drag start and drag become Move, and pointer up becomes End. Only the left button
 * is passed on, and the time delta is always 0.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace pellavel.ui
{
    /// <summary>
    /// Provides touches from pointer events on this UI element
    /// </summary>
    [AddComponentMenu("PELLAVEL/UI/LocalTouchProvider", 36), RequireComponent(typeof(RectTransform))]
    public class LocalTouchProvider : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        public event ProcessTouchDelegate OnTouchEvent;

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive())
                return;
            Process(eventData, Touch.Phase.Move);
        }
        /// <summary>
        /// Leaving this empty keeps each touch from ending twice.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            // End is sent from OnPointerUp
        }
        public void OnDrag(PointerEventData eventData)
        {
            Process(eventData, Touch.Phase.Move);
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            Process(eventData, Touch.Phase.Begin);
        }
        public void OnPointerUp(PointerEventData eventData)
        {
            Process(eventData, Touch.Phase.End);
        }


        private void Process(PointerEventData eventData, Touch.Phase phase)
        {
            if (OnTouchEvent == null)
                return;
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            OnTouchEvent(GetTouchID(eventData), phase, eventData.position, 0);
        }

        /// <summary>
        /// The event system gives mouse pointers negative ids, so they all map to touch 0, while
        /// touch fingers keep their own non-negative ids.
        /// </summary>
        private int GetTouchID(PointerEventData eventData)
        {
            if (eventData.pointerId >= 0)
                return eventData.pointerId;
            return 0;
        }
    }
}
