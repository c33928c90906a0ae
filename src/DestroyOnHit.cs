/*
 * Reacts to its first collision by switching on linked objects, playing a sound, and then either
 * destroying its GameObject or turning it into a loose physics body. When a SyncDoDestroyParent
 * has been set, a destroy request with trySync true informs that parent first. The loose-body path
 * sets up a Rigidbody, throws it with a random force and spin, moves it to the Default layer and
 * detaches it from its parent.
 */
using UnityEngine;

public class DestroyOnHit : MonoBehaviour
{
	public bool destroyOnHit = true;
	public bool rigidbodyOnHit = false;
	public GameObject[] activateOnHit;
	public AudioClip playSoundOnHit;
	
	private SyncDoDestroyParent syncParent;
	
	private void OnEnable()
	{
		
	}
	
	private void OnCollisionEnter()
	{
		DoDestroy(true);
	}
	
	public void SetSyncParent(SyncDoDestroyParent newSyncParent)
	{
		syncParent = newSyncParent;
	}
	
	/// <summary>
	/// Passing false skips the parent notification and runs only the local effects.
	/// </summary>
	public void DoDestroy(bool trySync)
	{
		if(trySync && syncParent)
		{
			syncParent.ChildDestroyed(this);
		}
		
		// activateOnHit must be assigned, because its length is read without a null check.
		for(int i = 0; i < activateOnHit.Length; i++)
			{
				activateOnHit[i].SetActive(true);
			}
			
			if(playSoundOnHit)
			{
				JALVIRIOSoundManager.PlayOneShot(playSoundOnHit, transform.position, JALVIRIOSoundManager.SoundType.Effect);
			}
			
			// Destroy takes precedence: rigidbodyOnHit only applies when destroyOnHit is false.
			if(destroyOnHit)
			{
				Destroy(gameObject);
			}
		else if(rigidbodyOnHit)
		{
			Rigidbody rb = GetComponent<Rigidbody>();
			if(!rb)
			{
				rb = gameObject.AddComponent<Rigidbody>();
			}
			else
			{
				// An existing body is kept and only made non-kinematic, so its other settings stay
				// as they are.
				rb.isKinematic = false;
			}
			
			// The upward range of -10 to 100 mostly pushes the piece up, while x and z spread
			// evenly in both directions.
			rb.AddForce(new Vector3(Random.Range(-100f, 100f), Random.Range(-10f, 100f), Random.Range(-100f, 100f)));
			rb.AddTorque(new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f)));
			gameObject.layer = LayerMask.NameToLayer("Default");
			transform.parent = null;
			
			ImpactEffects impEffect = GetComponent<ImpactEffects>();
			if(impEffect)
			{
				impEffect.enabled = true;
			}
		}
	}
}
