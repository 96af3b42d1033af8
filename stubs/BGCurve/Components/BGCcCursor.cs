// Stand-in for BansheeGz BGCurve's BGCcCursor (BansheeGz.BGSpline.Components): a distance along the curve on the same object.
using UnityEngine;

namespace BansheeGz.BGSpline.Components
{
	public class BGCcCursor : MonoBehaviour
	{
		float m_distance;

		internal BGCcMath Math { get { return GetComponent<BGCcMath>(); } }

		public float Distance
		{
			get { return m_distance; }
			set { m_distance = Mathf.Clamp(value, 0, Math.GetDistance()); }
		}

		public Vector3 CalculatePosition()
		{
			return Math.CalcPositionByDistance(m_distance);
		}
	}
}
