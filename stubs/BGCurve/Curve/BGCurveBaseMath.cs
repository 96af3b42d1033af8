// Stand-in for BansheeGz BGCurve's BGCurveBaseMath (BansheeGz.BGSpline.Curve): lengths and positions along a curve,
// taken as straight sections between its points in world space.
using System.Collections.Generic;
using UnityEngine;

namespace BansheeGz.BGSpline.Curve
{
	public class BGCurveBaseMath
	{
		public class SectionInfo
		{
			public float DistanceFromStartToOrigin;
			internal float DistanceFromEndToOrigin;
			internal Vector3 OriginalFrom;
			internal Vector3 OriginalTo;

			internal float Distance { get { return DistanceFromEndToOrigin - DistanceFromStartToOrigin; } }
		}

		readonly List<SectionInfo> m_sections = new List<SectionInfo>();
		readonly BGCurve m_curve;

		public BGCurveBaseMath(BGCurve curve)
		{
			m_curve = curve;
			Recalculate();
		}

		public List<SectionInfo> SectionInfos { get { return m_sections; } }

		internal void Recalculate()
		{
			m_sections.Clear();
			var points = m_curve.Points;
			float distance = 0;
			// Only sections between consecutive points are made; in BGCurve a closed curve also
			// gets a section from the last point back to the first, which this stub never adds.
			for (int i = 0; i + 1 < points.Length; i++)
			{
				var from = points[i].PositionWorld;
				var to = points[i + 1].PositionWorld;
				var section = new SectionInfo { OriginalFrom = from, OriginalTo = to, DistanceFromStartToOrigin = distance };
				distance += Vector3.Distance(from, to);
				section.DistanceFromEndToOrigin = distance;
				m_sections.Add(section);
			}
		}

		internal float GetDistance()
		{
			return m_sections.Count == 0 ? 0 : m_sections[m_sections.Count - 1].DistanceFromEndToOrigin;
		}

		internal Vector3 CalcPositionByDistance(float distance)
		{
			if (m_sections.Count == 0)
				return m_curve.PointsCount > 0 ? m_curve.Points[0].PositionWorld : m_curve.transform.position;
			distance = Mathf.Clamp(distance, 0, GetDistance());
			foreach (var section in m_sections)
			{
				if (distance <= section.DistanceFromEndToOrigin)
				{
					var length = section.Distance;
					var t = length > 0 ? (distance - section.DistanceFromStartToOrigin) / length : 0;
					return Vector3.Lerp(section.OriginalFrom, section.OriginalTo, t);
				}
			}
			return m_sections[m_sections.Count - 1].OriginalTo;
		}
	}
}
