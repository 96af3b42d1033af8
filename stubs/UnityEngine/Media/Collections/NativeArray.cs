// Stand-in for Unity's NativeArray<T> and Allocator (Unity.Collections): an array over managed memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
	public enum Allocator
	{
		Invalid,
		None,
		Temp,
		TempJob,
		Persistent,
	}

	public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
	{
		T[] m_array;

		public NativeArray(T[] array, Allocator allocator)
		{
			m_array = (T[])array.Clone();
		}

		// A view over an existing array (writes go into it), as a texture's raw data is.
		internal NativeArray(T[] array)
		{
			m_array = array;
		}

		public int Length => m_array.Length;

		public T this[int index]
		{
			get => m_array[index];
			set => m_array[index] = value;
		}

		public void CopyFrom(NativeArray<T> array) => CopyFrom(array.m_array);

		internal void CopyFrom(T[] array)
		{
			if (array.Length != m_array.Length)
				throw new ArgumentException("source and destination length must be the same");
			Array.Copy(array, m_array, m_array.Length);
		}

		public void Dispose() => m_array = null;

		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)m_array).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
