/*
 * Keeps the moon a fixed distance from the camera, behind the way moonTransform faces, so it never
 * appears to get closer.
 */
using UnityEngine;

public class Moon : MonoBehaviour 
{
	public Transform moonTransform;
	public Transform playerCamera;
	public float distance = 100f;
	
	void LateUpdate()
	{
		transform.position = playerCamera.position - (moonTransform.forward*distance);
	}
}
