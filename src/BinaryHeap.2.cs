/*
 * Keeps a min-heap of key/value pairs in a flat list, where the comparer decides order and the
 * smallest key sits at index 0. Add appends a pair and sifts it up. Pop and PopKvp take the root,
 * then sift the last pair down from the root through the hole it left. The public HeapUp re-sorts
 * one value after its key has dropped. Enumeration and Get expose the list in storage order, not
 * sorted order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BinaryHeap<U, T> : IEnumerable<T> where U : IComparable<U>
{
    public BinaryHeap() : this(Comparer<U>.Default) { }
    public BinaryHeap(IComparer<U> comp) { Comparer = comp; }

    /// <summary>
    /// Children of index i sit at 2i+1 and 2i+2, and its parent at (i-1)/2. Every parent's key
    /// compares no greater than its children's keys.
    /// </summary>
    private List<KeyValuePair<U, T>> Items = new List<KeyValuePair<U, T>>();
    private IComparer<U> Comparer;

    public int Count { get { return Items.Count; } }
    public bool IsEmpty { get { return (Items.Count == 0); } }
    public bool HasItems { get { return (Items.Count > 0); } }

    public void Clear() { Items.Clear(); }
    public void TrimExcess() { Items.TrimExcess(); }

    public void Add(U key, T newItem)
    {
        Items.Add(new KeyValuePair<U, T>(key, newItem));
        HeapUp(Count - 1);
    }

    private void HeapUp(int i)
    {
        // Swaps only while the parent's key is strictly greater, so equal keys stay where they
        // are; the loop ends at the root at the latest.
        while (i > 0 && Comparer.Compare(Items[(i - 1) / 2].Key, Items[i].Key) > 0)
        {
            KeyValuePair<U, T> swap = Items[i]; Items[i] = Items[(i - 1) / 2]; Items[(i - 1) / 2] = swap;
            i = (i - 1) / 2;
        }
    }

    public void HeapUp(T item)
    {
        int index = 0;
        // Linear search by Value equality. Only the first match is sifted, and only upward, so
        // order is restored only when that entry now compares smaller than before.
        for (; index < Items.Count; ++index) if (Items[index].Value.Equals(item)) break;
        if (index == Items.Count) throw new Exception("Element not found");

        HeapUp(index);
    }

    public T Peek()
    {
        if (Items.Count == 0) throw new InvalidOperationException("The heap is empty.");
        return Items[0].Value;
    }

    public T Pop()
    {
        if (Items.Count == 0)
        {
            throw new InvalidOperationException("The heap is empty.");
        }

        // newFirst, the removed last pair, is written only once its slot is found, so children
        // move up into the hole instead of swapping. Example with keys [1,3,2,5]: after removal
        // the list is [1,3,2]; at i=0 the smaller child 2 at index 2 moves up and the loop ends,
        // then 5 lands at index 2, giving [2,3,5].
        KeyValuePair<U, T> topElement = Items[0], newFirst = Items[Items.Count - 1];
        Items.RemoveAt(Items.Count - 1);

        if (Items.Count > 0)
        {
            int i, c;
            // i < Count/2 holds exactly while i still has a left child.
            for (i = 0; i < Items.Count / 2; i = c)
            {
                c = 2 * i + 1;
                if (c < Items.Count - 1)
                {
                    if(Comparer.Compare(Items[c].Key, Items[c + 1].Key) > 0)
                    {
                        ++c;
                    }
                }

                if (Comparer.Compare(Items[c].Key, newFirst.Key) >= 0)
                {
                    break;
                }

                Items[i] = Items[c];
            }

            Items[i] = newFirst;
        }

        return topElement.Value;
    }

    /// <summary>
    /// Same removal as Pop, but it also hands back the root's key.
    /// </summary>
    public void PopKvp(out U u, out T t)
    {
        if (Items.Count == 0)
        {
            throw new InvalidOperationException("The heap is empty.");
        }

        KeyValuePair<U, T> topElement = Items[0], newFirst = Items[Items.Count - 1];
        Items.RemoveAt(Items.Count - 1);

        if (Items.Count > 0)
        {
            int i, c;
            for (i = 0; i < Items.Count / 2; i = c)
            {
                c = 2 * i + 1;
                if (c < Items.Count - 1)
                {
                    if (Comparer.Compare(Items[c].Key, Items[c + 1].Key) > 0)
                    {
                        ++c;
                    }
                }

                if (Comparer.Compare(Items[c].Key, newFirst.Key) >= 0)
                {
                    break;
                }

                Items[i] = Items[c];
            }

            Items[i] = newFirst;
        }

        u = topElement.Key;
        t = topElement.Value;
    }

    #region IEnumerable<T> Methods

    System.Collections.Generic.IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        foreach (var item in Items) yield return item.Value;
    }

    public IEnumerator GetEnumerator()
    {
        return ((IEnumerable<T>)this).GetEnumerator();
    }

    #endregion

    public KeyValuePair<U, T> Get(int index) { return Items[index]; }
}
