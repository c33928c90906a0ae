// Stand-in for UnityEngine.Object (Unity is not here): names, instance ids, Unity's "fake null" (a destroyed object
// compares equal to null and is false as a bool), the registry of live objects, Instantiate, Destroy, DontDestroyOnLoad
// and FindObjectOfType(s). Instantiate clones a whole GameObject tree; fields are copied as Unity's serializer would
// (public or [SerializeField] fields of serializable types; arrays, lists and [Serializable] classes copied by value),
// references into the cloned tree point at the clones. Engine-side (UnityEngine.*) components copy all their fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
	}

	public class Object
	{
		static int s_nextId;
		internal static readonly SortedDictionary<int, Object> s_live = new SortedDictionary<int, Object>();

		int m_instanceId;
		internal bool m_destroyed;
		internal bool m_destroying;
		string m_name = "";
		public HideFlags hideFlags;

		public Object()
		{
			Register();
		}

		void Register()
		{
			m_instanceId = ++s_nextId;
			s_live[m_instanceId] = this;
		}

		public string name { get { return GetObjectName(); } set { SetObjectName(value); } }
		internal virtual string GetObjectName() { return m_name; }
		internal virtual void SetObjectName(string value) { m_name = value; }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull)
				return xNull && yNull && (ReferenceEquals(x, null) || ReferenceEquals(y, null) || ReferenceEquals(x, y));
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return this == (Object)other;
		}

		public override int GetHashCode() { return m_instanceId; }
		public override string ToString() { return m_destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		// ---- Destroy ----

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
				return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			Host.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets argument is ignored in this stub, and the object is destroyed
		/// as with the one-argument form. Unity uses this argument to refuse destroying an asset
		/// unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyNow(obj); }

		// Destroys at once: OnDisable then OnDestroy (for a GameObject, on its whole tree), then marks everything dead.
		internal static void DestroyNow(Object obj)
		{
			// This stub skips a Transform silently, as it does an object already being destroyed.
			// Unity's DestroyImmediate logs an error for a Transform instead.
			if (IsNull(obj) || obj.m_destroying || obj is Transform)
				return;
			obj.m_destroying = true;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				List<GameObject> tree = go.CollectTree();
				foreach (GameObject g in tree)
					g.m_destroying = true;
				foreach (GameObject g in tree)
					foreach (Component c in g.m_components.ToArray())
						Host.NotifyDisable(c);
				foreach (GameObject g in tree)
					foreach (Component c in g.m_components.ToArray())
						Host.NotifyDestroy(c);
				go.transform.Link(null);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.m_components)
						c.MarkDestroyed();
					g.MarkDestroyed();
				}
				return;
			}
			Component component = obj as Component;
			if (component != null)
			{
				Host.NotifyDisable(component);
				Host.NotifyDestroy(component);
				if (component.m_go != null)
					component.m_go.m_components.Remove(component);
			}
			else if (obj is ScriptableObject)
			{
				Host.CallMessage(obj, "OnDisable");
				Host.CallMessage(obj, "OnDestroy");
			}
			obj.MarkDestroyed();
		}

		internal void MarkDestroyed()
		{
			m_destroyed = true;
			s_live.Remove(m_instanceId);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).gameObject;
			if (go == null)
				return;
			if (go.transform.m_parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.m_sceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
		}

		// ---- Find ----

		// Live objects in creation order; GameObjects and components only while active in the hierarchy.
		internal static List<Object> FindAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Object o in s_live.Values)
			{
				if (!type.IsInstanceOfType(o))
					continue;
				GameObject go = o is Component ? ((Component)o).m_go : o as GameObject;
				if ((o is Component || o is GameObject) && (go == null || go.m_destroying || !go.activeInHierarchy))
					continue;
				found.Add(o);
			}
			return found;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object FindObjectOfType(Type type)
		{
			List<Object> all = FindAll(type);
			return all.Count > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return FindAll(typeof(T)).ConvertAll(o => (T)o).ToArray(); }

		// ---- Instantiate ----

		public static Object Instantiate(Object original) { return Clone(original, null, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

		// The root copy goes at the given pose, or under the given parent with the original's local values, or else
		// where the original is in the world.
		static Object Clone(Object original, Transform parent, bool setPose, Vector3 pos, Quaternion rot)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject source = original as GameObject;
			if (source == null && original is Component)
				source = ((Component)original).gameObject;
			if (source == null)
			{
				Object copy = (Object)NewInstance(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, original.GetType(), map, 0);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject)
				{
					Host.CallMessage(copy, "Awake");
					Host.CallMessage(copy, "OnEnable");
				}
				return copy;
			}
			GameObject root = CloneTree(source, map);
			root.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
			root.transform.Link(parent);
			if (parent == null)
			{
				root.transform.position = setPose ? pos : source.transform.position;
				root.transform.rotation = setPose ? rot : source.transform.rotation;
			}
			Host.RefreshTree(root);
			return map[original];
		}

		// Builds the copy of a GameObject tree: objects, components and local transform values; no message is sent.
		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(source.name);
			g.m_activeSelf = source.m_activeSelf;
			g.tag = source.tag;
			g.isStatic = source.isStatic;
			g.layer = source.layer;
			g.hideFlags = source.hideFlags;
			map[source] = g;
			foreach (Component sc in source.m_components)
			{
				Component cc;
				Transform st = sc as Transform;
				if (st != null)
				{
					if (st.GetType() != typeof(Transform))
						g.ReplaceTransform(st.GetType());
					Transform ct = g.transform;
					ct.m_localPosition = st.m_localPosition;
					ct.m_localRotation = st.m_localRotation;
					ct.m_localScale = st.m_localScale;
					cc = ct;
				}
				else
				{
					cc = (Component)NewInstance(sc.GetType());
					if (sc is Behaviour)
						((Behaviour)cc).m_enabled = ((Behaviour)sc).m_enabled;
					g.Attach(cc);
				}
				cc.hideFlags = sc.hideFlags;
				map[sc] = cc;
			}
			foreach (Transform child in source.transform.m_children)
				CloneTree(child.gameObject, map).transform.Link(g.transform);
			return g;
		}

		internal static object NewInstance(Type t)
		{
			if (t.IsValueType)
				return Activator.CreateInstance(t);
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null)
				return ctor.Invoke(null);
			object o = RuntimeHelpers.GetUninitializedObject(t);
			if (o is Object)
			{
				((Object)o).Register();
				((Object)o).m_name = "";
			}
			return o;
		}

		static bool IsCoreType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject) || t == typeof(object);
		}

		static bool IsEngineType(Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal); }

		static readonly Dictionary<Type, bool> s_plainTypes = new Dictionary<Type, bool>();

		// A struct holding only numbers, enums and such structs (Vector3, Color, ...): copied as it is.
		static bool IsPlain(Type t)
		{
			bool plain;
			if (!s_plainTypes.TryGetValue(t, out plain))
			{
				plain = true;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					Type ft = f.FieldType;
					if (!(ft.IsPrimitive || ft.IsEnum || (ft.IsValueType && ft != t && IsPlain(ft))))
					{
						plain = false;
						break;
					}
				}
				s_plainTypes[t] = plain;
			}
			return plain;
		}

		static bool IsDelegateType(Type t)
		{
			Type element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericArguments().Length == 1 ? t.GetGenericArguments()[0] : t;
			return typeof(Delegate).IsAssignableFrom(element);
		}

		// Unity's serialization rule for script fields.
		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
				return false;
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType, true);
		}

		static bool IsSerializableType(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (allowCollection && t.IsArray && t.GetArrayRank() == 1)
				return IsSerializableType(t.GetElementType(), false);
			if (allowCollection && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0], false);
			if (t.IsGenericType || t.IsArray || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t))
				return false;
			if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal))
				return false;
			return IsEngineType(t) || t.IsSerializable;
		}

		// Unity's serializer never leaves a script's serialized field null: a new component gets "" for strings, empty
		// arrays and lists, and a new instance of each [Serializable] class.
		internal static void FillSerializedDefaults(object obj, int depth = 0)
		{
			for (Type t = obj.GetType(); t != null && !IsCoreType(t) && !IsEngineType(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f) || f.GetValue(obj) != null)
						continue;
					Type ft = f.FieldType;
					if (ft == typeof(string))
						f.SetValue(obj, "");
					else if (ft.IsArray)
						f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(obj, Activator.CreateInstance(ft));
					else if (depth < 4 && ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						object value = Activator.CreateInstance(ft);
						FillSerializedDefaults(value, depth + 1);
						f.SetValue(obj, value);
					}
				}
		}

		// Copies the fields declared below the engine's base classes; script fields follow Unity's serializer,
		// engine-side fields (UnityEngine.*) are all copied except delegates (listeners added at run time).
		static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType)
			{
				bool engine = IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engine ? IsDelegateType(f.FieldType) : !IsSerialized(f))
						continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), engine, map, depth));
				}
			}
		}

		static object CopyValue(object v, bool engine, Dictionary<Object, Object> map, int depth)
		{
			if (v == null)
				return null;
			Object o = v as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || depth > 8)
				return v;
			Array array = v as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				Type element = t.GetElementType();
				bool plainElements = element.IsPrimitive || element.IsEnum || element == typeof(string) || (element.IsValueType && IsPlain(element));
				if (!plainElements && array.Rank == 1)
					for (int i = 0; i < copy.Length; i++)
						copy.SetValue(CopyValue(array.GetValue(i), engine, map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v)
					copy.Add(CopyValue(item, engine, map, depth + 1));
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
				return engine ? Activator.CreateInstance(t, v) : v;
			if (!IsEngineType(t) && !(t.IsSerializable && IsSerializableType(t, false)))
				return v;
			if (t.IsValueType && IsPlain(t))
				return v;
			object result = t.IsValueType ? v : NewInstance(t);
			CopyFields(v, result, t, map, depth + 1);
			return result;
		}
	}
}
