// Stand-in for NGUI's BetterList (NGUI is not available here): a growable array; reading past size gives default(T), as the language loader expects.
using System;

public class BetterList<T>
{
    private T[] buffer = new T[8];

    public int size { get; private set; }

    public T this[int i]
    {
        get { return i < buffer.Length ? buffer[i] : default(T); }
    }

    public void Add(T item)
    {
        if (size == buffer.Length)
        {
            Array.Resize(ref buffer, size * 2);
        }
        buffer[size++] = item;
    }
}
