/*
 * Holds transforms with their callbacks. On each Update it asks the test given to Init about every
 * transform, and it calls back only on the first check or when the answer differs from the last
 * one. Update does nothing until Init has been called, and Clear drops the elements without
 * calling them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace rpg.ui
{
    // Tells each added element when it comes into view or goes out of it (so that only the visible ones are filled).
    public class VisibilityUpdater
    {
        class Element
        {
            public Transform transform;
            public Action<bool> onVisibilityChanged;
            /// <summary>
            /// Because checkedOnce starts false, the first Update always reports, even when the
            /// element is not visible.
            /// </summary>
            public bool checkedOnce;
            public bool visible;
        }

        Func<Transform, bool> m_isVisible;
        List<Element> m_elements = new List<Element>();

        public void Init(Func<Transform, bool> isVisible)
        {
            m_isVisible = isVisible;
        }

        public void Add(Transform transform, Action<bool> onVisibilityChanged)
        {
            m_elements.Add(new Element { transform = transform, onVisibilityChanged = onVisibilityChanged });
        }

        public void Clear()
        {
            m_elements.Clear();
        }

        public void Update()
        {
            if (m_isVisible == null)
                return;

            foreach (Element e in m_elements)
            {
                // A destroyed or null transform counts as not visible, and the visibility test is
                // not called for it.
                bool visible = e.transform && m_isVisible(e.transform);
                if (e.checkedOnce && e.visible == visible)
                    continue;

                e.checkedOnce = true;
                e.visible = visible;
                if (e.onVisibilityChanged != null)
                    e.onVisibilityChanged(visible);
            }
        }
    }
}
