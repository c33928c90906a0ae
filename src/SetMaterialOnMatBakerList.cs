/*
 * Context-menu tool that sets the shared material of each object the texture baker will combine;
 * objects without a Renderer are skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class SetMaterialOnMatBakerList : MonoBehaviour
{
    public Material mat;
    public MB3_TextureBaker texBaker; //reference to texBaker

    [ContextMenu("Set Material")]
    void SetMaterial()
    {
        List<GameObject> g = texBaker.GetObjectsToCombine();
        for (int i = g.Count, j = 0; j < i; ++j)
        {
            Renderer gm = g[j].GetComponent<Renderer>();
            if (gm)
            {
                gm.sharedMaterial = mat; //reassign material
            }
        }
    }
}
