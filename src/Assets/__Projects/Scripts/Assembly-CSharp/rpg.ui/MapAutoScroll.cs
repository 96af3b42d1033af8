/*
 * Moves a ScrollRect's normalized position automatically, either through a queue of target
 * transforms or by chasing one transform. A small state machine holds the mode. AddScrollPoint
 * queues a target and starts ScrollToPoint, which eases to each target over its scroll time, and
 * then WaitPoint holds for that target's wait time before the next one. Follow clears the queue
 * and tracks one transform every update. Init must come first and Update must be driven each
 * frame; CalculateScrollPos converts a transform into the normalized position that centres it in
 * the viewport.
 */
using System.Collections.Generic;
using System.Linq;
using pellavel.math;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    public class MapAutoScroll
    {
        /// <summary>
        /// In Default the queue is empty. Only ScrollToPoint and WaitPoint use the queue head, and
        /// Following ignores the queue.
        /// </summary>
        private enum State
        {
            Default,
            ScrollToPoint,
            WaitPoint,
            Following
        }

        /// <summary>
        /// fromPoint and point are filled in by SetState when this entry becomes the head. They use
        /// the scroll position and the element's position at that moment, so later movement of the
        /// element is not tracked.
        /// </summary>
        private class ScrollPoint
        {
            public Transform element;
            public float waitTime;
            public float scrollTime;
            public Vector2 fromPoint;
            public Vector2 point;
        }


        private ScrollRect m_scrollRect;

        private State m_state;
        private float m_stateTime;

        private Transform m_followTo;
        private float m_followDamping;

        private List<ScrollPoint> m_scrollPoints = new List<ScrollPoint>();

        /// <summary>
        /// Added to the normalized vertical result before clamping, so it offsets every computed
        /// target vertically; Init resets it to zero.
        /// </summary>
        public float yScrollShift
        {
            set;
            private get;
        }

        public bool onFollowing => m_state == State.Following;


        public void Init(ScrollRect scrollRect)
        {
            m_scrollRect = scrollRect;
            yScrollShift = 0;
        }

        public void ClearScrollPoints()
        {
            SetState(State.Default);
        }

        /// <summary>
        /// While already in ScrollToPoint, SetState returns early, so the current scroll continues
        /// and the new point waits its turn. While in WaitPoint, the state change restarts the
        /// already reached head entry from the current position, and its wait then starts over.
        /// Null or destroyed elements are ignored.
        /// </summary>
        public void AddScrollPoint(Transform element, float scrollTime, float waitForNext = 0f)
        {
            if(!element)
            {
                return;
            }

            m_scrollPoints.Add(new ScrollPoint {
                    element = element,
                    waitTime = waitForNext,
                    scrollTime = scrollTime
                });
            SetState(State.ScrollToPoint);
        }

        /// <summary>
        /// Entering Following clears any queued points. Calling this while already following only
        /// swaps the target and damping, because SetState returns early for the same state.
        /// </summary>
        public void Follow(Transform element, float damping)
        {
            if(!element)
            {
                return;
            }

            m_followTo = element;
            m_followDamping = damping;
            SetState(State.Following);
        }

        public void StopFollowing()
        {
            if(m_state == State.Following)
            {
                SetState(State.Default);
            }
        }

        /// <summary>
        /// Jumps to the last queued target rather than the head, then drops the whole queue. If
        /// that last element was destroyed, scrolling just stops where it is.
        /// </summary>
        public void ScrollImmediately()
        {
            if(m_state == State.ScrollToPoint || m_state == State.WaitPoint)
            {
                if(m_scrollPoints.Last().element)
                {
                    m_scrollRect.normalizedPosition = CalculateScrollPos(m_scrollPoints.Last().element);
                }
                SetState(State.Default);
            }
        }

        public void Update(float dt)
        {
            // Advanced before the switch, so the first update after a state change already sees dt
            // of progress.
            m_stateTime += dt;
            switch(m_state)
            {
                default:
                    break;

                case State.ScrollToPoint:
                {
                    ScrollPoint point = m_scrollPoints[0];
                    // A scroll time of zero or less fails this test on the first update and snaps
                    // straight to the target.
                    if(m_stateTime < point.scrollTime)
                    {
                        m_scrollRect.normalizedPosition = Vector2.Lerp(point.fromPoint, point.point,
                            Math.SinDamping(Math.SinDamping(m_stateTime / point.scrollTime)));
                    } else
                    {
                        m_scrollRect.normalizedPosition = point.point;
                        SetState(State.WaitPoint);
                    }
                }
                break;

                case State.WaitPoint:
                {
                    // The reached entry stays at index 0 during its wait and is removed only
                    // afterwards.
                    if(m_stateTime >= m_scrollPoints[0].waitTime)
                    {
                        m_scrollPoints.RemoveAt(0);
                        SetState(m_scrollPoints.Count > 0 ? State.ScrollToPoint : State.Default);
                    }
                }
                break;

                case State.Following:
                {
                    if(m_followTo)
                    {
                        // Each update closes the fraction dt * damping of the remaining gap, e.g.
                        // damping 5 at dt 0.02 closes 10%. Vector2.Lerp clamps that factor to 1,
                        // so a large product snaps to the target.
                        m_scrollRect.normalizedPosition = Vector2.Lerp(m_scrollRect.normalizedPosition,
                            CalculateScrollPos(m_followTo), dt * m_followDamping);
                    } else
                    {
                        // A destroyed target ends following.
                        SetState(State.Default);
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Does nothing when the state is unchanged, so m_stateTime is not reset and the setup is
        /// not rerun. The switch can still replace the requested state with Default when no usable
        /// point remains.
        /// </summary>
        private void SetState(State state)
        {
            if(state == m_state)
            {
                return;
            }

            switch(state)
            {
                default:
                {
                    // Default clears the queue, which is how ClearScrollPoints and
                    // ScrollImmediately empty it.
                    m_scrollPoints.Clear();
                }
                break;

                case State.ScrollToPoint:
                {
                    // Destroyed elements at the head are discarded before a target is computed; if
                    // none remain, the state becomes Default.
                    while(m_scrollPoints.Count > 0 && !m_scrollPoints[0].element)
                    {
                        m_scrollPoints.RemoveAt(0);
                    }
                    if(m_scrollPoints.Count == 0)
                    {
                        state = State.Default;
                    } else
                    {
                        // Start and end are captured once, so the eased scroll runs between fixed
                        // positions.
                        m_scrollPoints[0].fromPoint = m_scrollRect.normalizedPosition;
                        m_scrollPoints[0].point = CalculateScrollPos(m_scrollPoints[0].element);
                    }
                }
                break;

                case State.WaitPoint:
                {
                    if(m_scrollPoints.Count == 0)
                    {
                        state = State.Default;
                    }
                }
                break;

                case State.Following:
                {
                    m_scrollPoints.Clear();
                }
                break;

            }
            m_state = state;
            m_stateTime = 0;
        }

        private Vector2 CalculateScrollPos(Transform element)
        {
            // Forces a layout pass so the corners read below reflect changes made this frame.
            Canvas.ForceUpdateCanvases();

            // Limits      
            Vector3[] corners = new Vector3[4];
            m_scrollRect.viewport.GetWorldCorners(corners);

            Vector3[] cornersContent = new Vector3[4];
            m_scrollRect.content.GetWorldCorners(cornersContent);

            // The ±1000000 seeds are replaced by the first corner, so the loop yields the bounding
            // box of the four corners.
            Vector3 minCorners = new Vector3(1000000f, 1000000f, 1000000f);
            Vector3 maxCorners = new Vector3(-1000000f, -1000000f, -1000000f);
            foreach(Vector3 p in corners)
            {
                minCorners = Vector3.Min(minCorners, p);
                maxCorners = Vector3.Max(maxCorners, p);
            }

            Vector3 minCornersContent = new Vector3(1000000f, 1000000f, 1000000f);
            Vector3 maxCornersContent = new Vector3(-1000000f, -1000000f, -1000000f);
            foreach(Vector3 p in cornersContent)
            {
                minCornersContent = Vector3.Min(minCornersContent, p);
                maxCornersContent = Vector3.Max(maxCornersContent, p);
            }

            Vector2 viewSize = To2(maxCorners - minCorners);
            Vector2 viewSizeContent = To2(maxCornersContent - minCornersContent);

            // The target's offset is measured from the content's minimum corner, using only the
            // world x and z axes.
            Vector2 point = To2(element.position) - To2(minCornersContent);
            Vector2 scrollRange = viewSizeContent - viewSize;

            // Subtracting half the viewport centres the element, and dividing by the scroll range
            // normalizes it. Example: content 3000 wide, viewport 1000, element 1500 from the
            // content edge gives (1500 − 500) / 2000 = 0.5. Results outside 0..1 are clamped.
            point = point - new Vector2(viewSize.x * 0.5f, viewSize.y * 0.5f);
            point = new Vector2(Mathf.Clamp01(point.x / scrollRange.x), Mathf.Clamp01(point.y / scrollRange.y + yScrollShift));
            return point;
        }

        /// <summary>
        /// Keeps x and z and drops y, so positions are compared in the world XZ plane.
        /// </summary>
        private Vector2 To2(Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }
    }
}
