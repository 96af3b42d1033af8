// Stand-in for BansheeGz BGCurve's BGCcCursorChangeLinear (BansheeGz.BGSpline.Components): moves the cursor along the curve
// at a speed each frame, tells of each point passed, and stops at either end.
using System;
using BansheeGz.BGSpline.Curve;
using UnityEngine;

namespace BansheeGz.BGSpline.Components
{
	public class BGCcCursorChangeLinear : MonoBehaviour
	{
		public class PointReachedArgs : EventArgs
		{
			public int PointIndex { get; private set; }

			public PointReachedArgs(int pointIndex)
			{
				PointIndex = pointIndex;
			}
		}

		public float Speed { get; set; }
		public bool Stopped { get; set; }
		public BGCurve Curve { get { return GetComponent<BGCurve>(); } }

		public event EventHandler<PointReachedArgs> PointReached;

		void Update()
		{
			if (Stopped || Speed == 0)
				return;
			var cursor = GetComponent<BGCcCursor>();
			var math = GetComponent<BGCcMath>().Math;
			var total = math.GetDistance();
			var from = cursor.Distance;
			var to = from + Speed * Time.deltaTime;
			if (Speed > 0 ? to >= total : to <= 0)
			{
				to = Mathf.Clamp(to, 0, total);
				Stopped = true;
			}
			cursor.Distance = to;

			var sections = math.SectionInfos;
			for (int i = 0; i <= sections.Count; i++)
			{
				int index = Speed > 0 ? i : sections.Count - i;
				var d = index < sections.Count ? sections[index].DistanceFromStartToOrigin : total;
				bool passed = Speed > 0 ? d > from && d <= to : d < from && d >= to;
				if (passed && PointReached != null)
					PointReached(this, new PointReachedArgs(index));
			}
		}
	}
}
