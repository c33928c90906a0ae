/*
 * Static calls go through the most recently awakened instance to spawn a copy of the UI prefab or
 * to destroy the spawned copy.
 */
using UnityEngine;

public class GameplayUIFix : MonoBehaviour {

	public static GameplayUIFix Instance;

	public GameObject uiPrefab;
	public GameObject uiInstance;

	void Awake() {
		Instance = this;
	}

	public static void RemoveUI() {
		if (Instance.uiInstance) {
			Destroy(Instance.uiInstance);
		}
	}

	public static void AddUI() {
		Instance.uiInstance = Instantiate(Instance.uiPrefab) as GameObject;
	}
}
