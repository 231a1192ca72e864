using System;

/// <summary>
/// A growable array that keeps its storage across Clear, so a mesh rebuilt every frame allocates
/// only when it outgrows the largest size it had.
/// </summary>
public class DrawArray<T>
{
	protected T[] items = new T[16];
	protected int count;

	public int Count
	{
		get { return count; }
	}

	public T this[int index]
	{
		get
		{
			if (index < 0 || index >= count) throw new IndexOutOfRangeException();
			return items[index];
		}
		set
		{
			if (index < 0 || index >= count) throw new IndexOutOfRangeException();
			items[index] = value;
		}
	}

	public void Add(T item)
	{
		if (count == items.Length)
		{
			Array.Resize(ref items, items.Length * 2);
		}
		items[count++] = item;
	}

	public void Clear()
	{
		count = 0;
	}

	public T[] ToArray()
	{
		T[] result = new T[count];
		Array.Copy(items, result, count);
		return result;
	}
}
