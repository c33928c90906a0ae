// Stand-in for UnityEngine's Component, Behaviour, MonoBehaviour and ScriptableObject (Unity is not here).
// MonoBehaviour messages (Awake, OnEnable, Start, Update, ...) are found by name through reflection and sent by Host;
// coroutines and Invoke are run by Host's frame loop and stop when the object is destroyed or deactivated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_go;

		public GameObject gameObject { get { return m_go; } }
		public Transform transform { get { return m_go == null ? null : m_go.transform; } }
		internal override string GetObjectName() { return m_go == null ? base.GetObjectName() : m_go.name; }

		internal override void SetObjectName(string value)
		{
			if (m_go == null)
				base.SetObjectName(value);
			else
				m_go.name = value;
		}

		/// <summary>
		/// Any string is taken as a tag here, since GameObject stores it as given, unlike Unity,
		/// which reports an error for a tag that is not defined in the project's tag list.
		/// </summary>
		public string tag { get { return m_go.tag; } set { m_go.tag = value; } }
		public bool CompareTag(string tag) { return m_go.CompareTag(tag); }
		public Component GetComponent(Type type) { return m_go.GetComponent(type); }
		public T GetComponent<T>() { return m_go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_go.GetComponentInParent<T>(); }
		public void SendMessage(string methodName) { m_go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_go.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_go.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				if (this is MonoBehaviour)
					((MonoBehaviour)this).Refresh();
			}
		}

		public bool isActiveAndEnabled { get { return m_enabled && m_go != null && m_go.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;
		internal bool m_enabledNotified;
		internal bool m_wasActive;

		// Sends Awake, OnEnable or OnDisable as the object's active state and the enabled flag now require,
		// queues Start, and stops coroutines and invokes once the object is deactivated.
		internal void Refresh()
		{
			if (m_destroyed || m_destroying || m_go == null)
				return;
			bool active = m_go.activeInHierarchy && !m_go.m_destroying;
			if (active && !m_awoken)
			{
				m_awoken = true;
				Host.CallMessage(this, "Awake");
				if (m_destroyed || m_destroying)
					return;
				active = m_go.activeInHierarchy;
			}
			bool wanted = active && m_enabled;
			if (wanted && !m_enabledNotified)
			{
				m_enabledNotified = true;
				Host.CallMessage(this, "OnEnable");
				if (!m_started)
					Host.QueueStart(this);
			}
			else if (!wanted && m_enabledNotified)
			{
				m_enabledNotified = false;
				Host.CallMessage(this, "OnDisable");
			}
			if (m_wasActive && !active)
			{
				Host.StopCoroutines(this, null);
				Host.CancelInvokes(this);
			}
			m_wasActive = active;
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo method = Host.FindMethod(GetType(), methodName, 0);
			IEnumerator routine = method == null ? null : Host.Invoke(this, method, null) as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Host.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName) { Host.StopCoroutines(this, c => c.methodName == methodName); }
		public void StopCoroutine(IEnumerator routine) { Host.StopCoroutines(this, c => c.root == routine); }
		public void StopCoroutine(Coroutine routine) { Host.StopCoroutines(this, c => c == routine); }
		public void StopAllCoroutines() { Host.StopCoroutines(this, null); }

		public void Invoke(string methodName, float time) { Host.AddInvoke(this, methodName, time); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class ScriptableObject : Object
	{
	}
}
