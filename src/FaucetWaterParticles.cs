/*
 * On enable, tilts itself randomly by up to 10 degrees on two axes, then detaches from its parent.
 */
using UnityEngine;

public class FaucetWaterParticles : MonoBehaviour {
	void OnEnable(){
		transform.Rotate(Random.Range(-10f,10f),Random.Range(-10f,10f),0f,Space.Self);
		transform.parent = null;
	}
}
