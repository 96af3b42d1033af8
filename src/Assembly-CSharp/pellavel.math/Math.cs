/*
 * Pi constants, a half-sine ease (0→0, 0.5→0.5, 1→1) and an int wrap that maps negative values
 * into [0, length).
 */
namespace pellavel.math {
	
	using System;

	public static class Math {
		public const float halfPIf = 1.570796327f;
		public const float PIf = 3.141592654f;
		public const float PI2f = 6.283185307f;
		
		public static float SinDamping(float t) {
			return ((float)System.Math.Sin(t * PIf - halfPIf) + 1f) * 0.5f;
		}
		
		public static int Repeat(this int a, int length) {
			if (a >= 0) return a % length;
			if (length == 1) return 0;
			// C# % keeps the sign, so -1 with length 4 becomes (4 + -1) % 4 = 3.
			return (length + (a % length)) % length;
		}
	}

}
