/*
 * Wraps one System.Random per instance, with shortcuts for common draws: floats, signs, angles,
 * ranges, probability tests, strings and byte arrays. Default is a shared static instance. Every
 * member draws from the same generator, so all calls advance one sequence.
 */
namespace pellavel.math {
	
	using System;
	
	public class Random {
		
		public static readonly Random Default = new Random();
		
		public int nextInt { get { return m_generator.Next(); } }
		public float nextFloat { get {  return (float)m_generator.NextDouble(); } }
		/// <summary>
		/// NextDouble never reaches 1, so before the float cast the result runs from -1 up to but
		/// not including 1.
		/// </summary>
		public float nextFloatSym { get {  return (float)(m_generator.NextDouble() - 0.5) * 2;  } }  // -1..1
		public bool nextBool { get { return m_generator.NextDouble() < 0.5; } }
		public float nextSign { get { return m_generator.NextDouble() < 0.5 ? 1 : -1; } }
		public float nextAngleDegree { get { return (float)(m_generator.NextDouble() * 360); } }
		public float nextAngleRadians { get { return (float)(m_generator.NextDouble() * System.Math.PI * 2); } }

		public bool NextProbability(float prob) {
			// Probabilities at or below 0 and at or above 1 return without drawing, so they do not
			// advance the sequence.
			if (prob <= 0f) return false;
			if (prob >= 1f) return true;
			return nextFloat < prob;
		}
		
		public int Next(int a) {
			return m_generator.Next(a);  // 0..a-1
		}
		
		public int Next(int a, int b) {
			return m_generator.Next(a, b);  // a..b-1
		}

		public int NextSym(int a) {
			// a = 3 gives -2..2. An a of 0 or below makes the lower bound exceed the upper one,
			// and System.Random throws.
			return m_generator.Next(-a + 1, a);  // -a+1..a-1
		}
		
		public float Next(float a) {
			return (float)m_generator.NextDouble() * a;  // 0..a
		}
		
		public float Next(float a, float b) {
			// Also works with b below a, giving values between b and a.
			return (float)(a + m_generator.NextDouble() * (double)(b - a));  // a..b
		}

		public float NextSym(float a) {
			return (float)((m_generator.NextDouble() - 0.5) * 2 * a); // -a..a
		}
		
		public string NextString(int length) {
			// The set has 64 characters: 26 + 26 + 10 + 2.
			const string CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ" + "abcdefghijklmnopqrstuvwxyz" + "0123456789" + "<>";
			string s = "";
			int n = length;
			while (n > 0) {
				// The inner loop draws at most five characters per pass, but n drops by one per
				// character, so the result has exactly length characters. A length of 0 or below
				// gives an empty string.
				for (int bits = 26; bits > 0 && n > 0; bits -= 6, n--) {
					s += CHARS[m_generator.Next(CHARS.Length)];
				}
			}
			return s;
		}
		
		public byte[] NextBytes(int length) {
			var bytes = new byte[length];
			m_generator.NextBytes(bytes);
			return bytes;
		}
		
		private System.Random m_generator = new System.Random();

	}
	
}
