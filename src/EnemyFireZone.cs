/*
 * Trigger that sets an enemy on fire when one of its unsevered body parts enters. It only acts on
 * the host or in single player.
 */
using UnityEngine;


public class EnemyFireZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            Bodypart bp = other.GetComponentInParent<Bodypart>();
            if (bp && bp.enemy && !bp.severed)
            {
                bp.enemy.SetOnFire();
            }
        }
    }
}
