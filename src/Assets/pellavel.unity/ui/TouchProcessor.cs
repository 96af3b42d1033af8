using System.Collections.Generic;
using UnityEngine;

namespace pellavel.ui
{
    /// <summary>
    /// Collects the touches of a frame from the touch providers until they are cleared
    /// </summary>
    public class TouchProcessor
    {
        private readonly List<Touch> m_touches = new List<Touch>(8);

        public IEnumerable<Touch> touches => m_touches;
        public int touchCount { get { return m_touches.Count; } }

        public void ProcessTouch(int fingerId, Touch.Phase phase, Vector2 position, float deltaTime)
        {
            m_touches.Add(new Touch {id = fingerId, phase = phase, pos = position});
        }

        public void ClearTouches()
        {
            m_touches.Clear();
        }
    }
}
