/*
 * Disables this GameObject's camera for the given number of frames, then enables it again; without
 * a Camera nothing happens.
 */
using UnityEngine;
using System.Collections;

public class PTTRCamera : MonoBehaviour
{
	public void TemporaryCameraDisable(int numFrames = 3)
	{
		StartCoroutine(TemporaryCameraDisableRoutine(numFrames));
	}
	
	private IEnumerator TemporaryCameraDisableRoutine(int numFrames = 3)
	{
		Camera cam = GetComponent<Camera>();
		if (cam != null)
		{
			cam.enabled = false;
			for (int i = 0; i < numFrames; i++)
				yield return null;
			cam.enabled = true;
		}
	}
}
