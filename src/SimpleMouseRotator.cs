using UnityEngine;

// The mouse look of the player's body and camera: while enabled, each frame it turns its transform from the rotation it
// started with by the look axes times the mouse sensitivity (up and down the other way when the controls are inverted),
// within its rotation range; a range of 360 degrees or more turns freely.
public class SimpleMouseRotator : MonoBehaviour
{
	// Degrees it may turn in all: x up and down, y left and right.
	public Vector2 rotationRange = new Vector2(140f, 360f);

	Quaternion originalRotation;
	float lookUp;
	float lookRight;

	void Start()
	{
		originalRotation = transform.localRotation;
	}

	void Update()
	{
		float up = InputSystem.GetAxis(InputSystem.ActionLookUpDown) * InputSystem.MouseSensitivity;
		if (InputSystem.ControlsInverted)
			up = -up;
		lookUp = Turn(lookUp, up, rotationRange.x);
		lookRight = Turn(lookRight, InputSystem.GetAxis(InputSystem.ActionLookLeftRight) * InputSystem.MouseSensitivity, rotationRange.y);
		transform.localRotation = originalRotation * Quaternion.Euler(-lookUp, lookRight, 0f);
	}

	static float Turn(float angle, float by, float range)
	{
		return range >= 360f ? Mathf.Repeat(angle + by, 360f) : Mathf.Clamp(angle + by, -range * 0.5f, range * 0.5f);
	}

	// Turning starts again from the rotation the transform has now (the player was set facing a new way).
	public void Reset()
	{
		originalRotation = transform.localRotation;
		lookUp = 0f;
		lookRight = 0f;
	}
}
