/*
 * Pushes door rigidbodies away from this trigger. They get a force of 50 on entering, then 2 on
 * every physics step while they stay. Both pushes are applied at the trigger's position, which
 * also adds torque.
 */
using UnityEngine;

public class DoorForceTrigger : MonoBehaviour
{
	private const float ForceEnter = 50f;
	private const float ForceStart = 2f;

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerManager.DoorLayer)
		{
			Rigidbody body = other.attachedRigidbody;
			if (body)
			{
				Vector3 forceDir = body.worldCenterOfMass - transform.position;
				// A centre of mass exactly at the trigger's position normalizes to zero, so no
				// push is applied.
				forceDir.Normalize();
				body.AddForceAtPosition(forceDir*ForceEnter,transform.position);
			}
		}
	}

	void OnTriggerStay(Collider other)
	{
		if (other.gameObject.layer == LayerManager.DoorLayer)
		{
			Rigidbody body = other.attachedRigidbody;
			if (body)
			{
				Vector3 forceDir = body.worldCenterOfMass - transform.position;
				forceDir.Normalize();
				body.AddForceAtPosition(forceDir*ForceStart,transform.position);
			}
		}
	}
}
