/*
 * Scrolls the main texture of this object's renderer by scrollAmount per second, using a private
 * material copy so other objects sharing the material stay still. Without a Renderer it disables
 * itself.
 */
using UnityEngine;

public class TextureScroller : MonoBehaviour {
    public Vector2 scrollAmount;
    private Material materialInstance;

    void OnEnable()
    {
        var rend = GetComponent<Renderer>();
        if (rend)
        {
            materialInstance = new Material(rend.sharedMaterial);
            materialInstance.hideFlags = HideFlags.DontSave;
            rend.sharedMaterial = materialInstance;
        }
        else
        {
            enabled = false;
        }
    }

    void OnDestroy()
    {
        if (materialInstance)
        {
            DestroyImmediate(materialInstance);
            materialInstance = null;
        }
    }

    void LateUpdate()
    {
        if (materialInstance)
        {
            // Scaled by deltaTime so the scroll speed is per second, independent of frame rate.
            materialInstance.mainTextureOffset += scrollAmount * Time.deltaTime;
        }
    }
}
