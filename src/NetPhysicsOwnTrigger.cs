// Ensure other player always owns the rigbody when you hit it.

using UnityEngine;
using System.Collections.Generic;

public class NetPhysicsOwnTrigger : MonoBehaviour 
{
	/// <summary>
	/// Rigidbodies whose ownership this trigger took, so exit only changes those; a body with
	/// several colliders can be added more than once, and each exit removes one entry.
	/// </summary>
	List<Rigidbody> rbodies = new List<Rigidbody>(80);

	void OnEnable()
	{
		// Outside multiplayer the trigger destroys its own GameObject.
		if (!NetworkManager.IsMultiplayer){
			Destroy(gameObject);
			enabled = false;
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (NetworkManager.IsMultiplayer) {
			Rigidbody rb = other.attachedRigidbody;
			if (rb) {
				JALVIRIOSyncRigidbody rbs = rb.GetComponent<JALVIRIOSyncRigidbody> ();
				if (rbs) {
					rbs.TakeOwnership (30);	
					rbodies.Add (rb);
				}
			}
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (NetworkManager.IsMultiplayer) {
			Rigidbody rb = other.attachedRigidbody;
			if (rb && rbodies.Contains (rb)) {
				JALVIRIOSyncRigidbody rbs = rb.GetComponent<JALVIRIOSyncRigidbody> ();
				if (rbs) {
					rbs.ChangeOwnTime (3);	
				}
				rbodies.Remove (rb);
			}
		}
	}
}
