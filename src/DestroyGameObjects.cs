/*
 * In Awake, destroys each listed GameObject if this component is enabled, then removes itself.
 */
using UnityEngine;

public class DestroyGameObjects : MonoBehaviour
{
	public GameObject[] gameObjects;

	void Awake ()
	{
		// Awake runs even when the component is disabled, so the enabled flag decides.
		if (this.enabled) {
			int length = gameObjects.Length;
			for (int i = 0; i<length; i++) {
				Destroy (gameObjects [i]);
			}
		}
		this.enabled = false;
		Destroy (this);
	}

	void Start ()
	{
	
	}
}
