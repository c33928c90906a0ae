// Stand-in for UnityEngine.GameObject (Unity is not here): a named, layered holder of components with active state,
// component lookup, Find by name and SendMessage. AddComponent sends Awake and OnEnable at once when
// the object is active (as Unity does); adding a Transform subclass (RectTransform) replaces the Transform in place.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal int m_sceneHandle;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_sceneHandle = SceneManagement.SceneManager.GetActiveScene().handle;
			Attach(new Transform());
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return (Transform)m_components[0]; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public bool CompareTag(string tag) { return this.tag == tag; }
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.m_parent)
					if (!t.gameObject.m_activeSelf)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
				return;
			m_activeSelf = value;
			Host.RefreshTree(this);
		}

		// ---- components ----

		internal void Attach(Component c)
		{
			c.m_go = this;
			m_components.Add(c);
			if (c is MonoBehaviour)
				Host.Register((MonoBehaviour)c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
			{
				Debug.LogError("AddComponent: cannot add a component of type " + componentType.Name + " to " + name + ".");
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (!componentType.IsInstanceOfType(transform))
					ReplaceTransform(componentType);
				return transform;
			}
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(require.m_Type0) == null)
					AddComponent(require.m_Type0);
			Component c = (Component)NewInstance(componentType);
			FillSerializedDefaults(c);
			Attach(c);
			if (c is MonoBehaviour)
				((MonoBehaviour)c).Refresh();
			return c;
		}

		// Puts a new transform of the given type in place of the current one, keeping local values, parent,
		// place among the siblings and children.
		internal void ReplaceTransform(Type type)
		{
			Transform old = transform;
			Transform t = (Transform)NewInstance(type);
			t.m_go = this;
			t.m_localPosition = old.m_localPosition;
			t.m_localRotation = old.m_localRotation;
			t.m_localScale = old.m_localScale;
			t.m_parent = old.m_parent;
			if (old.m_parent != null)
			{
				List<Transform> siblings = old.m_parent.m_children;
				siblings[siblings.IndexOf(old)] = t;
			}
			foreach (Transform child in old.m_children)
			{
				child.m_parent = t;
				t.m_children.Add(child);
			}
			old.m_children.Clear();
			old.m_parent = null;
			m_components[0] = t;
			old.MarkDestroyed();
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T[] GetComponents<T>() { return Collect<T>(false, false, true); }

		public T GetComponentInChildren<T>()
		{
			T[] found = Collect<T>(true, false, false, true);
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return Collect<T>(true, false, false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(true, false, includeInactive); }

		public T GetComponentInParent<T>()
		{
			T[] found = Collect<T>(false, true, false, true);
			return found.Length > 0 ? found[0] : default(T);
		}

		// Components of type T on this object and (depth first) its children, or on it and its parents;
		// objects inactive in the hierarchy are skipped unless includeInactive.
		T[] Collect<T>(bool children, bool parents, bool includeInactive, bool firstOnly = false)
		{
			List<T> found = new List<T>();
			List<GameObject> objects = children ? CollectTree() : new List<GameObject> { this };
			if (parents)
				for (Transform p = transform.m_parent; p != null; p = p.m_parent)
					objects.Add(p.gameObject);
			foreach (GameObject g in objects)
			{
				if ((children || parents) && !includeInactive && !g.activeInHierarchy)
					continue;
				foreach (Component c in g.m_components)
				{
					if (c is T)
					{
						found.Add((T)(object)c);
						if (firstOnly)
							return found.ToArray();
					}
				}
			}
			return found.ToArray();
		}

		// This object and all its descendants, depth first.
		internal List<GameObject> CollectTree()
		{
			List<GameObject> result = new List<GameObject>();
			AddTree(result);
			return result;
		}

		void AddTree(List<GameObject> result)
		{
			result.Add(this);
			foreach (Transform child in transform.m_children)
				child.gameObject.AddTree(result);
		}

		// ---- messages ----

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Host.SendMessage(new List<GameObject> { this }, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- find ----

		// Finds an active object by name; a name with '/' is a path from a root object down through its children.
		public static GameObject Find(string name)
		{
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split(new char[] { '/' }, 2);
			foreach (Object o in FindAll(typeof(GameObject)))
			{
				GameObject g = (GameObject)o;
				if (g.name != parts[0] || (fromRoot && g.transform.m_parent != null))
					continue;
				if (parts.Length == 1)
					return g;
				Transform t = g.transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}
	}
}
