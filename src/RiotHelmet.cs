/*
 * Makes the enemy who wears this helmet react when a voxel weapon hits it, whether by collision or
 * by trigger. Both handlers need a Bodypart parent that is not severed, whose enemy is alive, and
 * a gap of more than 0.75 seconds since the last reaction. The first hit on an enemy who is not
 * yet fighting starts combat globally and for that enemy before the impact animation plays.
 */
using UnityEngine;

public class RiotHelmet : MonoBehaviour
{
    private const float MinTimeBetweenReactions = 0.75f;

    Bodypart bodypart;
    float lastReactionTime = 0;

    void Start()
    {
        // The Bodypart is searched on this object and its parents once at start; if none is found
        // the helmet never reacts.
        bodypart = GetComponentInParent<Bodypart>();
    }

    void OnCollisionEnter(Collision collisionInfo)
    {
        // The contact count check guards the read of the first contact point below.
        if(Time.time - lastReactionTime > MinTimeBetweenReactions && collisionInfo.gameObject.layer == LayerManager.VoxelWeaponLayer && bodypart && !bodypart.severed && bodypart.enemy && !bodypart.enemy.isDead && collisionInfo.contacts.Length > 0)
        {
            lastReactionTime = Time.time;
            ContactPoint contactPoint = collisionInfo.contacts[0];
            if(!bodypart.enemy.inCombat)
            {
                EntityManager.StartCombat();
                bodypart.enemy.StartCombat(0f, true);
            }
            // The impact is aimed at a point one unit out from the contact along its normal.
            bodypart.enemy.AnimateImpact(true, false, 0.4f, contactPoint.point + contactPoint.normal, 0f);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if(Time.time - lastReactionTime > MinTimeBetweenReactions && other.gameObject.layer == LayerManager.VoxelWeaponLayer && bodypart && !bodypart.severed && bodypart.enemy && !bodypart.enemy.isDead)
        {
            lastReactionTime = Time.time;
            if(!bodypart.enemy.inCombat)
            {
                EntityManager.StartCombat();
                bodypart.enemy.StartCombat(0f, true);
            }
            // Triggers give no contact point, so a random point one unit from the helmet is used
            // instead.
            bodypart.enemy.AnimateImpact(true, false, 0.4f, transform.position + Random.onUnitSphere, 0f);
        }
    }
}
