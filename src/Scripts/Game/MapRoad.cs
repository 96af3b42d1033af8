/*
 * Moves a cursor along a spline between two map levels. It uses three curve components that Awake
 * caches from the same GameObject: one gives the length and section distances, one holds the
 * cursor's distance, and one moves the cursor at a speed and reports the points it reaches.
 * Reached points are forwarded through onUnexpectedPoint. Reset sets the direction and start
 * before GetPosition reads where the cursor is.
 */
using UnityEngine;
using pellavel;
using BansheeGz.BGSpline.Curve;
using BansheeGz.BGSpline.Components;

namespace rpg
{
    public class MapRoad : MonoBehaviour
    {
        [SerializeField]
        MapLevel _Level1;

        [SerializeField]
        MapLevel _Level2;

        BGCcMath                    m_math;
        BGCcCursor                  m_cursor;
        BGCcCursorChangeLinear      m_linear;

        /// <summary>
        /// Invoked with the reached curve point and its index; any exception a handler throws is
        /// caught and discarded.
        /// </summary>
        public event System.Action<BGCurvePointI, int>  onUnexpectedPoint;

        public MapLevel         level1                  { get { return _Level1; }}
        public MapLevel         level2                  { get { return _Level2; }}
        public float            distance                { get { return m_math.GetDistance(); }}
        public bool             arrived                 { get { return m_linear.Stopped; }}
        public BGCurve          curve                   { get { return m_linear.Curve; } }
        public int              pointCount              { get { return m_linear.Curve.PointsCount; }}
        
        //-----------------------------------------------------------------------

        void Awake()
        {
            m_math      = GetComponent<BGCcMath>();
            m_cursor    = GetComponent<BGCcCursor>();
            m_linear    = GetComponent<BGCcCursorChangeLinear>();

            m_linear.PointReached += (s, e) =>
            {
                try
                {
                    if (onUnexpectedPoint != null)
                        onUnexpectedPoint.Invoke(m_linear.Curve.Points[e.PointIndex], e.PointIndex);
                }
                catch {}
            };
        }

        /// <summary>
        /// From _Level1 the cursor starts at 0 with positive heroSpeed and runs toward the curve's
        /// end. From _Level2 it starts at the full length with negative speed and runs back. Any
        /// other level leaves the distance as is and stops movement.
        /// </summary>
        public void Reset(MapLevel from, int pointIndex = -1)
        {
            if (_Level1 == from)
            {
                m_cursor.Distance  = 0;
                m_linear.Speed     = GlobalParams.wordlMap.heroSpeed;
                m_linear.Stopped   = false;

            }
            else if (_Level2 == from)
            {
                m_cursor.Distance  = m_math.GetDistance();
                m_linear.Speed     = -GlobalParams.wordlMap.heroSpeed;
                m_linear.Stopped   = false;                
            }
            else
            {
                m_linear.Speed     = 0;
                m_linear.Stopped   = true;
            }

            // A valid index then moves the cursor to that section's start but keeps the speed
            // chosen above, e.g. 2 gives SectionInfos[2].DistanceFromStartToOrigin; the default -1
            // changes nothing.
            if (pointIndex >= 0 && pointIndex < m_math.Math.SectionInfos.Count)
            {
                BGCurveBaseMath.SectionInfo si  = m_math.Math.SectionInfos[pointIndex];
                m_cursor.Distance                = si.DistanceFromStartToOrigin;
            }
        }

        public void Stop()
        {
            m_linear.Stopped = true;
        }

        public Vector3 GetPosition()
        {
            return m_cursor.CalculatePosition();
        }

        /// <summary>
        /// An out-of-range index falls back to point 0, and a curve with no points yields this
        /// object's own position.
        /// </summary>
        public Vector3 GetPosition(int pointIndex)
        {
            if (m_linear.Curve.PointsCount == 0)
                return transform.position;

            BGCurvePointI p = (pointIndex >= 0 && pointIndex < m_linear.Curve.PointsCount) ? 
                m_linear.Curve.Points[pointIndex] : 
                m_linear.Curve.Points[0];

            return p.PositionWorld;
        }

        public BGCurvePointI GetPoint(int pointIndex)
        {
            return (pointIndex >= 0 && pointIndex < m_linear.Curve.PointsCount) ?
                m_linear.Curve.Points[pointIndex] : 
                m_linear.Curve.Points[0];            
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }
    }
}
