// Stand-in for BansheeGz BGCurve's BGCcMath (BansheeGz.BGSpline.Components): the math of the curve on the same object.
using BansheeGz.BGSpline.Curve;
using UnityEngine;

namespace BansheeGz.BGSpline.Components
{
	public class BGCcMath : MonoBehaviour
	{
		internal BGCurve Curve { get { return GetComponent<BGCurve>(); } }
		public BGCurveBaseMath Math { get { return new BGCurveBaseMath(Curve); } }

		public float GetDistance()
		{
			return Math.GetDistance();
		}

		internal Vector3 CalcPositionByDistance(float distance)
		{
			return Math.CalcPositionByDistance(distance);
		}
	}
}
