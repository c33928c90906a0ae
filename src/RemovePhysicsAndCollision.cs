/*
 * Waits timeUntilStatic seconds, then removes this object's collider and rigidbody and finally
 * this component, leaving a static, non-colliding object.
 */
using UnityEngine;
using System.Collections;

public class RemovePhysicsAndCollision : MonoBehaviour
{
    public float timeUntilStatic = 5f;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(timeUntilStatic);
        Rigidbody rbody = GetComponent<Rigidbody>();
        // Only the first Collider found on the object is removed.
        Collider c = GetComponent<Collider>();
        if(c)
        {
            Destroy(c);
        }
        if(rbody)
        {
            Destroy(rbody);
        }
        Destroy(this);
    }
}
