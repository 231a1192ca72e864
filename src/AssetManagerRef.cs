/*
 * Reads an asset name from JSON written as null, a bare string or an object with "id", and always
 * writes the bare string back. The implicit conversion lets a plain string stand wherever a
 * reference is expected.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Names an asset loaded through the AssetManager. In data it is written as the name itself or
/// as {"id": name}.
/// </summary>
[Serializable]
[JsonConverter(typeof(AssetManagerRef.Converter))]
public class AssetManagerRef
{
	public string id;

	public AssetManagerRef()
	{
	}

	public AssetManagerRef(string id)
	{
		this.id = id;
	}

	public bool HasValue { get { return !string.IsNullOrEmpty(id); } }

	public static implicit operator AssetManagerRef(string id)
	{
		return new AssetManagerRef(id);
	}

	public override string ToString()
	{
		return id;
	}

	public class Converter : JsonConverter
	{
		public override bool CanConvert(Type objectType) { return objectType == typeof(AssetManagerRef); }

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null) return null;
			if (reader.TokenType == JsonToken.String) return new AssetManagerRef((string)reader.Value);
			// Any other token is read as an object; a missing "id" yields a reference whose
			// HasValue is false.
			JObject o = JObject.Load(reader);
			return new AssetManagerRef((string)o["id"]);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Only the name is written, so {"id": "x"} round-trips as "x".
			writer.WriteValue(((AssetManagerRef)value).id);
		}
	}
}
