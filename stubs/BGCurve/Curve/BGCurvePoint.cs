// Stand-in for BansheeGz BGCurve's BGCurvePoint (BansheeGz.BGSpline.Curve): a point with a local position; no custom fields.
using UnityEngine;

namespace BansheeGz.BGSpline.Curve
{
	public class BGCurvePoint : BGCurvePointI
	{
		public BGCurvePoint(BGCurve curve, Vector3 positionLocal)
		{
			Curve = curve;
			PositionLocal = positionLocal;
		}

		public BGCurve Curve { get; private set; }
		internal Vector3 PositionLocal { get; set; }
		public Vector3 PositionWorld { get { return Curve.transform.TransformPoint(PositionLocal); } }

		public T GetField<T>(string name)
		{
			return default(T);
		}
	}
}
