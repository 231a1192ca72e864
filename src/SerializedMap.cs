/*
 * A dictionary that Unity and Json.NET can serialize, stored as two index-aligned lists of keys
 * and values. Lookups go through a private Dictionary built lazily from those lists on first use.
 * Every mutating method updates the dictionary and both lists together so the lists stay aligned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public abstract class SerializedMap<TKey, TValue>
{
	/// <summary>
	/// Not serialized; it stays null until Init rebuilds it from the lists.
	/// </summary>
	Dictionary<TKey, TValue> _map;

	/// <summary>
	/// _keys[i] always pairs with _values[i].
	/// </summary>
	[JsonProperty]
	[SerializeField]
	protected List<TKey> _keys;

	[SerializeField]
	[JsonProperty]
	protected List<TValue> _values;

	public SerializedMap()
	{
		_map = null;
		_keys = new List<TKey>();
		_values = new List<TValue>();
	}

	public SerializedMap(IDictionary<TKey, TValue> dictionary) : this()
	{
		foreach (KeyValuePair<TKey, TValue> pair in dictionary)
		{
			_keys.Add(pair.Key);
			_values.Add(pair.Value);
		}
	}

	public TValue this[TKey key]
	{
		get
		{
			Init();
			// A missing key throws KeyNotFoundException from the dictionary.
			return _map[key];
		}
		set
		{
			Init();
			// An existing key is overwritten in both the dictionary and the values list at the
			// key's index; a new key is appended through Add.
			if (_map.ContainsKey(key))
			{
				_map[key] = value;
				int index = _keys.IndexOf(key);
				_values[index] = value;
			}
			else
			{
				Add(key, value);
			}
		}
	}

	[JsonIgnore]
	public int Count
	{
		// Counts the key list directly, so it works before Init has run.
		get { return _keys.Count; }
	}

	[JsonIgnore]
	public Dictionary<TKey, TValue>.KeyCollection Keys
	{
		get
		{
			Init();
			return _map.Keys;
		}
	}

	// builds the lookup from the serialized key/value lists on first use
	void Init()
	{
		if (_map == null)
		{
			_map = new Dictionary<TKey, TValue>();
			// Duplicate keys in the lists make Dictionary.Add throw here.
			for (int i = 0; i < Count; i++)
			{
				_map.Add(_keys[i], _values[i]);
			}
		}
	}

	public void Add(TKey key, TValue val)
	{
		Init();
		// The dictionary is updated first, so a duplicate key throws before either list changes.
		_map.Add(key, val);
		_keys.Add(key);
		_values.Add(val);
	}

	public bool Remove(TKey key)
	{
		Init();
		bool removed = _map.Remove(key);
		if (removed)
		{
			// The value is removed at the same index as the key to keep the lists aligned.
			int index = _keys.IndexOf(key);
			_keys.RemoveAt(index);
			_values.RemoveAt(index);
		}
		return removed;
	}

	public void Clear()
	{
		// Replaces the dictionary with an empty one rather than nulling it, so Init does not
		// rebuild from the cleared lists.
		_map = new Dictionary<TKey, TValue>();
		_keys.Clear();
		_values.Clear();
	}

	public bool ContainsKey(TKey key)
	{
		Init();
		return _map.ContainsKey(key);
	}

	public bool TryGetValue(TKey key, out TValue val)
	{
		Init();
		return _map.TryGetValue(key, out val);
	}

	public void CopyInto(SerializedMap<TKey, TValue> newMap)
	{
		// The target is emptied first, and the entries are copied in this map's list order through
		// Add.
		newMap._map = new Dictionary<TKey, TValue>();
		newMap._keys.Clear();
		newMap._values.Clear();
		for (int i = 0; i < _keys.Count; i++)
		{
			newMap.Add(_keys[i], _values[i]);
		}
	}

	public override string ToString()
	{
		string entries = string.Empty;
		bool first = true;
		foreach (TKey key in Keys)
		{
			if (!first)
			{
				entries += ", ";
			}
			// A map {a:1} of string to int prints "[SerializedMap < String , Int32 > { [a , 1]
			// }]".
			entries += string.Format("[{0} , {1}]", key.ToString(), this[key].ToString());
			first = false;
		}
		return string.Format("[SerializedMap < {0} , {1} > {2} {3} {4}]", typeof(TKey).Name, typeof(TValue).Name, "{", entries, "}");
	}
}
