/*
 * Holds a rigidbody part at its local position until a hard enough impact frees it. LateUpdate
 * pins the part every frame, while OnCollisionEnter compares the squared impact speed with the
 * squared breakForce. On a break the part is detached, gravity is turned off and the component
 * removes itself.
 */
using UnityEngine;

public class PhysicsJoint : MonoBehaviour
{
	public float breakForce = 10f;
	/// <summary>
	/// Recomputed in OnEnable; breakForce 10 gives 100.
	/// </summary>
	float breakForceSqr = 100f;
	
	Vector3 localPosition;
	Rigidbody thisRigidbody;
	
	// Use this for initialization
	void OnEnable ()
    {
		thisRigidbody = GetComponent<Rigidbody>();
		localPosition = transform.localPosition;
		breakForceSqr = breakForce * breakForce;
	}
	
	void OnCollisionEnter(Collision collision)
	{
		// With breakForce 10, a relative speed of 11 gives 121 > 100 and breaks, while a speed of
		// exactly 10 does not.
		if(collision.relativeVelocity.sqrMagnitude > breakForceSqr)
		{
			transform.parent = null;
			thisRigidbody.useGravity = false;
			// Disabling stops the LateUpdate pin at once, because Destroy only takes effect at the
			// end of the frame.
			enabled = false;
			Destroy(this);
		}
	}
	
	void LateUpdate()
	{
		if(enabled)
		{
			transform.localPosition = localPosition;
		}
	}
}
