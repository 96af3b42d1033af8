using System;
using System.Collections;
using System.Collections.Generic;

namespace pellavel
{
	public static class CollectionExtensions
	{
		public static bool IsNullOrEmpty<T>(this T[] array)
		{
			return array == null || array.Length == 0;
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
