using System;
using System.Collections;
using System.Collections.Generic;

namespace pellavel
{
	public static class PELLAVELExtensions
	{
		public static bool IsNullOrEmpty<T>(this T[] array)
		{
			return array == null || array.Length == 0;
		}

		// removes the item at index from the first count items by moving the last of them into its place; returns the new count
		public static int UnstableRemoveAt<T>(this T[] array, int index, int count)
		{
			array[index] = array[count - 1];
			return count - 1;
		}

		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
				action(item);
		}

		public static void ForEach<T>(this IEnumerable items, Action<T> action)
		{
			foreach (T item in items)
				action(item);
		}
	}
}
