/*
 * Groups paint materials by finish and finds a material's position in the combined all list.
 */
using UnityEngine;

public class LevelEditorPaintMaterials : MonoBehaviour
{
    public Material[] matte;
    public Material[] glossy;
    public Material[] textured;
    public Material[] bumped;

    [Header("Auto-Filled")]
    public Material[] all;
    public Texture2D[] icons;
    public int[] indicesAll;
    public int[] indicesMatte;
    public int[] indicesGlossy;
    public int[] indicesTextured;
    public int[] indicesBumped;
    
    /// <summary>
    /// Returns the first match; a material that is not found, or null, gives 0, the same as the
    /// first entry.
    /// </summary>
    public int FindMaterialIndex(Material material)
    {
        int index = 0;
        for (int i = 0; i < all.Length; ++i)
        {
            if (all[i] == material)
            {
                index = i;
                break;
            }
        }
        return index;
    }
}
