/*
 * Feeds mouse input to OnTouchEvent as touch 0 and turns a scroll wheel step into a synthetic
 * two-finger pinch. Each call to ProcessTouches sends at most one mouse phase. While scrolling it
 * instead sends a whole Begin, Move and End sequence for both fingers.
 */
using UnityEngine;

namespace pellavel.ui
{
    /// <summary>
    ///     Provides global touches for all objects within your app
    /// </summary>
    public class GlobalTouchProvider
    {
        public event ProcessTouchDelegate OnTouchEvent;

        public void ProcessTouches()
        {
            ProcessMouseTouches();
        }

        private double m_lastMouseTime = GameTime.realTime;

        private void ProcessMouseTouches()
        {
            double elapsedTime = GameTime.realTime;
            // Time since the previous call, or since construction on the first call.
            float timeDelta = (float) (elapsedTime - m_lastMouseTime);
            m_lastMouseTime = elapsedTime;
            
            Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            // A press takes priority over a release and a release over a hold; the wheel is read
            // only while button 0 is idle.
            if (Input.GetMouseButtonDown(0))
            {
                OnTouchEvent(0, Touch.Phase.Begin, mousePos, timeDelta);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                OnTouchEvent(0, Touch.Phase.End, mousePos, timeDelta);
            }
            else if (Input.GetMouseButton(0))
            {
                OnTouchEvent(0, Touch.Phase.Move, mousePos, timeDelta);
            }
            else
            {
                float axis = Input.GetAxis("Mouse ScrollWheel");
                if (axis != 0f)
                {
                    // On a 1920x1080 screen the fingers start at (1440,540) and (480,540). An axis
                    // of 0.1 gives a scrollSpeed of 100 and moves them toward each other, to
                    // (1340,540) and (580,540). A negative axis moves them apart.
                    Vector2 screenCenter = new Vector2(Screen.width / 2, Screen.height / 2);
                    Vector2 offset = new Vector2(Screen.width / 4, 0);
                    Vector2 startPos = screenCenter + offset;
                    Vector2 startPos2 = screenCenter - offset;

                    float scrollSpeed = axis * 1000;

                    Vector2 offsetdiff = new Vector2(1, 0);

                    // The synthetic fingers use ids 0 and 1 and fixed time deltas instead of
                    // measured ones.
                    OnTouchEvent(0, Touch.Phase.Begin, startPos, 0);
                    OnTouchEvent(1, Touch.Phase.Begin, startPos2, 0);

                    OnTouchEvent(0, Touch.Phase.Move, startPos - offsetdiff * scrollSpeed, 0.01f);
                    OnTouchEvent(1, Touch.Phase.Move, startPos2 + offsetdiff * scrollSpeed, 0.01f);

                    OnTouchEvent(0, Touch.Phase.End, startPos - offsetdiff * scrollSpeed, 0);
                    OnTouchEvent(1, Touch.Phase.End, startPos2 + offsetdiff * scrollSpeed, 0);
                }
            }
        }
    }
}
