/*
 * Static helpers that detach, place and configure the main camera, reaching it through Camera.main
 * or through the player object found in the scene.
 */
using UnityEngine;

public class CameraManager
{
    public static Transform MainCameraTransform()
    {
        return Camera.main.transform;
    }

    public static void SeparateCameraFromPlayer()
    {
        if (EntityManager.MainPlayer)
        {
            EntityManager.MainPlayer.SeparateCameraAndHide();
        }
    }

    public static void SetCameraPosition(Transform copyTransform)
    {
        SetCameraPosition(copyTransform.position, copyTransform.rotation);
    }

    public static void SetCameraPosition(Vector3 position, Quaternion rotation)
    {
        Transform xform = Camera.main.transform;
        // Clearing the parent first makes the position and rotation below world-space values and
        // stops the camera following its previous parent.
        xform.parent = null;
        xform.position = position;
        xform.rotation = rotation;
    }

    public static void SetCameraPlanes(float nearClip, float farClip)
    {
        // If no player exists in the scene, the clip planes are left unchanged.
        PTTRPlayer player = MonoBehaviour.FindObjectOfType<PTTRPlayer>();

        if (player)
        {
            player.mainCamera.nearClipPlane = nearClip;
            player.mainCamera.farClipPlane = farClip;
        }
    }
}
