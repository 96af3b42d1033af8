// Stand-in for BansheeGz BGCurve's BGCurvePoint (BansheeGz.BGSpline.Curve): a point with a local position and custom field values.
using System.Collections.Generic;
using UnityEngine;

namespace BansheeGz.BGSpline.Curve
{
	public class BGCurvePoint : BGCurvePointI
	{
		readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();

		public BGCurvePoint(BGCurve curve, Vector3 positionLocal)
		{
			Curve = curve;
			PositionLocal = positionLocal;
		}

		public BGCurve Curve { get; private set; }
		public Vector3 PositionLocal { get; set; }
		public Vector3 PositionWorld { get { return Curve.transform.TransformPoint(PositionLocal); } }

		public T GetField<T>(string name)
		{
			object value;
			return m_fields.TryGetValue(name, out value) && value is T ? (T)value : default(T);
		}

		public void SetField<T>(string name, T value)
		{
			m_fields[name] = value;
		}
	}
}
