/*
 * Lets a non-enemy object hold one enemy body part. On trigger contact, in single player or on the
 * host, it sticks an unsevered enemy part that is not already stuck. It then spawns a minor wound
 * effect at the box collider's centre and reports the enemy to the parent damager. Disable turns
 * the collider off and releases the part, telling the damager.
 */
using UnityEngine;

public class EnemyStickTo : MonoBehaviour
{
	//component added to non-enemy objects, stickable to enemy bodypart
	private VoxelObject stuckBodypart;
	private Collider thisCollider;
	private Vector3 bloodPosition;
	private EnemyStickToDamager damager;
	
	void OnEnable()
	{
		damager = GetComponentInParent<EnemyStickToDamager>();
		thisCollider = GetComponent<Collider>();
		if (thisCollider is BoxCollider)
		{
			// For other collider types bloodPosition stays at the local origin.
			bloodPosition = ((BoxCollider)thisCollider).center;
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		// Only one part is held at a time; another can stick only after UnStickAll clears this
		// one.
		if (stuckBodypart == null && NetworkManager.IsSinglePlayerOrHost)
		{
			VoxelObject bodypart = other.GetComponentInParent<VoxelObject>();
			
			if (bodypart && !bodypart.stuck && bodypart.bodyPart && bodypart.bodyPart.enemy && !bodypart.bodyPart.severed)
			{
				Stick(bodypart);
				Vector3 bloodWorldPosition = transform.TransformPoint(bloodPosition);
				EntityManager.BluntWoundEffectMinor(transform,bloodWorldPosition,transform.forward,true);
				
				if (damager != null)
				{
					damager.EnemyStuck(bodypart.bodyPart.enemy,bloodWorldPosition);
				}
			}
		}
	}
	
	public void Stick(VoxelObject bodypart)
	{
		stuckBodypart = bodypart;
		stuckBodypart.Stick();
	}
	
	public void UnStickAll()
	{
		if (stuckBodypart)
		{
			stuckBodypart.UnStick();
			if (damager != null && stuckBodypart.bodyPart)
			{
				damager.EnemyUnstuck(stuckBodypart.bodyPart.enemy);
			}
		}
		stuckBodypart = null;
	}

	public void Enable()
	{
		thisCollider.enabled = true;
	}

	public void Disable()
	{
		thisCollider.enabled = false;
		UnStickAll();
	}
}
