/*
 * Disables and destroys itself as soon as it wakes, so any object carrying it is left without this
 * component.
 */
using UnityEngine;

public class BloodDecalsDynamicObject : MonoBehaviour
{
    void NextUVRectangleIndex()
    {
    }

    void Awake()
    {
        // Disabling before Destroy stops the component from running in the frame before the
        // deferred destroy takes effect.
        enabled = false;
        Destroy(this);
    }

    void Start()
    {
    }

    public void AddDecalProjector(Vector3 point, Vector3 normal, Collider otherCollider)
    {
    }
}
