/*
 * Turns particle collisions into blood splats, splat sounds and decals. For each collision event
 * reported by the particle system, a random roll against quality decides whether the event is
 * used, and a static timestamp shared by every instance limits splat sounds. Used events are then
 * routed the same way as contact blood: static level colliders get zone decals, voxel objects get
 * BloodCollide, and colliders with a PTTRDecalSystem get a decal in its parent system. Outside the
 * static case, the decal faces back along the particle's incoming direction and not along the
 * surface normal.
 */
using UnityEngine;
using System.Collections.Generic;

public class BloodCollision : MonoBehaviour
{
	public ParticleSystem part;
	/// <summary>
	/// Reused buffer that GetCollisionEvents fills each call; it begins with room for 16 events and
	/// grows if more arrive.
	/// </summary>
	public List<ParticleCollisionEvent> collisionEvents;
    public AudioClip[] splatSounds;
    public float splatVolume = 0.2f;
    const float TimeBetweenSplatSounds = 0.05f;
    /// <summary>
    /// Static, so all BloodCollision instances share one throttle and together play at most one
    /// splat every 0.05 seconds.
    /// </summary>
    private static float lastSplatSound = 0;

    /// <summary>
    /// Chance that each event is handled: 1 or more handles all of them, 0.5 handles about half,
    /// and 0 handles none.
    /// </summary>
    public float quality = 1f;

    private void OnEnable()
    {
        part = GetComponent<ParticleSystem>();
        collisionEvents = new List<ParticleCollisionEvent>(16);
    }

    void OnParticleCollision(GameObject other)
    {
        if(other != null && collisionEvents != null)
        {
            // The returned count is used as the bound, because the list may keep entries from
            // earlier calls.
            int numCollisionEvents = ParticlePhysicsExtensions.GetCollisionEvents(part, other, collisionEvents);
            int i = 0;
            while(i < numCollisionEvents)
            {
                if(quality >= 1f || Random.value < quality)
                {
                    // Events whose hit component is not a Collider are skipped.
                    Collider col = collisionEvents[i].colliderComponent as Collider;
                    if(col)
                    {
                        // Real time is used, so the throttle keeps working while Time.timeScale is
                        // changed.
                        if(Time.realtimeSinceStartup - lastSplatSound > TimeBetweenSplatSounds)
                        {
                            lastSplatSound = Time.realtimeSinceStartup;
                            JALVIRIOSoundManager.PlayOneShot(splatSounds[Random.Range(0, splatSounds.Length)], collisionEvents[i].intersection, null, splatVolume, 1f, 50f, 1f, false, JALVIRIOSoundManager.SoundType.Effect);
                        }

                        if(CacheManager.IsStaticLevelCollider(col))
                        {
                            BloodDecalsManager.CreateDecal(collisionEvents[i].intersection, collisionEvents[i].normal, col);
                        }
                        else
                        {
                            VoxelObject voxelObject = col.GetComponent<VoxelObject>();
                            if(voxelObject)
                            {
                                // The second point lies one unit back along the particle's path
                                // from the hit point.
                                voxelObject.BloodCollide(collisionEvents[i].intersection, collisionEvents[i].intersection - collisionEvents[i].velocity.normalized, 0.11f);
                            }
                            else
                            {
                                PTTRDecalSystem decalSystem = col.GetComponent<PTTRDecalSystem>();
                                if(decalSystem)
                                {
                                    decalSystem = decalSystem.ParentSystem;
                                    BloodDecalsManager.CreateDecalInSystem(decalSystem, collisionEvents[i].intersection, -collisionEvents[i].velocity.normalized, decalSystem.transform);
                                    // The continue bypasses the shared increment at the end of the
                                    // loop, so this path moves on to the next event exactly once.
                                    i++; // allow one decal per collider
                                    continue;
                                }
                                else
                                {
                                    BloodDecalsManager.CreateDecal(collisionEvents[i].intersection, -collisionEvents[i].velocity.normalized, col);
                                }
                            }
                        }
                    }
                }
                i++;
            }
        }
    }
}
