/*
 * Opens a sliding door while any character is near and closes it when the last one leaves.
 * Rigidbodies are counted through trigger enter and exit, and the main player by squared distance
 * against the sphere collider's radius. The door opens when the count rises from zero and closes
 * when it returns to zero. OpenDoor and CloseDoor only set a pending state; Update plays the clip
 * and sound once no clip is playing.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlidingDoors : MonoBehaviour
{
	public enum State
	{
		Opening,
		Closing,
		Open,
		Closed
	}
	public State state = State.Closed;

	const string Animation_DoorOpen = "DoorOpen";
	const string Animation_DoorClose = "DoorClose";

	private Rigidbody mainPlayerRigidbody;
	private bool playerInRange;
	private List<Rigidbody> charactersInsideTrigger = new List<Rigidbody> ();

	private Vector3 triggerCenter = new Vector3 ();
	private float openDistanceSqr = 1;

	public JALVIRIOSoundSource openSound;
	public JALVIRIOSoundSource closeSound;
	Animation thisAnimation;

	void OnEnable ()
	{
		thisAnimation = GetComponentInChildren<Animation> ();
		thisAnimation.playAutomatically = false;
		// Poses the animation at the end of the clip matching the starting state, so the door
		// shows fully closed or open without playing.
		thisAnimation.Stop ();
		if (state == State.Closed) {
			thisAnimation [Animation_DoorClose].enabled = true;
			thisAnimation [Animation_DoorClose].weight = 1;
			thisAnimation [Animation_DoorClose].normalizedTime = 1;
		} else if (state == State.Open) {
			thisAnimation [Animation_DoorOpen].enabled = true;
			thisAnimation [Animation_DoorOpen].weight = 1;
			thisAnimation [Animation_DoorOpen].normalizedTime = 1;
		}

		var sphereCollider = GetComponent<SphereCollider> ();
		if (sphereCollider) {
			// Without a SphereCollider the threshold stays 1, a one-unit radius.
			openDistanceSqr = sphereCollider.radius * sphereCollider.radius;
			triggerCenter = transform.TransformPoint (sphereCollider.center);
		} else {
			triggerCenter = transform.position;
		}
	}

	void Start ()
	{
		if (EntityManager.MainPlayer) {
			mainPlayerRigidbody = EntityManager.MainPlayer.GetComponent<Rigidbody> ();
		}
	}

	void OnTriggerEnter (Collider other)
	{
		if (other.attachedRigidbody) {
			// A rigidbody with several colliders fires an enter for each; this check keeps one
			// entry per body.
			if (!charactersInsideTrigger.Contains (other.attachedRigidbody)) {
				AddRigidbodyInRange (other.attachedRigidbody);
			}
		}
	}

	void OnTriggerExit (Collider other)
	{
		if (other.attachedRigidbody) {
			RemoveRigidbodyInRange (other.attachedRigidbody);
		}
	}

	void Update ()
	{
		if (mainPlayerRigidbody != null) {
			var sqrDistance = Vector3.SqrMagnitude (mainPlayerRigidbody.position - this.transform.position);
			if (sqrDistance < openDistanceSqr && !playerInRange) {
				playerInRange = true;
				AddRigidbodyInRange (mainPlayerRigidbody);
			} else if (sqrDistance > openDistanceSqr && playerInRange) {
				playerInRange = false;
				RemoveRigidbodyInRange (mainPlayerRigidbody);
			}
		}

		// A pending request waits while a clip plays, and a newer request replaces one that has
		// not started.
		if (state == State.Opening && !thisAnimation.isPlaying) {
			DoOpenDoor ();
		} else if (state == State.Closing && !thisAnimation.isPlaying) {
			DoCloseDoor ();
		}
	}

	private void AddRigidbodyInRange(Rigidbody rbody)
	{
		charactersInsideTrigger.Add(rbody);

		if(charactersInsideTrigger.Count == 1)
		{
			OpenDoor();
		}
	}

	private void RemoveRigidbodyInRange(Rigidbody rbody)
	{
		charactersInsideTrigger.Remove(rbody);
		if(charactersInsideTrigger.Count == 0)
		{
			CloseDoor();
		}
	}

	public void OpenDoor ()
	{
		state = State.Opening;
	}

	public void CloseDoor ()
	{
		state = State.Closing;
	}

	void DoOpenDoor ()
	{
		thisAnimation.Play (Animation_DoorOpen);

		if (openSound) {
			openSound.Play ();
		}

		state = State.Open;
	}

	void DoCloseDoor ()
	{
		thisAnimation.Play (Animation_DoorClose);

		if (closeSound) {
			closeSound.Play ();
		}

		state = State.Closed;
	}
}
