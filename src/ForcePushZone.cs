/*
 * Each physics step, pushes every rigidbody touching this trigger along the zone's up axis.
 */
using UnityEngine;

public class ForcePushZone : MonoBehaviour 
{
	
	public float force=5;
	
	void OnTriggerStay ( Collider otherCollider ){
		Rigidbody otherRigidbody = otherCollider.attachedRigidbody;
		if( otherRigidbody ){
			otherRigidbody.AddForce( transform.up * force );
		}
	}
	
}
