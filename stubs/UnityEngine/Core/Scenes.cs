// Stand-in for UnityEngine.SceneManagement (Unity is not here): scenes hold no content. The first scene is "Splash";
// sceneLoaded fires for it on the first frame, after the Awake/OnEnable of the objects made for it and before their
// Start, as in Unity. LoadScene happens at the end of the frame: the objects of the current scene are destroyed (those
// kept by DontDestroyOnLoad stay), the new scene becomes the active one, then sceneUnloaded and sceneLoaded fire.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal readonly int handle;

		internal Scene(int handle) { this.handle = handle; }

		public string name { get { string n; return SceneManager.s_names.TryGetValue(handle, out n) ? n : null; } }

		public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
		public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
		public override bool Equals(object other) { return other is Scene && ((Scene)other).handle == handle; }
		public override int GetHashCode() { return handle; }
	}

	public static class SceneManager
	{
		internal static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();
		static int s_nextHandle;
		static int s_active;
		static bool s_firstAnnounced;
		static string s_pending;
		internal static int DontDestroyOnLoadHandle;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;

		static SceneManager()
		{
			Reset();
		}

		internal static void Reset()
		{
			s_names.Clear();
			s_pending = null;
			s_firstAnnounced = false;
			sceneLoaded = null;
			sceneUnloaded = null;
			DontDestroyOnLoadHandle = AddScene("DontDestroyOnLoad");
			s_active = AddScene("Splash");
		}

		static int AddScene(string name)
		{
			s_names[++s_nextHandle] = name;
			return s_nextHandle;
		}

		public static Scene GetActiveScene() { return new Scene(s_active); }

		public static void LoadScene(string sceneName) { s_pending = sceneName; }

		// Called by Host at the start of the first frame.
		internal static void AnnounceFirstScene()
		{
			if (!s_firstAnnounced)
			{
				s_firstAnnounced = true;
				RaiseLoaded();
			}
		}

		// Called by Host at the end of a frame.
		internal static void ProcessPendingLoad()
		{
			if (s_pending == null)
				return;
			string name = s_pending;
			s_pending = null;
			Scene old = GetActiveScene();
			List<GameObject> roots = new List<GameObject>();
			foreach (Object o in Object.s_live.Values)
			{
				GameObject g = o as GameObject;
				if (g != null && g.transform.m_parent == null && g.m_sceneHandle != DontDestroyOnLoadHandle)
					roots.Add(g);
			}
			foreach (GameObject g in roots)
				Object.DestroyNow(g);
			s_active = AddScene(name);
			s_firstAnnounced = true;
			if (sceneUnloaded != null)
				foreach (UnityAction<Scene> handler in sceneUnloaded.GetInvocationList())
					Host.Guard(() => handler(old));
			RaiseLoaded();
		}

		static void RaiseLoaded()
		{
			if (sceneLoaded != null)
				foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
					Host.Guard(() => handler(GetActiveScene(), LoadSceneMode.Single));
		}
	}
}
