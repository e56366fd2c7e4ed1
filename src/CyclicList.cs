using System;
using System.Collections;
using System.Collections.Generic;

// A ring buffer of fixed capacity: AddLast on a full list drops the oldest item. Index 0 is the oldest.
public class CyclicList<T> : IEnumerable<T>
{
	private readonly T[] items;
	private int start;

	// The items live in one array allocated here, so no pooled nodes are needed whatever usesObjectPool says.
	public CyclicList(int capacity, bool usesObjectPool = true)
	{
		items = new T[Math.Max(1, capacity)];
	}

	public int Count { get; private set; }

	public T this[int index]
	{
		get { return items[Slot(index)]; }
		set { items[Slot(index)] = value; }
	}

	public void AddLast(T item)
	{
		if (Count == items.Length)
			RemoveFirst();
		items[(start + Count) % items.Length] = item;
		Count++;
	}

	public void RemoveFirst()
	{
		if (Count == 0)
			throw new InvalidOperationException("CyclicList is empty");
		items[start] = default(T);
		start = (start + 1) % items.Length;
		Count--;
	}

	public T First()
	{
		return this[0];
	}

	public T Last()
	{
		return this[Count - 1];
	}

	public void Clear()
	{
		Array.Clear(items, 0, items.Length);
		start = 0;
		Count = 0;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < Count; i++)
			yield return items[(start + i) % items.Length];
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	private int Slot(int index)
	{
		if (index < 0 || index >= Count)
			throw new ArgumentOutOfRangeException("index");
		return (start + index) % items.Length;
	}
}
