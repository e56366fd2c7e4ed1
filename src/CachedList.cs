/*
 * Lists draw their backing arrays from one static pool per element type, shared by all threads
 * under a lock, and hand them back when they grow or on Release. Take picks the smallest pooled
 * array that is large enough, else allocates; Return clears the used slots and keeps at most 64
 * arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// A list whose backing array comes from a shared pool and goes back to it on Release(),
// so that the level generator's thread builds its meshes without new garbage. The pool is locked.
public class CachedList<T> : IList<T>
{
	/// <summary>
	/// Arrays returned beyond this many are left to the garbage collector.
	/// </summary>
	private const int MaxPooledArrays = 64;
	private static readonly List<T[]> Pool = new List<T[]>();

	/// <summary>
	/// Every slot at or above Count holds default(T), because RemoveAt and Clear wipe the slots
	/// they free, so Return only needs to clear the used ones.
	/// </summary>
	private T[] items;

	public CachedList(int capacity)
	{
		// Never below 4, so doubling in Add always grows; a pooled array may be longer than asked.
		items = Take(Math.Max(capacity, 4));
	}

	public int Count { get; private set; }

	public bool IsReadOnly
	{
		get { return false; }
	}

	public T this[int index]
	{
		get
		{
			CheckIndex(index);
			return items[index];
		}
		set
		{
			CheckIndex(index);
			items[index] = value;
		}
	}

	public void Add(T item)
	{
		if (Count == items.Length)
		{
			// Four full slots move into an array of at least 8, and the old array goes back to the
			// pool.
			T[] larger = Take(Math.Max(4, items.Length * 2));
			Array.Copy(items, larger, Count);
			Return(items, Count);
			items = larger;
		}
		items[Count++] = item;
	}

	public void Insert(int index, T item)
	{
		if (index < 0 || index > Count)
			throw new ArgumentOutOfRangeException("index");
		// Add grows and counts first; the copy then shifts the items from index one place right,
		// so index equal to Count simply appends.
		Add(item);
		Array.Copy(items, index, items, index + 1, Count - 1 - index);
		items[index] = item;
	}

	public void RemoveAt(int index)
	{
		CheckIndex(index);
		Count--;
		Array.Copy(items, index + 1, items, index, Count - index);
		items[Count] = default(T);
	}

	public bool Remove(T item)
	{
		int index = IndexOf(item);
		if (index < 0)
			return false;
		RemoveAt(index);
		return true;
	}

	public int IndexOf(T item)
	{
		return Array.IndexOf(items, item, 0, Count);
	}

	public bool Contains(T item)
	{
		return IndexOf(item) >= 0;
	}

	public void Clear()
	{
		Array.Clear(items, 0, Count);
		Count = 0;
	}

	public void CopyTo(T[] array, int arrayIndex)
	{
		Array.Copy(items, 0, array, arrayIndex, Count);
	}

	public void CopyTo(int index, T[] array, int arrayIndex, int count)
	{
		if (index < 0 || count < 0 || index + count > Count)
			throw new ArgumentOutOfRangeException("count");
		Array.Copy(items, index, array, arrayIndex, count);
	}

	public T[] ToArray()
	{
		T[] result = new T[Count];
		Array.Copy(items, result, Count);
		return result;
	}

	// Gives the backing array back to the pool; the list is empty afterwards.
	public void Release()
	{
		if (items.Length == 0)
			return;
		Return(items, Count);
		items = new T[0];
		Count = 0;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < Count; i++)
			yield return items[i];
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	private void CheckIndex(int index)
	{
		if (index < 0 || index >= Count)
			throw new ArgumentOutOfRangeException("index");
	}

	private static T[] Take(int capacity)
	{
		lock (Pool)
		{
			int best = -1;
			for (int i = 0; i < Pool.Count; i++)
			{
				// For 8 among pooled lengths 4, 16 and 32 this picks 16.
				if (Pool[i].Length >= capacity && (best < 0 || Pool[i].Length < Pool[best].Length))
					best = i;
			}
			if (best >= 0)
			{
				T[] array = Pool[best];
				Pool.RemoveAt(best);
				return array;
			}
		}
		return new T[capacity];
	}

	private static void Return(T[] array, int used)
	{
		Array.Clear(array, 0, used);
		lock (Pool)
		{
			if (Pool.Count < MaxPooledArrays)
				Pool.Add(array);
		}
	}
}
