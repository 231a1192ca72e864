/*
 * Unity asset that exposes a set of ProtoData through enumeration; ProtoDatabase walks each
 * library this way to fill its lookup. The base GetEnumerator yields nothing, and
 * ProtoDataEnumerator walks a list of any ProtoData subtype by index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProtoDataLibrary : ScriptableObject, IEnumerable<ProtoData>
{
    public virtual IEnumerator<ProtoData> GetEnumerator()
    {
        List<ProtoData> test = new List<ProtoData>();
        return new ProtoDataEnumerator<ProtoData>(test);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public class ProtoDataEnumerator<T> : IEnumerator<ProtoData> where T : ProtoData
    {
        private List<T> _data;
        private int _curIndex;
        private T _curData;

        public ProtoDataEnumerator(List<T> data)
        {
            // A null list becomes an empty one, so MoveNext returns false at once instead of
            // throwing.
            _data = data ?? new List<T>();
            _curIndex = -1;
            _curData = null;
        }

        public bool MoveNext()
        {
            bool moveResult = false;
            
            // The index starts at -1, so the first MoveNext lands on element 0. Once the end is
            // passed, Current still holds the last element.
            if(++_curIndex < _data.Count)
            {
                _curData = _data[_curIndex];
                moveResult = true;
            }
            
            return moveResult;
        }

        public void Reset() { _curIndex = -1; }

        void System.IDisposable.Dispose()
        { }

        public ProtoData Current { get { return _curData; } }
        object IEnumerator.Current { get { return Current; } }
    }
}
