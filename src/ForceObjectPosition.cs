using UnityEngine;

public class ForceObjectPosition : MonoBehaviour {

	public Transform actAsChildOf;
	
	public Vector3 localPosition = new Vector3(0.0f, -1.62f, 0.0f);

	public Vector3 localRotation = new Vector3(270.0f, 0.0f, 0.0f);

	private Quaternion localRotationQ = Quaternion.Euler(270.0f, 0.0f, 0.0f);

	/// <summary>
	/// The Euler angles are converted only on enable and on inspector edits, so changing
	/// localRotation from script takes effect at the next enable.
	/// </summary>
	void OnEnable() {
		localRotationQ = Quaternion.Euler(localRotation);
	}

	void OnValidate() {
		localRotationQ = Quaternion.Euler(localRotation);
	}

	/// <summary>
	/// Applying the pose in both LateUpdate and FixedUpdate keeps it fixed after animation and
	/// after each physics step.
	/// </summary>
	void LateUpdate() {
		SetPosition();
	}

	void FixedUpdate() {
		SetPosition();
	}

	private void SetPosition() {
		if (!actAsChildOf) {//If we don't have an object to use as a parent
			transform.localPosition = localPosition;
			transform.localRotation = localRotationQ;
		}
		else {//Set the position and rotation as if the object were a child
			// TransformPoint also applies the parent's scale, as a real child would.
			transform.position = actAsChildOf.TransformPoint(localPosition);
			transform.rotation = actAsChildOf.rotation * localRotationQ;
		}
	}
}
