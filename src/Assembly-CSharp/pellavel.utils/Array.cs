/*
 * Helpers for copying, comparing and joining arrays, dropping unset items, removing from a list
 * without shifting, and packing ints and floats into byte buffers. The big-endian pair writes a
 * fixed byte order, while ToBytes and FromBytes copy raw memory in the machine's own order, so
 * data written with one family must be read back with the same one. No method checks bounds
 * itself; a bad position or count throws from the runtime copy.
 */
using System;
using System.Collections.Generic;

namespace pellavel.utils
{
	public static class Array
	{
		public static void Fill<T>(T[] array, T value)
		{
			for (int i = 0; i < array.Length; ++i)
				array[i] = value;
		}

		/// <summary>
		/// Copies count items starting at start into a new array: for {a,b,c,d}, start 1 and count
		/// 2 give {b,c}.
		/// </summary>
		public static T[] Clone<T>(T[] array, int start, int count)
		{
			var result = new T[count];
			System.Array.Copy(array, start, result, 0, count);
			return result;
		}

		public static bool ArraysEqual<T>(T[] a, T[] b)
		{
			// Two nulls, or the same array twice, are equal; one null, or unequal lengths, are
			// not.
			if (ReferenceEquals(a, b))
				return true;
			if (a == null || b == null || a.Length != b.Length)
				return false;
			var comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < a.Length; ++i)
			{
				if (!comparer.Equals(a[i], b[i]))
					return false;
			}
			return true;
		}

		public static T[] AddToBegin<T>(T[] array, T[] items)
		{
			return Concat(items, array);
		}

		public static T[] AddToEnd<T>(T[] array, T[] items)
		{
			return Concat(array, items);
		}

		/// <summary>
		/// A null side counts as empty and the result is always a new array, so AddToBegin({x},
		/// null) gives a copy of {x}.
		/// </summary>
		static T[] Concat<T>(T[] first, T[] second)
		{
			if (first == null)
				first = new T[0];
			if (second == null)
				second = new T[0];
			var result = new T[first.Length + second.Length];
			System.Array.Copy(first, result, first.Length);
			System.Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}

		// the items that are set; a destroyed Unity object counts as unset
		public static T[] GetNonNull<T>(this T[] array) where T : class
		{
			var result = new List<T>();
			if (array != null)
			{
				foreach (var item in array)
				{
					var unityObject = item as UnityEngine.Object;
					if (item != null && (ReferenceEquals(unityObject, null) || unityObject))
						result.Add(item);
				}
			}
			// Returns an empty array, not null, for a null input.
			return result.ToArray();
		}

		// removes in O(1): the last item takes the removed one's place
		public static void UnstableRemoveAt<T>(List<T> list, int index)
		{
			int last = list.Count - 1;
			// For [a,b,c,d] and index 1 the list becomes [a,d,c], so the order of the other items
			// is not kept.
			if (index != last)
				list[index] = list[last];
			list.RemoveAt(last);
		}

		public static int FromBigEndian(byte[] data, int pos)
		{
			// Most significant byte first: bytes 01 02 03 04 give 0x01020304, and a first byte of
			// 0x80 or above gives a negative int.
			return (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
		}

		public static float FromBigEndian_Float(byte[] data, int pos)
		{
			return BitConverter.Int32BitsToSingle(FromBigEndian(data, pos));
		}

		public static void ToBigEndian(int value, byte[] data, int pos)
		{
			data[pos] = (byte)(value >> 24);
			data[pos + 1] = (byte)(value >> 16);
			data[pos + 2] = (byte)(value >> 8);
			data[pos + 3] = (byte)value;
		}

		public static void ToBigEndian(float value, byte[] data, int pos)
		{
			ToBigEndian(BitConverter.SingleToInt32Bits(value), data, pos);
		}

		// arrays of numbers as their bytes in memory
		public static void ToBytes(int[] values, byte[] data, int pos)
		{
			// Needs values.Length * 4 bytes of room in data from pos.
			Buffer.BlockCopy(values, 0, data, pos, values.Length * sizeof(int));
		}

		public static void ToBytes(float[] values, byte[] data, int pos)
		{
			Buffer.BlockCopy(values, 0, data, pos, values.Length * sizeof(float));
		}

		public static void FromBytes(byte[] data, int pos, int[] values, int index, int count)
		{
			Buffer.BlockCopy(data, pos, values, index * sizeof(int), count * sizeof(int));
		}

		public static void FromBytes(byte[] data, int pos, float[] values, int index, int count)
		{
			Buffer.BlockCopy(data, pos, values, index * sizeof(float), count * sizeof(float));
		}
	}
}
