/*
 * Keeps a min-heap like the keyed variant, but compares the items themselves, so the comparer (by
 * default Comparer<T>.Default) orders whole objects. Add sifts a new item up from the end. Pop
 * moves the last item down from the root through the freed hole. HeapUp(T) repairs one item after
 * its ordering has decreased.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BinaryHeap<T> : IEnumerable<T> where T : class
{
    public BinaryHeap() : this(Comparer<T>.Default) { }
    public BinaryHeap(IComparer<T> comp) { Comparer = comp; }

    private List<T> Items = new List<T>();
    private IComparer<T> Comparer;

    public int Count { get { return Items.Count; } }
    public bool IsEmpty { get { return (Items.Count == 0); } }
    public bool HasItems { get { return (Items.Count > 0); } }

    public void Clear() { Items.Clear(); }
    public void TrimExcess() { Items.TrimExcess(); }

    public void Add(T newItem)
    {
        Items.Add(newItem);
        HeapUp(Count - 1);
    }

    private void HeapUp(int i)
    {
        while (i > 0 && Comparer.Compare(Items[(i - 1) / 2], Items[i]) > 0)
        {
            T swap = Items[i]; Items[i] = Items[(i - 1) / 2]; Items[(i - 1) / 2] = swap;
            i = (i - 1) / 2;
        }
    }

    public void HeapUp(T item)
    {
        int index = 0;
        // Finds the item with Equals, not with the comparer, so an item that only ties under the
        // comparer is not a match.
        for (; index < Items.Count; ++index) if (Items[index].Equals(item)) break;
        if (index == Items.Count) throw new Exception("Element not found"); 

        HeapUp(index);
    }

    public T Peek()
    {
        if (Items.Count == 0) throw new InvalidOperationException("The heap is empty.");
        return Items[0];
    }

    public T Pop()
    {
        if (Items.Count == 0) throw new InvalidOperationException("The heap is empty.");

        T topElement = Items[0], newFirst = Items[Items.Count - 1];
        Items.RemoveAt(Items.Count - 1);

        if (Items.Count > 0)
        {
            int i, c;
            for (i = 0; i < Items.Count / 2; i = c)
            {
                c = 2 * i + 1;
                // Picks the right child only when it is strictly smaller, so ties go to the left
                // child.
                if (c < Items.Count - 1 && Comparer.Compare(Items[c], Items[c + 1]) > 0) ++c;

                // Stops once the smaller child is not below the moved item. With Count 1 after
                // removal the loop never runs and the item lands at index 0.
                if (Comparer.Compare(Items[c], newFirst) >= 0)
                {
                    break;
                }

                Items[i] = Items[c];
            }

            Items[i] = newFirst;
        }

        return topElement;
    }

    #region IEnumerable<T> Methods

    System.Collections.Generic.IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        // Yields items in list order, which is the heap layout and not sorted order.
        foreach (var item in Items) yield return item;
    }

    public IEnumerator GetEnumerator()
    {
        return ((IEnumerable<T>)this).GetEnumerator();
    }

    #endregion
}
