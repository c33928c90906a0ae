/*
 * Picks one random head material group and returns its face as the head material. The body comes
 * from the fixed override when one is assigned; otherwise it is a random non-voxel material from
 * that same group.
 */
using UnityEngine;


public class EnemyAppearance : ScriptableObject
{
    public Enemy.HeadMaterialGroup[] overrideHeadMaterial;
    public Material overrideBodyMaterial;
    public Material overrideBodyMaterialNonVoxel;
    public Enemy.ExtraObject[] forcedExtraObjects;

    public void GetRandomMaterials(out Material head, out Material body)
    {
        // Integer Random.Range excludes its upper bound, so any group can be chosen. The array
        // must not be empty.
        Enemy.HeadMaterialGroup a = overrideHeadMaterial[Random.Range(0, overrideHeadMaterial.Length)];
        head = a.face;

        if (overrideBodyMaterial)
        {
            body = overrideBodyMaterial;
        }
        else
        {
            body = a.randomBodyMaterials[Random.Range(0, a.randomBodyMaterials.Length)].nonVoxelMaterial;
        }
    }
}
