// Stand-in for BansheeGz BGCurve's BGCurve (BansheeGz.BGSpline.Curve): the points of a curve; no custom fields (they were the editor's).
using System.Collections.Generic;
using UnityEngine;

namespace BansheeGz.BGSpline.Curve
{
	public class BGCurve : MonoBehaviour
	{
		readonly List<BGCurvePointI> m_points = new List<BGCurvePointI>();

		public BGCurvePointI[] Points { get { return m_points.ToArray(); } }
		public int PointsCount { get { return m_points.Count; } }

		public void AddPoint(BGCurvePointI point)
		{
			m_points.Add(point);
		}

		public bool HasField(string name)
		{
			return false;
		}
	}
}
