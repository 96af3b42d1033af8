// Stand-in for BansheeGz BGCurve's BGCurve (BansheeGz.BGSpline.Curve): the points of a curve and the names of their custom fields.
using System.Collections.Generic;
using UnityEngine;

namespace BansheeGz.BGSpline.Curve
{
	public class BGCurve : MonoBehaviour
	{
		readonly List<BGCurvePointI> m_points = new List<BGCurvePointI>();
		readonly List<string> m_fields = new List<string>();

		public BGCurvePointI[] Points { get { return m_points.ToArray(); } }
		public int PointsCount { get { return m_points.Count; } }

		public void AddPoint(BGCurvePointI point)
		{
			m_points.Add(point);
		}

		public void AddField(string name)
		{
			if (!m_fields.Contains(name))
				m_fields.Add(name);
		}

		public bool HasField(string name)
		{
			return m_fields.Contains(name);
		}
	}
}
