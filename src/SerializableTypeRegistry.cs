using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Gives every [Serializable] class of the game assembly a ushort id, so a serialized object can
/// name its type. Ids follow the sorted full names, so both ends of a stream agree.
/// </summary>
public static class SerializableTypeRegistry
{
	private static List<Type> _types;
	private static Dictionary<Type, ushort> _ids;

	public static void Initialize()
	{
		if (_types != null)
		{
			return;
		}

		_types = typeof(SerializableTypeRegistry).Assembly.GetTypes()
			.Where(t => t.IsClass && t.GetCustomAttributes(typeof(SerializableAttribute), false).Length > 0)
			.OrderBy(t => t.FullName, StringComparer.Ordinal)
			.ToList();

		_ids = new Dictionary<Type, ushort>();
		for (int i = 0; i < _types.Count; ++i)
		{
			_ids[_types[i]] = (ushort)i;
		}
	}

	public static ushort GetIdByType(Type type)
	{
		Initialize();
		return _ids[type];
	}

	public static Type GetTypeById(ushort id)
	{
		Initialize();
		return _types[id];
	}
}
