/*
 * Trigger that flags any enemy whose collider enters it for a forced position reset.
 */
using UnityEngine;


public class EnemyResetZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        Enemy e = other.GetComponentInParent<Enemy>();
        if (e)
        {
            e.forcePositionReset = true;
        }
    }
}
