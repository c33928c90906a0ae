/*
 * Leaves blood where a body keeps touching other colliders, at most once per set distance
 * travelled. Each time the object has moved far enough, every contact of the current collision is
 * sent to one of three places: zone decal meshes through BloodDecalsManager for static level
 * colliders, BloodCollide on a VoxelObject, or the parent PTTRDecalSystem found on the other
 * collider. The spacing test compares squared distances, so the squared threshold is recomputed in
 * OnEnable from the public distance.
 */
using UnityEngine;

public class AddBloodOnCollisionStay : MonoBehaviour
{
	public float distanceBetweenDecals = 0.2f;
	/// <summary>
	/// Squared copy of distanceBetweenDecals so the per-contact check needs no square root; for 0.2
	/// it holds 0.04.
	/// </summary>
	float distanceBetweenDecalsSqr = 0.2f;
	Vector3 lastDecalPosition = new Vector3();
	
	private void OnEnable()
	{
		distanceBetweenDecalsSqr = distanceBetweenDecals * distanceBetweenDecals;
		// Resetting to the current position means no decal is made until the object has moved the
		// full spacing after being enabled.
		lastDecalPosition = transform.position;
	}
	
	private void OnCollisionStay(Collision collisionInfo)
	{
		// Unity still sends collision messages to disabled components, so this check stops them
		// from painting.
		if(!enabled)
			return;
		// With a spacing of 0.2 a move of 0.15 gives 0.0225 < 0.04 and is skipped, while a move of
		// 0.2 or more passes.
		if(Vector3.SqrMagnitude(lastDecalPosition - transform.position) < distanceBetweenDecalsSqr)
			return;
		// The position is stored before the contacts are handled, so one pass covers all contacts
		// and the next needs a fresh move.
		lastDecalPosition = transform.position;
		int numCollisions = collisionInfo.contacts.Length;
		for(int i = 0; i < numCollisions; i++)
		{
			Collider otherCol = collisionInfo.contacts[i].otherCollider;
			if(otherCol)
			{
				if(CacheManager.IsStaticLevelCollider(otherCol))
				{
					BloodDecalsManager.CreateDecal(collisionInfo.contacts[i].point, collisionInfo.contacts[i].normal, otherCol);
				}
				else
				{
					VoxelObject voxelObject = otherCol.GetComponent<VoxelObject>();
					if(voxelObject)
					{
						// The second point lies one unit back from the contact, against the
						// surface normal.
						voxelObject.BloodCollide(collisionInfo.contacts[i].point, collisionInfo.contacts[i].point - collisionInfo.contacts[i].normal, 0.11f);
					}
					else
					{
						PTTRDecalSystem decalSystem = otherCol.GetComponent<PTTRDecalSystem>();
						if(decalSystem)
						{
							// Decals go into the parent system, so the decal's transform comes
							// from that parent and not from the collider.
							decalSystem = decalSystem.ParentSystem;
							BloodDecalsManager.CreateDecalInSystem(decalSystem, collisionInfo.contacts[i].point, collisionInfo.contacts[i].normal, decalSystem.transform);
                            // This extra increment, together with the loop's own, skips the
                            // following contact.
                            i++; // allow one decal per collider
                        }
						else
						{
							BloodDecalsManager.CreateDecal(collisionInfo.contacts[i].point, collisionInfo.contacts[i].normal, otherCol);
						}
					}
				}
			}
		}
	}
}
