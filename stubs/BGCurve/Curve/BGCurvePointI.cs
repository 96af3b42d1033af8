// Stand-in for BansheeGz BGCurve's BGCurvePointI (BansheeGz.BGSpline.Curve): a point of a curve.
namespace BansheeGz.BGSpline.Curve
{
	public interface BGCurvePointI
	{
		BGCurve Curve { get; }
		UnityEngine.Vector3 PositionWorld { get; }
		T GetField<T>(string name);
	}
}
