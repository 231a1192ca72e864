// Stand-in for UnityEngine.Resources and ScriptableObject (not Unity). A ScriptableObject asset is
// read from Resources/<name>.json (of the class its "m_Script" names, if any) into its public and [SerializeField] fields; a field that holds
// another asset names it. A GameObject is the prefab the start registered under that name, else a
// blank placeholder holding the component class of that name (with a RectTransform, as the game's
// pooled prefabs are UI objects that set their rect). Other assets are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.SendMessage("Awake");
			so.SendMessage("OnEnable");
			return so;
		}
		internal void SendMessage(string message)
		{
			for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) { m.Invoke(this, null); return; }
			}
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Action<GameObject>> prefabBuilders = new Dictionary<string, Action<GameObject>>();
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		/// <summary>The folder holding the JSON assets; by default Resources/ beside the binaries.</summary>
		public static string Folder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>Registers the builder of a prefab: it fills the prefab object the first time the prefab is loaded.</summary>
		public static void RegisterPrefab(string name, Action<GameObject> builder) { prefabBuilders[name] = builder; }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			lock (loaded)
			{
				if (loaded.TryGetValue(key, out Object cached) && cached != null) return cached;
				Object asset = LoadAsset(path, systemTypeInstance);
				if (asset != null) loaded[key] = asset;
				return asset;
			}
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}

		static Object LoadAsset(string path, Type type)
		{
			string name = Path.GetFileName(path);
			string file = Path.Combine(Folder, path + ".json");
			if (typeof(ScriptableObject).IsAssignableFrom(type) || (type == typeof(Object) && File.Exists(file)))
			{
				if (!File.Exists(file)) return null;
				string json = File.ReadAllText(file);
				// Like Unity's m_Script, "m_Script" names the asset's own class when it is a subclass of the type asked for.
				string script = (string)Newtonsoft.Json.Linq.JObject.Parse(json)["m_Script"];
				Type assetType = script != null ? FindType(script, type) : type;
				var asset = (ScriptableObject)Activator.CreateInstance(assetType == typeof(Object) ? typeof(ScriptableObject) : assetType, true);
				asset.name = name;
				JsonConvert.PopulateObject(json, asset, Settings);
				asset.SendMessage("Awake");
				asset.SendMessage("OnEnable");
				return asset;
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
			{
				GameObject prefab = LoadPrefab(name);
				return type == typeof(GameObject) || type == typeof(Object) ? prefab : (Object)prefab.GetComponent(type);
			}
			if (type.IsAbstract) return null;
			var placeholder = (Object)Activator.CreateInstance(type, true);
			placeholder.name = name;
			return placeholder;
		}

		static GameObject LoadPrefab(string name)
		{
			var prefab = new GameObject(name, true);
			if (prefabBuilders.TryGetValue(name, out Action<GameObject> builder))
			{
				builder(prefab);
				return prefab;
			}
			Type componentType = FindType(name, typeof(Component));
			if (componentType != null && !componentType.IsAbstract && !componentType.ContainsGenericParameters)
			{
				prefab.AddComponent(typeof(RectTransform));
				FillPlaceholderFields(prefab.AddComponent(componentType));
			}
			return prefab;
		}

		/// <summary>A placeholder's null serialized fields of Component type get blank child objects holding that component (UI objects, with a RectTransform as their parent).</summary>
		static void FillPlaceholderFields(Component component)
		{
			for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f) || f.GetValue(component) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !ft.ContainsGenericParameters))
					{
						var child = new GameObject(f.Name, true);
						child.isAsset = false;
						child.transform.SetParent(component.transform, false);
						if (component.transform is RectTransform) child.AddComponent(typeof(RectTransform));
						f.SetValue(component, ft == typeof(GameObject) ? (object)child : child.AddComponent(ft));
					}
				}
			}
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.GetCustomAttribute<NonSerializedAttribute>() != null) return false;
			return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
		}

		static Type FindType(string name, Type baseType)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic) continue;
				Type[] types;
				try { types = assembly.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
				Type found = types.FirstOrDefault(x => (x.Name == name || x.FullName == name) && baseType.IsAssignableFrom(x));
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>The engine's serialization rules: public and [SerializeField] fields, enums by name or number, assets by name.</summary>
		public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldResolver(),
			Converters = { new StringEnumConverter(), new AssetReferenceConverter() },
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		class FieldResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var members = new List<MemberInfo>();
				for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
				{
					members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(IsSerialized));
				}
				return members;
			}

			/// <summary>An asset is read field by field, also one that is a collection (a data library).</summary>
			protected override JsonContract CreateContract(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType) ? CreateObjectContract(objectType) : base.CreateContract(objectType);
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				return property;
			}
		}

		class AssetReferenceConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null) return null;
				string assetName = (string)reader.Value;
				return string.IsNullOrEmpty(assetName) ? null : Load(assetName, objectType);
			}
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				writer.WriteValue(((Object)value).name);
			}
		}
	}
}
