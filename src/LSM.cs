/*
 * Keeps a layered state: each layer key holds a value, and Val is the value on the highest key of
 * the sorted layers list. Set, MaybePop and PopAbove edit layers and then recompute Val. The
 * recompute fires OnStateChange2(old, new) and OnStateChange(new) only when Val changes.
 * OnLeaveStateImmediate fires as a layer's value is replaced or removed, even during a batch,
 * while StartBatch/FinishBatch defer the recompute to one pass at the end.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[Serializable]
public class LSM<U, T> where T : struct, IConvertible, IComparable where U : struct, IConvertible, IComparable
{
    public event Action<T> OnStateChange;
    public event Action<T, T> OnStateChange2;
    public event Action<T> OnLeaveStateImmediate;

    public T _val;
    public T Val { get { return _val; } }

    public bool InBatch;
    public SortedList<U, T> layers = new SortedList<U, T>();
    public void Init(U u, T t, Action<T> OnStateChange)
    {
        // Set fires change events only to handlers already attached. The assignment then replaces
        // any subscribers, and Poke fires the new handler once with the current value.
        Set(u, t);
        this.OnStateChange = OnStateChange;
        Poke();
    }
    public void Init(U u, T t, Action<T, T> OnStateChange2, Action<T> OnLeaveStateImmediate = null)
    {
        Set(u, t);
        this.OnStateChange2 = OnStateChange2;
        this.OnLeaveStateImmediate = OnLeaveStateImmediate;
        Poke();
    }

    public void Set(U layer, T val)
    {
        if (OnLeaveStateImmediate != null && layers.ContainsKey(layer))
        {
            T oldVal = layers[layer];
            // Only a value that differs from the old one counts as leaving; setting the same value
            // again is silent.
            if (!oldVal.Equals(val) && OnLeaveStateImmediate != null)
                OnLeaveStateImmediate(oldVal);
        }

        layers[layer] = val;
        UpdateState();
    }

    public void MaybePop(U layer)
    {
        if (layers.ContainsKey(layer))
        {
            T oldVal = layers[layer];
            if (OnLeaveStateImmediate != null)
                OnLeaveStateImmediate(oldVal);

            layers.Remove(layer);
        }
        UpdateState();
    }

    //pop anything above the said layer
    public void PopAbove(U thresh)
    {
        bool popped = false;
        for (int i = 0; i < layers.Count; i++)
        {
            if (layers.Keys[i].CompareTo(thresh) > 0)
            {
                if (OnLeaveStateImmediate != null)
                    OnLeaveStateImmediate(layers[layers.Keys[i]]);
                // i-- keeps the index on the element that slid into the removed slot.
                layers.RemoveAt(i--);
                popped = true;
            }
        }
        if (popped) UpdateState();
    }

    public bool HasLayer(U targetLayer)
    {
        foreach (var pair in layers)
        {
            if (pair.Key.Equals(targetLayer))
                return true;
        }
        return false;
    }
    
    void UpdateState()
    {
        if (InBatch) return;


        // Layers iterate in ascending key order, so the last one seen is the highest. With no
        // layers the value falls back to default(T).
        T newVal = default(T);
        foreach (var pair in layers)
        {
            newVal = pair.Value;
        }

        // CompareTo, not Equals, decides whether Val changed; equal values fire nothing.
        if (newVal.CompareTo(_val) != 0)
        {
            T oldVal = _val;
            _val = newVal;

            if (OnStateChange2 != null)
                OnStateChange2(oldVal, _val);
            if (OnStateChange != null)
                OnStateChange(_val);
        }
    }

    public void Poke()
    {
        // Fires with old and new both equal to the current value, so listeners can sync without an
        // actual change.
        if (OnStateChange2 != null)
            OnStateChange2(_val, _val);
        if (OnStateChange != null)
            OnStateChange(_val);
    }

    public string ToLines()
    {
        StringBuilder sb = new StringBuilder();
        bool didFirst = true;
        foreach (var pair in layers)
        {
            if (didFirst)
                didFirst = false;
            else
                sb.Append("\n");

            sb.Append(pair.Key.ToString());
            sb.Append("-");
            sb.Append(pair.Value.ToString());
        }

        return sb.ToString();
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        bool didFirst = true;
        foreach (var pair in layers)
        {
            if (didFirst)
                didFirst = false;
            else
                sb.Append(",");

            sb.Append(pair.Key.ToString());
            sb.Append("-");
            sb.Append(pair.Value.ToString());
        }

        return sb.ToString();
    }

    public T Excluding(params T[] ts)
    {
        // Walks the layers upward and keeps the last value not in ts. It returns the highest-layer
        // value outside the list, or default(T) if every layer's value is listed.
        T result = default(T), temp = default(T);
        foreach (var pair in layers)
        {
            bool found = false;
            foreach (T t in ts)
            {
                temp = pair.Value;
                if (temp.CompareTo(t) == 0)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                result = pair.Value;
        }
        return result;
    }

    public void StartBatch()
    {
        InBatch = true;
    }
    public void FinishBatch()
    {
        InBatch = false;
        UpdateState();
    }
}
