/*
 * Each LateUpdate, moves the leg along offsetMax in local space, scaled by how far the camera
 * looks downward.
 */
using UnityEngine;

public class PlayerRightLeg : MonoBehaviour
{
    public Transform cameraTransform;
    public Vector3 offsetMax;

    void LateUpdate()
    {
        float downness = cameraTransform.forward.y;
        if (downness < 0)
        {
            transform.Translate(offsetMax * -downness, Space.Self);
        }
    }
}
