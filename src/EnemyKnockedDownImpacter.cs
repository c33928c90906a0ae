/*
 * Lets a fast-moving body knock down the enemies it hits. The rigidbody's squared speed is sampled
 * every LateUpdate and checked on collision; above a speed of 6, any struck enemy that is alive
 * and standing is knocked down.
 */
using UnityEngine;


public class EnemyKnockedDownImpacter : MonoBehaviour
{
    public Rigidbody thisRigidbody;
    public Enemy enemy;

    /// <summary>
    /// Squared speed from the last LateUpdate. Collisions use this stored value rather than the
    /// current velocity, unless the rigidbody has only just been fetched.
    /// </summary>
    private float sqrmag;

    /// <summary>
    /// Squared threshold of 36, so comparisons need no square root; the speed itself must exceed 6.
    /// </summary>
    private const float minVelocityForKnockdownSqr = 6 * 6;

    private void LateUpdate()
    {
        if (thisRigidbody)
        {
            sqrmag = thisRigidbody.velocity.sqrMagnitude;
        }
        // Removes itself once the enemy is gone or dead, but only while the object is on the
        // ignore-others layer.
        if (enemy == null || enemy.isDead)
        {
            if (gameObject.layer == LayerManager.VoxelObjectIgnoreOthersLayer)
            {
                Destroy(this);
            }
        }
    }

    private void OnCollisionEnter(Collision collisionInfo)
    {
        if (collisionInfo.contacts.Length > 0)
        {
            bool updatedVelocity = false;

            if (thisRigidbody == null)
            {
                thisRigidbody = GetComponent<Rigidbody>();
                updatedVelocity = true;
            }

            if (thisRigidbody)
            {
                if (updatedVelocity)
                {
                    sqrmag = thisRigidbody.velocity.sqrMagnitude;
                }
                if (sqrmag > minVelocityForKnockdownSqr)
                {
                    Rigidbody rb = collisionInfo.collider.attachedRigidbody;
                    if (rb)
                    {
                        Enemy e = collisionInfo.collider.attachedRigidbody.GetComponent<Enemy>();
                        if (e && !e.isDead && !e.IsKnockedDown)
                        {
                            // Knockdown force is ten times this body's current velocity, applied
                            // at the first contact point.
                            e.Knockdown(thisRigidbody.velocity*10, collisionInfo.contacts[0].point, false);
                        }
                    }
                }
            }
        }
    }
}
