/*
 * Stays on a lunging enemy only while the lunge lasts. It removes itself when the lunge ends, or
 * when the enemy dies or is knocked down. Any collision outside the animating voxel layer stops
 * the lunge early.
 */
using UnityEngine;


public class EnemyAutoAttackMoveImpacter : MonoBehaviour
{
    public Rigidbody thisRigidbody;
    public Enemy enemy;

    private void LateUpdate()
    {
        if (enemy == null || enemy.isDead || !enemy.IsLunging || enemy.IsKnockedDown)
        {
            Destroy(this);
        }
    }

    private void OnCollisionEnter(Collision collisionInfo)
    {
        int layer = collisionInfo.gameObject.layer;
        if (layer != LayerManager.VoxelObjectAnimatingLayer)
        {
            enemy.StopLunging();
            Destroy(this);
        }
    }
}
