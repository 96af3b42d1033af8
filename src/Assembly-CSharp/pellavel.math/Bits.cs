/*
 * Lists the positions of an int's set bits in ascending order.
 */
using System.Collections.Generic;

namespace pellavel.math {
	public static class Bits {

		public static int[] GetBitIndices(int bits) {
			List<int> result = new List<int>(32);
			for (int i=0; i<32; i++) {
				// For example, 5 (binary 101) gives [0, 2] and 0 gives an empty array. A negative
				// value includes 31 because 1 << 31 is the sign bit.
				if ((bits & (1 << i)) != 0) {
					result.Add(i);
				}
			}
			return result.ToArray();
		}

	}
}
