// Stands in for the Spine runtime (Spine): ExposedList, the list whose backing array callers read through Items.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
	public partial class ExposedList<T> : IEnumerable<T>
	{
		/// <summary>
		/// Clear always zeroes the whole backing array; Spine's Clear takes a clearArray flag that
		/// can skip this.
		/// </summary>
		public T[] Items = new T[0];
		public int Count;

		public void Add(T item)
		{
			if (Count == Items.Length)
			{
				Array.Resize(ref Items, Math.Max(4, Items.Length * 2));
			}
			Items[Count++] = item;
		}

		public void Clear()
		{
			Array.Clear(Items, 0, Items.Length);
			Count = 0;
		}

		public bool Exists(Predicate<T> match)
		{
			for (int i = 0; i < Count; i++)
			{
				if (match(Items[i]))
				{
					return true;
				}
			}
			return false;
		}

		public T this[int index]
		{
			get
			{
				if ((uint)index >= (uint)Count)
				{
					throw new ArgumentOutOfRangeException(nameof(index));
				}
				return Items[index];
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return Items[i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
