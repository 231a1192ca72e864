// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour): a real hierarchy with names, active flags, components found by type,
// Instantiate copies, Destroy at the end of the frame and the MonoBehaviour lifecycle. Not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId = 1;
		readonly int instanceId = nextId++;
		internal bool destroyed;
		string _name;

		public virtual string name { get { return _name ?? GetType().Name; } set { _name = value; } }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return instanceId; }
		public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EnginePlayer.QueueDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored here, and a prefab asset is destroyed like a scene
		/// object. Unity refuses to destroy an asset unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}
		internal virtual void DestroyNow() { destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Given a child, this keeps its root's whole hierarchy across loads. Unity applies
			// DontDestroyOnLoad only to root objects and warns for a child.
			if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Instantiate(original, position, rotation, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T copy = Instantiate(original, parent);
			Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return copy;
		}
		public static Object Instantiate(Object original) { return Instantiate(original, null, false); }
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				// An object that is neither a GameObject nor a component is copied shallowly here,
				// so its arrays, lists and other references are shared with the original. Unity
				// gives the copy its own copy of the serialized data.
				Object clone = (Object)original.MemberwiseClone();
				clone.destroyed = false;
				clone.name = original.name + "(Clone)";
				return clone;
			}
			var map = new Dictionary<Object, Object>();
			GameObject copy = go.CloneHierarchy(map);
			copy.name = go.name + "(Clone)";
			foreach (var pair in map)
			{
				if (pair.Value is Component c) RemapFields(c, map);
			}
			copy.transform.SetParent(parent, worldPositionStays);
			copy.ActivateTree();
			return original is GameObject ? copy : map[original];
		}

		static void RemapFields(Component c, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Component.InstanceFields(c.GetType()))
			{
				object value = f.GetValue(c);
				if (value is Object o)
				{
					if (map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
				}
				else if (value is Events.UnityEventBase)
				{
					// A UnityEvent field starts empty in the copy here. In Unity the copy keeps
					// the listeners set in the inspector.
					f.SetValue(c, Activator.CreateInstance(value.GetType(), true));
				}
				else if (value is Array array)
				{
					Array copyArray = (Array)array.Clone();
					for (int i = 0; i < copyArray.Length; i++)
					{
						if (copyArray.GetValue(i) is Object e && map.TryGetValue(e, out Object m)) copyArray.SetValue(m, i);
					}
					f.SetValue(c, copyArray);
				}
				else if (value is IList list && value.GetType().IsGenericType)
				{
					IList copyList = (IList)Activator.CreateInstance(value.GetType());
					foreach (object e in list) copyList.Add(e is Object eo && map.TryGetValue(eo, out Object m) ? m : e);
					f.SetValue(c, copyList);
				}
			}
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject root in EnginePlayer.RootObjects)
			{
				if (!root.activeInHierarchy) continue;
				foreach (GameObject go in root.SelfAndDescendants())
				{
					if (!go.activeInHierarchy) continue;
					if (type.IsInstanceOfType(go)) found.Add(go);
					foreach (Component c in go.components)
					{
						if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
					}
				}
			}
			return found.ToArray();
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool dontDestroyOnLoad;
		/// <summary>A prefab asset: a template that is not in any scene and gets no lifecycle calls.</summary>
		internal bool isAsset;
		bool _activeSelf = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			AddComponentInternal(typeof(Transform));
			EnginePlayer.Register(this);
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool isAsset)
		{
			this.name = name;
			this.isAsset = isAsset;
			AddComponentInternal(typeof(Transform));
			if (!isAsset) EnginePlayer.Register(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag here. Unity throws for a tag that is not defined.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || isAsset || !_activeSelf) return false;
				Transform p = transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		public SceneManagement.Scene scene { get { return new SceneManagement.Scene(dontDestroyOnLoad ? "DontDestroyOnLoad" : SceneManagement.SceneManager.GetActiveScene().name); } }

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool wasActive = activeInHierarchy;
			_activeSelf = value;
			if (!wasActive && activeInHierarchy) ActivateTree();
			else if (wasActive && !activeInHierarchy) DeactivateTree();
		}

		internal IEnumerable<GameObject> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform child in transform.children.ToArray())
			{
				foreach (GameObject go in child.gameObject.SelfAndDescendants()) yield return go;
			}
		}

		internal void ActivateTree()
		{
			if (!activeInHierarchy) return;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb) mb.OnActivated();
			}
			foreach (Transform child in transform.children.ToArray()) child.gameObject.ActivateTree();
		}

		void DeactivateTree()
		{
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb) mb.OnDeactivated();
			}
			foreach (Transform child in transform.children.ToArray())
			{
				if (child.gameObject.activeSelf) child.gameObject.DeactivateTree();
			}
		}

		Component AddComponentInternal(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			// As the engine's serializer does: a serialized field (public or [SerializeField]) of the
			// game's own [Serializable] class type that is left null holds a new instance.
			foreach (FieldInfo f in Component.InstanceFields(type))
			{
				Type ft = f.FieldType;
				if (Component.SerializedField(f) && ft.IsClass && ft.IsSerializable && ft.Assembly != typeof(object).Assembly
					&& !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && !ft.IsArray && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null && f.GetValue(c) == null)
				{
					f.SetValue(c, Activator.CreateInstance(ft));
				}
			}
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
				{
					if (t != null && GetComponent(t) == null) AddComponent(t);
				}
			}
			if (typeof(Transform).IsAssignableFrom(componentType)) return transform.ReplaceWith(componentType);
			Component c = AddComponentInternal(componentType);
			if (c is MonoBehaviour mb && activeInHierarchy) mb.OnActivated();
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return SelfAndDescendants().Where(g => includeInactive || g.activeInHierarchy || g.isAsset).SelectMany(g => g.GetComponents<T>()).ToArray();
		}
		/// <summary>
		/// Inactive objects along the parent chain are searched too here. Unity skips components on
		/// inactive objects by default.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}
		/// <summary>
		/// includeInactive is ignored, and components on inactive parents are always returned here.
		/// Unity leaves them out unless the argument is true.
		/// </summary>
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (Transform t = transform; t != null; t = t.parent) list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}

		public bool CompareTag(string tag) { return this.tag == tag; }
		/// <summary>
		/// A message that no component handles is dropped silently here, whereas Unity's default
		/// requires a receiver and logs an error. The method is also called on an inactive object,
		/// which Unity skips.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			foreach (Component c in components.ToArray())
			{
				MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m != null) m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
			}
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject root in EnginePlayer.RootObjects)
			{
				if (name.Contains("/"))
				{
					// A path: the first active object along it, trying each child of a repeated name.
					GameObject match = root.name == name.Split('/')[0] ? FindPath(root.transform, name.Split('/'), 1) : null;
					if (match != null) return match;
					continue;
				}
				GameObject found = root.SelfAndDescendants().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
				if (found != null) return found;
			}
			return null;
		}

		static GameObject FindPath(Transform t, string[] parts, int next)
		{
			if (next == parts.Length) return t.gameObject.activeInHierarchy ? t.gameObject : null;
			foreach (Transform child in t.children.Where(c => c.name == parts[next]).ToList())
			{
				GameObject found = FindPath(child, parts, next + 1);
				if (found != null) return found;
			}
			return null;
		}

		internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
		{
			var copy = new GameObject(name, false);
			if (transform is RectTransform rect) rect.CopyTo((RectTransform)copy.transform.ReplaceWith(typeof(RectTransform)));
			copy._activeSelf = _activeSelf;
			copy.tag = tag;
			copy.layer = layer;
			map[this] = copy;
			Transform t = transform;
			copy.transform.localPosition = t.localPosition;
			copy.transform.localRotation = t.localRotation;
			copy.transform.localScale = t.localScale;
			map[t] = copy.transform;
			foreach (Component c in components.Skip(1))
			{
				Component cc = c.CloneComponent();
				cc.gameObject = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in t.children)
			{
				GameObject childCopy = child.gameObject.CloneHierarchy(map);
				childCopy.transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			if (activeInHierarchy) DeactivateTree();
			foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb) mb.OnDestroyed();
				c.destroyed = true;
			}
			transform.SetParent(null);
			destroyed = true;
			EnginePlayer.Unregister(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		internal virtual Component CloneComponent()
		{
			var c = (Component)MemberwiseClone();
			c.destroyed = false;
			// As the engine copies only what it serializes: a reference field it does not serialize
			// (private, [NonSerialized], a delegate, a generic class other than List<T>) holds what the
			// constructor gives a new instance, not the original's object.
			Component fresh = null;
			foreach (FieldInfo f in InstanceFields(GetType()))
			{
				if (f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) continue;
				// A serialized field of the game's own [Serializable] class keeps the original's
				// very instance here, since RemapFields replaces only engine objects, arrays,
				// generic lists and events. Unity gives the clone its own copy.
				if (SerializedField(f) && Serialized(f.FieldType)) continue;
				fresh = fresh ?? (Component)Activator.CreateInstance(GetType(), true);
				f.SetValue(c, f.GetValue(fresh));
			}
			return c;
		}

		/// <summary>The instance fields a component type declares, its own and its bases' up to Component.</summary>
		internal static IEnumerable<FieldInfo> InstanceFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) yield return f;
			}
		}

		/// <summary>A field the engine's serializer looks at: public or [SerializeField], and not [NonSerialized].</summary>
		internal static bool SerializedField(FieldInfo f)
		{
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized;
		}

		static bool Serialized(Type t)
		{
			if (t == typeof(string) || t.IsPrimitive || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serialized(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0]);
			return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);
		}

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObject.GetComponentsInParent<T>(includeInactive); }
		public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }
		public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }

		internal override void DestroyNow()
		{
			// Destroying a Transform destroys its whole object here. Unity refuses to destroy a
			// Transform and logs an error.
			if (this is Transform) { gameObject.DestroyNow(); return; }
			if (this is MonoBehaviour mb) { if (gameObject.activeInHierarchy) mb.OnDeactivated(); mb.OnDestroyed(); }
			gameObject.components.Remove(this);
			destroyed = true;
		}
	}

	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform _parent;
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal override Component CloneComponent() { throw new InvalidOperationException("a Transform is cloned with its GameObject"); }

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (_parent == p) return;
			Vector3 pos = position; Quaternion rot = rotation;
			if (_parent != null) _parent.children.Remove(this);
			else EnginePlayer.Unregister(gameObject);
			_parent = p;
			if (p != null) p.children.Add(this);
			else if (!gameObject.destroyed) EnginePlayer.Register(gameObject);
			// Only world position and rotation are restored, and localScale is left as it was.
			// Unity also keeps the world scale as far as it can.
			if (worldPositionStays) { position = pos; rotation = rot; }
		}

		/// <summary>Gives the object a transform of another kind (a UI object's RectTransform), keeping its place and children.</summary>
		internal Transform ReplaceWith(Type type)
		{
			if (type.IsInstanceOfType(this)) return this;
			var t = (Transform)Activator.CreateInstance(type, true);
			t.gameObject = gameObject;
			t.localPosition = localPosition; t.localRotation = localRotation; t.localScale = localScale;
			t._parent = _parent;
			if (_parent != null) _parent.children[_parent.children.IndexOf(this)] = t;
			t.children.AddRange(children);
			foreach (Transform c in children) c._parent = t;
			gameObject.components[0] = t;
			destroyed = true;
			return t;
		}

		public void SetSiblingIndex(int index)
		{
			if (_parent == null) return;
			_parent.children.Remove(this);
			_parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
		}
		public void DetachChildren() { foreach (Transform c in children.ToArray()) c.SetParent(null); }
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t._parent) if (t == p) return true; return false; }

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public Vector3 lossyScale { get { Vector3 s = localScale; return _parent == null ? s : Vector3.Scale(_parent.lossyScale, s); } }
		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
		}
		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS(position, rotation, lossyScale); } }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : rotation * translation; }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
		}
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
		}
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
		}
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour mb && gameObject.activeInHierarchy) mb.OnEnabledChanged(value);
			}
		}
		public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
	}
}
