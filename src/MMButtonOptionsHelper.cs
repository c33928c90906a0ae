/*
 * Holds the settings MMButtonOptions reads: the transform to rotate, the axis, the candidate
 * angles and the highlight to trigger.
 */
using UnityEngine;

public class MMButtonOptionsHelper : MonoBehaviour {
	public Transform optionsButton;
	[System.NonSerialized]
	public Quaternion normalRotation;

	public MMButtonOptions.ButtonType buttonType;

	public Vector3 rotationAxis = Vector3.forward;
	public float[] rotationOptions = new float[] { -40, -20, 20, 40 };
}
