/*
 * Replaces every material slot on every child MeshRenderer with one material, keeping each
 * renderer's slot count. Start does this only while the static DoSuperhot flag is true; otherwise
 * DoReplace must be called from elsewhere.
 */
using UnityEngine;

public class SuperhotMaterials : MonoBehaviour {

    public Material replaceWithMaterial;

    static bool DoSuperhot = false;

    // Use this for initialization
    void Start () {

        if(DoSuperhot)
            DoReplace();

    }

    public void DoReplace()
    {
        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
        for (int r = meshRenderers.Length, i = 0; i < r; i++)
        {
            // The getter returns an array copy, so the edited array has to be assigned back to
            // take effect.
            Material[] mats = meshRenderers[i].sharedMaterials;
            for (int j = 0; j < mats.Length; j++)
            {
                mats[j] = replaceWithMaterial;
            }
            meshRenderers[i].sharedMaterials = mats;
        }
    }
}
