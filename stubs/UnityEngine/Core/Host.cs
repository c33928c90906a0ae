// The frame driver of the engine stand-in (no Unity API; Unity's player loop is not here). The start program and the
// tests call Step() to run one frame, in Unity's order: time and input advance, pending Start calls, FixedUpdate steps
// (then WaitForFixedUpdate), Update, coroutines waiting on null / seconds / a finished operation, due Invokes,
// LateUpdate, WaitForEndOfFrame, then the destroys due this frame and a pending scene load.
// An exception thrown by game code inside a message or coroutine is logged through Debug.LogException and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		sealed class InvokeCall
		{
			public MonoBehaviour owner;
			public string methodName;
			public double due;
			public bool cancelled;
		}

		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_pendingStarts = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<InvokeCall> s_invokes = new List<InvokeCall>();
		static readonly List<(Object target, double due)> s_destroys = new List<(Object, double)>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

		// Set by Application.Quit(); the start program ends when it sees it.
		public static bool QuitRequested { get; internal set; }

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
				Step();
		}

		public static void Step()
		{
			Time.BeginFrame();
			Input.NewFrame();
			SceneManagement.SceneManager.AnnounceFirstScene();
			RunStarts();
			while (Time.NextFixedStep())
			{
				Time.s_inFixedStep = true;
				RunMessage("FixedUpdate");
				ResumeCoroutines(Coroutine.Wait.FixedUpdate);
				Time.s_inFixedStep = false;
			}
			RunStarts();
			RunMessage("Update");
			ResumeCoroutines(Coroutine.Wait.NextFrame);
			RunInvokes();
			RunStarts();
			RunMessage("LateUpdate");
			ResumeCoroutines(Coroutine.Wait.EndOfFrame);
			RunDestroys();
			SceneManagement.SceneManager.ProcessPendingLoad();
			s_behaviours.RemoveAll(b => b.m_destroyed);
			s_coroutines.RemoveAll(c => c.done);
			s_invokes.RemoveAll(i => i.cancelled);
		}

		// Destroys every GameObject (sending OnDisable/OnDestroy; assets such as materials stay, as in Unity), and starts
		// over: time, input, scenes (back to "Splash"), screen, cursor, PlayerPrefs (the file is read again on next use),
		// log listeners and the quit flag.
		public static void Reset()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (Object o in Object.s_live.Values)
				if (o is GameObject && ((GameObject)o).transform.m_parent == null)
					roots.Add((GameObject)o);
			foreach (GameObject g in roots)
				Object.DestroyNow(g);
			s_behaviours.Clear();
			s_pendingStarts.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroys.Clear();
			Time.Reset();
			Input.ResetState();
			SceneManagement.SceneManager.Reset();
			PlayerPrefs.Forget();
			Screen.Reset();
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
			Application.targetFrameRate = -1;
			Application.ClearLogHandlers();
			QuitRequested = false;
		}

		// ---- messages ----

		internal static void Register(MonoBehaviour behaviour) { s_behaviours.Add(behaviour); }

		internal static void QueueStart(MonoBehaviour behaviour)
		{
			if (!s_pendingStarts.Contains(behaviour))
				s_pendingStarts.Add(behaviour);
		}

		// Sends Awake/OnEnable/OnDisable as needed to every behaviour in the tree of the given object.
		internal static void RefreshTree(GameObject root)
		{
			foreach (GameObject g in root.CollectTree())
			{
				foreach (Component c in g.m_components.ToArray())
					if (c is MonoBehaviour)
						((MonoBehaviour)c).Refresh();
			}
		}

		internal static void NotifyDisable(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && b.m_enabledNotified)
			{
				b.m_enabledNotified = false;
				CallMessage(b, "OnDisable");
			}
		}

		internal static void NotifyDestroy(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				StopCoroutines(b, null);
				CancelInvokes(b);
				if (b.m_awoken)
					CallMessage(b, "OnDestroy");
			}
		}

		// The method a message of that name reaches: any access, declared on the type or a base below MonoBehaviour.
		internal static MethodInfo FindMethod(Type type, string name, int maxParameters)
		{
			(Type, string, int) key = (type, name, maxParameters);
			MethodInfo found;
			if (s_methods.TryGetValue(key, out found))
				return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= maxParameters)
					{
						found = m;
						break;
					}
				}
			}
			s_methods[key] = found;
			return found;
		}

		internal static object Invoke(object target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		internal static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static object CallMessage(object target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name, 0);
			return m == null ? null : Invoke(target, m, null);
		}

		static void RunMessage(string name)
		{
			foreach (MonoBehaviour b in s_behaviours.ToArray())
				if (b.m_started && b.m_enabledNotified && !b.m_destroyed)
					CallMessage(b, name);
		}

		// Start for the behaviours enabled since the last call (those made during these Starts wait for the next call).
		static void RunStarts()
		{
			MonoBehaviour[] batch = s_pendingStarts.ToArray();
			s_pendingStarts.Clear();
			foreach (MonoBehaviour b in batch)
			{
				if (b.m_destroyed || b.m_started || !b.m_enabledNotified)
					continue;
				b.m_started = true;
				IEnumerator routine = CallMessage(b, "Start") as IEnumerator;
				if (routine != null)
					b.StartCoroutine(routine);
			}
		}

		// SendMessage: every behaviour on the active objects given that has the method; true if any had.
		internal static bool SendMessage(List<GameObject> objects, string name, object value)
		{
			bool received = false;
			foreach (GameObject g in objects)
			{
				if (!g.activeInHierarchy)
					continue;
				foreach (Component c in g.m_components.ToArray())
				{
					MethodInfo m = c is MonoBehaviour ? FindMethod(c.GetType(), name, 1) : null;
					if (m != null)
					{
						received = true;
						Invoke(c, m, m.GetParameters().Length == 0 ? null : new object[] { value });
					}
				}
			}
			return received;
		}

		// Sends a message to every behaviour on an active object (OnApplicationQuit).
		internal static void BroadcastToAll(string name)
		{
			foreach (MonoBehaviour b in s_behaviours.ToArray())
				if (!b.m_destroyed && b.m_go.activeInHierarchy)
					CallMessage(b, name);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!owner.m_go.activeInHierarchy || owner.m_destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine, methodName);
			s_coroutines.Add(co);
			Advance(co);
			return co;
		}

		// Runs a coroutine up to its next wait (or its end), descending into yielded enumerators.
		static void Advance(Coroutine co)
		{
			co.wait = Coroutine.Wait.Running;
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.done)
					return;
				if (!more)
				{
					co.stack.Pop();
					if (co.stack.Count == 0)
					{
						Finish(co);
						return;
					}
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator)
				{
					co.stack.Push((IEnumerator)yielded);
					continue;
				}
				Coroutine other = yielded as Coroutine;
				if (other != null)
				{
					if (other.done)
						continue;
					co.wait = Coroutine.Wait.Coroutine;
					other.waiters.Add(co);
					return;
				}
				co.frame = Time.frameCount;
				if (yielded is WaitForSeconds)
				{
					co.wait = Coroutine.Wait.Seconds;
					co.until = Time.Now + ((WaitForSeconds)yielded).seconds;
				}
				else if (yielded is WaitForFixedUpdate)
					co.wait = Coroutine.Wait.FixedUpdate;
				else if (yielded is WaitForEndOfFrame)
					co.wait = Coroutine.Wait.EndOfFrame;
				else if (yielded is AsyncOperation)
				{
					co.wait = Coroutine.Wait.AsyncOperation;
					co.operation = (AsyncOperation)yielded;
				}
				else
					co.wait = Coroutine.Wait.NextFrame;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			Coroutine[] waiters = co.waiters.ToArray();
			co.waiters.Clear();
			foreach (Coroutine w in waiters)
				if (!w.done && w.wait == Coroutine.Wait.Coroutine)
					Advance(w);
		}

		// Resumes the coroutines whose wait ends at this point of the frame; NextFrame also covers seconds and operations.
		static void ResumeCoroutines(Coroutine.Wait point)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.done)
					continue;
				bool due;
				switch (co.wait)
				{
					case Coroutine.Wait.NextFrame: due = point == Coroutine.Wait.NextFrame && co.frame < Time.frameCount; break;
					case Coroutine.Wait.Seconds: due = point == Coroutine.Wait.NextFrame && co.frame < Time.frameCount && Time.Now >= co.until - 1e-9; break;
					case Coroutine.Wait.AsyncOperation: due = point == Coroutine.Wait.NextFrame && co.operation.isDone; break;
					default: due = co.wait == point; break;
				}
				if (due)
					Advance(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_coroutines)
				if (co.owner == (object)owner && !co.done && (match == null || match(co)))
					co.done = true;
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time)
		{
			if (FindMethod(owner.GetType(), methodName, 0) == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			s_invokes.Add(new InvokeCall { owner = owner, methodName = methodName, due = Time.Now + time });
		}

		internal static void CancelInvokes(MonoBehaviour owner)
		{
			foreach (InvokeCall call in s_invokes)
				if (call.owner == (object)owner)
					call.cancelled = true;
		}

		static void RunInvokes()
		{
			foreach (InvokeCall call in s_invokes.ToArray())
			{
				if (call.cancelled || Time.Now < call.due - 1e-9)
					continue;
				call.cancelled = true;
				if (!call.owner.m_destroyed)
					CallMessage(call.owner, call.methodName);
			}
		}

		// ---- Destroy ----

		internal static void ScheduleDestroy(Object target, float delay)
		{
			s_destroys.Add((target, Time.Now + delay));
		}

		static void RunDestroys()
		{
			for (int pass = 0; pass < 100; pass++)
			{
				List<(Object target, double due)> due = s_destroys.FindAll(d => Time.Now >= d.due - 1e-9);
				if (due.Count == 0)
					return;
				s_destroys.RemoveAll(d => Time.Now >= d.due - 1e-9);
				foreach ((Object target, double due) d in due)
					Object.DestroyNow(d.target);
			}
		}
	}
}
