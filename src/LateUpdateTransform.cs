/*
 * Moves this object every late update by a fixed offset given in another transform's axes. It
 * pauses while the parent enemy is knocked down and removes itself when that enemy dies or the
 * reference is lost.
 */
using UnityEngine;

public class LateUpdateTransform : MonoBehaviour
{
    public Vector3 translate;
    public Transform translateRelative;

    private Enemy enemy;

    private void OnEnable()
    {
        enemy = GetComponentInParent<Enemy>();
    }

    private void LateUpdate()
    {
        if (translateRelative == null || (enemy && enemy.isDead))
        {
            Destroy(this);
        }
        else
        {
            if (!enemy || !enemy.IsKnockedDown)
            {
                // TransformVector applies the reference's rotation and scale to the offset before
                // the move is made in world space.
                transform.Translate(translateRelative.TransformVector(translate), Space.World);
            }
        }
    }
}
