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

		public static T[] Clone<T>(T[] array, int start, int count)
		{
			var result = new T[count];
			System.Array.Copy(array, start, result, 0, count);
			return result;
		}

		public static bool ArraysEqual<T>(T[] a, T[] b)
		{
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
		public static T[] GetNonNull<T>(T[] array) where T : class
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
			return result.ToArray();
		}

		// removes in O(1): the last item takes the removed one's place
		public static void UnstableRemoveAt<T>(List<T> list, int index)
		{
			int last = list.Count - 1;
			if (index != last)
				list[index] = list[last];
			list.RemoveAt(last);
		}
	}
}
