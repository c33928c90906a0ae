/*
 * Watches the shower head's FixedJoint until it is gone, then sets headRemoved and moves the water
 * particles to where the head first sat, turned 180 degrees.
 */
using UnityEngine;
using System.Collections;

public class PrisonShower : MonoBehaviour {

	public bool headRemoved;
	private Transform showerHead;
	private Vector3 newPos;
	private Quaternion newRot;
	
	void Awake(){
		showerHead = transform.Find("ShowerHead");
		
		if( showerHead ){
			newPos = showerHead.position;
			newRot = showerHead.rotation;
		}
	}

	IEnumerator  Start () {
		yield return null;
		// With no ShowerHead child, headRemoved is set on the second frame.
		if( showerHead ){
			FixedJoint headJoint = showerHead.GetComponent<FixedJoint>();
			
			// The check interval is drawn once, between 0.2 and 0.3 seconds, and reused on every
			// check.
			WaitForSeconds wfs = new WaitForSeconds(Random.Range(0.2f, 0.3f));
			while( headJoint ){
				yield return wfs;
			}
		}
		
		headRemoved = true;

		Transform showerParticles = transform.Find("ShowerParticles");
		
		Transform waterParticles = showerParticles.Find("WaterParticles");
		
		waterParticles.position = newPos;
		waterParticles.rotation = newRot;
		waterParticles.Rotate(Vector3.up, 180);
	}
}
