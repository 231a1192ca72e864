using System;
using System.Collections.Generic;

/// <summary>
/// Handlers registered per id (a character's match id): Trigger(id, value) calls the handlers
/// of that id only, in the order they registered.
/// </summary>
public class KeyedEvent<T>
{
	private readonly Dictionary<int, List<Action<T>>> _handlers = new Dictionary<int, List<Action<T>>>();

	public void Register(int id, Action<T> handler)
	{
		List<Action<T>> list;
		if (!_handlers.TryGetValue(id, out list))
		{
			list = new List<Action<T>>();
			_handlers[id] = list;
		}
		list.Add(handler);
	}

	public void UnRegister(int id, Action<T> handler)
	{
		List<Action<T>> list;
		if (_handlers.TryGetValue(id, out list))
		{
			list.Remove(handler);
		}
	}

	public void Trigger(int id, T value)
	{
		List<Action<T>> list;
		if (_handlers.TryGetValue(id, out list))
		{
			foreach (Action<T> handler in list.ToArray())
			{
				handler(value);
			}
		}
	}
}
