// Stand-in for RTEditor (runtime transform gizmos used by the level editor): plain components that keep the selection,
// the active gizmo type and the settings the game sets. No gizmo is drawn or dragged and no event is fired by itself.
// The two GameObjectExtensions helpers really work on the transform hierarchy.
using System.Collections.Generic;
using UnityEngine;

namespace RTEditor
{
	// Lazily found single instance of a component in the scene.
	public class MonoSingletonBase<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
				}
				return instance;
			}
		}
	}

	public class ObjectSelectionSettings
	{
		public bool CanMultiSelect { get; set; } = true;
	}

	// The set of objects picked in the editor.
	public class EditorObjectSelection : MonoSingletonBase<EditorObjectSelection>
	{
		private readonly HashSet<GameObject> selected = new HashSet<GameObject>();
		private readonly ObjectSelectionSettings settings = new ObjectSelectionSettings();

		public ObjectSelectionSettings ObjectSelectionSettings
		{
			get { return settings; }
		}

		public HashSet<GameObject> SelectedGameObjects
		{
			get { return selected; }
		}

		public int NumberOfSelectedObjects
		{
			get { return selected.Count; }
		}

		public void DeselectAllObjects()
		{
			selected.Clear();
		}

		public void SelectGameObjectCollection(List<GameObject> gameObjects)
		{
			for (int i = 0; i < gameObjects.Count; i++)
			{
				if (gameObjects[i] != null)
				{
					selected.Add(gameObjects[i]);
				}
			}
		}
	}

	public enum GizmoType
	{
		Translation,
		Rotation,
	}

	public class EditorGizmoSystem : MonoSingletonBase<EditorGizmoSystem>
	{
		public GizmoType ActiveGizmoType { get; internal set; }
	}

	// Undoable action that switches the active gizmo type.
	public class ActiveGizmoTypeChangeAction
	{
		private readonly GizmoType oldType;
		private readonly GizmoType newType;

		public ActiveGizmoTypeChangeAction(GizmoType oldType, GizmoType newType)
		{
			this.oldType = oldType;
			this.newType = newType;
		}

		public void Execute()
		{
			EditorGizmoSystem system = EditorGizmoSystem.Instance;
			if (system != null && oldType != newType)
			{
				system.ActiveGizmoType = newType;
			}
		}
	}

	public class EditorCameraBackground
	{
		public bool IsVisible { get; set; } = true;
	}

	public class EditorCamera : MonoBehaviour
	{
		private readonly EditorCameraBackground background = new EditorCameraBackground();

		public EditorCameraBackground Background
		{
			get { return background; }
		}
	}

	public class RotationGizmo : MonoBehaviour
	{
		public bool[] showAxes = { true, true, true };
	}

	public class TranslationGizmo : MonoBehaviour
	{
		// Would attach a newly placed object to the mouse drag; there is no dragging here.
		public void SnapObject(GameObject gameObject)
		{
		}
	}

	// Tells the editor's listeners that the selection changed; no listener is registered here.
	public class ObjectSelectionChangedMessage
	{
		public static void SendToInterestedListeners()
		{
		}
	}

	public static class GameObjectExtensions
	{
		// The objects of the collection that have no ancestor in the collection.
		public static List<GameObject> GetParentsFromObjectCollection(IEnumerable<GameObject> gameObjects)
		{
			HashSet<GameObject> set = new HashSet<GameObject>(gameObjects);
			List<GameObject> parents = new List<GameObject>();
			foreach (GameObject go in set)
			{
				if (go == null)
				{
					continue;
				}
				bool hasAncestor = false;
				for (Transform t = go.transform.parent; t != null && !hasAncestor; t = t.parent)
				{
					hasAncestor = set.Contains(t.gameObject);
				}
				if (!hasAncestor)
				{
					parents.Add(go);
				}
			}
			return parents;
		}

		// The object and every active object below it.
		public static List<GameObject> GetAllChildrenIncludingSelf(GameObject gameObject)
		{
			List<GameObject> result = new List<GameObject>();
			result.Add(gameObject);
			foreach (Transform t in gameObject.GetComponentsInChildren<Transform>())
			{
				if (t.gameObject != gameObject)
				{
					result.Add(t.gameObject);
				}
			}
			return result;
		}
	}
}
