/*
 * Extension helpers that clamp comparable values and floats.
 */
using System;
using UnityEngine;

namespace pellavel.math {
	public static class Extensions {

		public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T> {
			// min is tested first, so when min exceeds max a value below min still returns min.
			if (val.CompareTo(min) < 0) return min;
			else if (val.CompareTo(max) > 0) return max;
			else return val;
		}

		public static float Clamp01(this float val) {
			// NaN fails both tests and is returned unchanged.
			if (val < 0f) return 0f;
			if (val > 1f) return 1f;
			return val;
		}
		
	}
}
