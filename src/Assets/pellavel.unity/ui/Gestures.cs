/*
 * Turns a stream of per-finger touch phases into taps, four-way swipes and pinch zooms. Each
 * finger id from 0 to 7 has a GestureData slot whose phase runs from None or Ended through Began
 * and Move to Recognized, Ended or Canceled. AddTouch updates the slot and appends results to the
 * gesture list, which grows until ClearGestures or Reset. m_numActiveTouches follows Begin and
 * End, and it is rebuilt from the slots whenever a touch is canceled or arrives out of order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace pellavel.ui
{
    public class Gestures
    {
        class GestureData
        {
            public enum Phase
            {
                None = 0,
                Began = 1,
                Move = 2,
                Ended = 3,
                Recognized = 4,
                Canceled = 5
            }

            public Phase phase = Phase.None;
            public Vector2 startPos = Vector2.zero;
            public Vector2 currentPos = Vector2.zero;
            public float distance = 0;
            public double begunTime = 0;
        }

        /// <summary>
        /// Returns a copy, so reading does not consume gestures; callers must clear them.
        /// </summary>
        public Gesture[] gestures => m_gestures.ToArray();
        public bool onMultitouch => m_numActiveTouches > 1;

        private GestureData[] m_gestureDatas = null;
        private List<Gesture> m_gestures;

        /// <summary>
        /// Counts touches from Begin to End, so a finger whose swipe has been Recognized still
        /// counts until it lifts.
        /// </summary>
        private int m_numActiveTouches = 0;

        private float m_swipeLength = 0;
        private float m_maxTapDist = 0;
        private float m_maxTapTime = 1;

        /**
         * 
         * @param swipeLength - part of the screen width of which the swipe has to be larger, e.g. 0.1f = 10% of the screen width
         * @param maxTapDist - part of the screen width of which the finger has to be moved
                               between touch and release, e.g.: 0.01 = max 1% of the screen height
         * @param maxTapTime - time in seconds of the max duration from touch down to release
         */
        public Gestures(float swipeLength, float maxTapDist, float maxTapTime)
        {
            // Eight fixed slots, indexed directly by finger id.
            m_gestureDatas = new GestureData[8];
            for (int i = 0; i < m_gestureDatas.Length; ++i)
            {
                GestureData data = new GestureData();
                ResetGesture(data);
                m_gestureDatas[i] = data;
            }

            m_gestures = new List<Gesture>(16);
            // Thresholds become pixels from the screen width at construction. For example,
            // swipeLength 0.1 on a 1920-wide screen is 192 px and maxTapDist 0.01 is 19.2 px. Both
            // distances use the width, and a later resize does not rescale them.
            m_swipeLength = Screen.width * swipeLength;
            m_maxTapDist = Screen.width * maxTapDist;
            m_maxTapTime = maxTapTime;
            m_numActiveTouches = 0;
        }

        public void Reset()
        {
            ClearGestures();
            foreach (GestureData data in m_gestureDatas)
            {
                ResetGesture(data);
            }

            m_numActiveTouches = 0;
        }

        public void AddTouch(Touch t)
        {
            // Ids outside 0 to 7 are dropped.
            if (t.id < 0 || t.id >= m_gestureDatas.Length)
            {
                Warning("invalid finger id=" + t.id);
                return;
            }

            GestureData gestureData = m_gestureDatas[t.id];

            switch (t.phase)
            {
                case Touch.Phase.Begin:
                    // A slot still in Began or Move means its End was never seen. It is canceled
                    // and the count is rebuilt, so the old touch is not counted twice.
                    if (gestureData.phase != GestureData.Phase.Ended
                        && gestureData.phase != GestureData.Phase.Recognized
                        && gestureData.phase != GestureData.Phase.Canceled
                        && gestureData.phase != GestureData.Phase.None)
                    {
                        Warning("invalid gesture phase=" + gestureData.phase + " touch phase=" + t.phase);
                        gestureData.phase = GestureData.Phase.Canceled;
                        CalculateActiveTouches();
                    }

                    ResetGesture(gestureData);
                    gestureData.phase = GestureData.Phase.Began;
                    gestureData.startPos = t.pos;
                    gestureData.currentPos = gestureData.startPos;
                    gestureData.begunTime = GameTime.realTime;
                    ++m_numActiveTouches;
                    break;
                case Touch.Phase.Move:
                    // Once a swipe is recognized, further moves of that finger are ignored until
                    // it lifts, so one touch yields at most one swipe.
                    if (gestureData.phase != GestureData.Phase.Recognized)
                    {
                        if (gestureData.phase != GestureData.Phase.Began
                            && gestureData.phase != GestureData.Phase.Move)
                        {
                            Warning("invalid gesture phase=" + gestureData.phase + " touch phase=" + t.phase);
                            return;
                        }

                        gestureData.phase = GestureData.Phase.Move;
                        Vector2 newPosition = t.pos;

                        GestureData firstData = null;
                        GestureData secondData = null;

                        if (m_numActiveTouches > 1)
                        {
                            // Picks the first two slots, in id order, that are in Began or Move.
                            foreach (GestureData data in m_gestureDatas)
                            {
                                if (data.phase == GestureData.Phase.Began || data.phase == GestureData.Phase.Move)
                                {
                                    if (firstData == null)
                                    {
                                        firstData = data;
                                    }
                                    else
                                    {
                                        secondData = data;
                                        break;
                                    }
                                }
                            }
                        }

                        //检验是否有其他正在滑动的手指时间
                        if (m_numActiveTouches > 1)
                        {
                            // The move counts as a pinch only when this finger is one of those
                            // two; a third finger falls through to the swipe check.
                            if (firstData != null && secondData != null && (firstData == gestureData || secondData == gestureData))
                            {
                                // The other finger's last known position is the reference point.
                                Vector2 center = firstData == gestureData ? secondData.currentPos : firstData.currentPos;

                                // Change in distance to the other finger. For example, with the
                                // other finger at (0,0) and this one moving from (100,0) to
                                // (130,0), d is 30, giving a ZoomIn of 30 / Screen.width. Moving
                                // closer gives a negative d and a ZoomOut.
                                float d = (newPosition - center).magnitude - (gestureData.currentPos - center).magnitude;

                                AddGesture(d < 0 ? Gesture.Type.ZoomOut : Gesture.Type.ZoomIn,
                                           gestureData.startPos, Mathf.Abs(d) / Screen.width);
                                gestureData.currentPos = newPosition;
                                // Pinch moves skip the swipe test entirely.
                                break;
                            }
                        }

                        //检验是否在当前手指上发生扫掠事件
                        if (Vector2.Distance(newPosition, gestureData.startPos) >= m_swipeLength)
                        {
                            // The distance is measured from where the touch began, not from the
                            // last move, so a slow drag can also become a swipe.
                            gestureData.phase = GestureData.Phase.Recognized;
                            Vector2 direction = newPosition - gestureData.startPos;
                            direction.Normalize();

                            //determine swipe direction
                            if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
                            {
                                AddGesture(direction.x < 0 ? Gesture.Type.Swipe_Left : Gesture.Type.Swipe_Right, gestureData.startPos);
                            }
                            else
                            {
                                AddGesture(direction.y < 0 ? Gesture.Type.Swipe_Down : Gesture.Type.Swipe_Up, gestureData.startPos);
                            }
                        }

                        gestureData.currentPos = newPosition;
                        break;
                    }
                    else
                    {
                        break;
                    }
                case Touch.Phase.End:
                    // A finger that has swiped lifts without producing a tap.
                    if (gestureData.phase == GestureData.Phase.Recognized)
                    {
                        --m_numActiveTouches;
                        break;
                    }
                    else if (gestureData.phase != GestureData.Phase.Began
                             && gestureData.phase != GestureData.Phase.Move)
                    {
                        Warning("invalid gesture phase=" + gestureData.phase + " touch phase=" + t.phase);
                        gestureData.phase = GestureData.Phase.Ended;
                        CalculateActiveTouches();
                        break;
                    }

                    //travel distance short enough and duration short enough for a tap gesture?
                    if ((Vector2.Distance(gestureData.startPos, t.pos) <= m_maxTapDist)
                        && ((GameTime.realTime - gestureData.begunTime) <= m_maxTapTime))
                    {
                        // Both limits must hold: the finger moved at most m_maxTapDist from its
                        // start and lifted within m_maxTapTime seconds of Begin. A finger that
                        // took part in a pinch also taps if it ends close to its start.
                        AddGesture(Gesture.Type.Tap, gestureData.startPos);
                    }

                    --m_numActiveTouches;
                    gestureData.phase = GestureData.Phase.Ended;
                    break;
                // Abort always cancels the slot, even from an unexpected phase, and rebuilds the
                // count instead of decrementing it.
                case Touch.Phase.Abort:
                    if (gestureData.phase != GestureData.Phase.Began
                        && gestureData.phase != GestureData.Phase.Move
                        && gestureData.phase != GestureData.Phase.Recognized)
                    {
                        Warning("invalid gesture phase=" + gestureData.phase + " touch phase=" + t.phase);
                    }

                    gestureData.phase = GestureData.Phase.Canceled;
                    CalculateActiveTouches();
                    break;
            }
        }

        public void ClearGestures()
        {
            m_gestures.Clear();
        }

        private void AddGesture(Gesture.Type type, Vector2 origin)
        {
            // Positions are truncated to whole pixels. Only pinches carry a magnitude in value;
            // taps and swipes get 0.
            var g = new Gesture
                         {
                             type = type, x = (int) origin.x, y = (int) origin.y, value = 0
                         };
            m_gestures.Add(g);
        }

        private void AddGesture(Gesture.Type type, Vector2 origin, float value)
        {
            var g = new Gesture
                         {
                             type = type, x = (int) origin.x, y = (int) origin.y, value = value
                         };
            
            m_gestures.Add(g);
        }

        private void ResetGesture(GestureData g)
        {
            g.phase = GestureData.Phase.None;
            g.startPos = Vector2.zero;
            g.currentPos = Vector2.zero;
            g.distance = 0.0f;
            g.begunTime = 0;
        }

        private void CalculateActiveTouches()
        {
            // Counts only Began and Move, so Recognized fingers drop out here even though the
            // Begin and End bookkeeping kept them.
            m_numActiveTouches = 0;
            foreach (GestureData data in m_gestureDatas)
            {
                if (data.phase == GestureData.Phase.Began || data.phase == GestureData.Phase.Move)
                {
                    ++m_numActiveTouches;
                }
            }
        }

        private void Warning(string warning)
        {
        }
    }
}
