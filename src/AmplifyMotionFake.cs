/*
 * Keeps the object at its Awake position while remembering where it was moved, so CaptureMovement
 * must be called after each move.
 */
using UnityEngine;

public class AmplifyMotionFake : AmplifyMotionObjectBase {
	Vector3 prevPos;
	Vector3 movedPos;

	void Awake() {
		prevPos = transform.position;
	}

	public void CaptureMovement() {
		movedPos = transform.position;

		transform.position = prevPos;
	}


	/// <summary>
	/// The moved position is shown only to the base update, and the Awake position is restored
	/// right after.
	/// </summary>
	internal override void OnUpdateTransform( AmplifyMotionEffectBase inst, Camera camera, UnityEngine.Rendering.CommandBuffer updateCB, bool starting )
	{
		transform.position = movedPos;
		
		base.OnUpdateTransform(inst, camera, updateCB, starting);

		transform.position = prevPos;
	}
}
