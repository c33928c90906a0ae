/*
 * Builds one VoxelElement per configured Element: the element's asset reads its voxels onto the
 * given parent's GameObject, its offset, orientation and UV settings are copied on, and its meshes
 * are built. Instances are kept in elementInstances so that a rebuild destroys them first.
 */
using System;
using UnityEngine;

public class VoxelEnemy : MonoBehaviour
{
    /// <summary>
    /// Inspector-editable settings for one voxel part.
    /// </summary>
    [Serializable]
    public class Element
    {
        public VoxelAsset          voxelAsset;
        public Transform           parentTransform;
        public Vector3             offset = new Vector3();
        public bool                zUp;
        public bool                zUpTex;
        public VoxelElement.UVFixes uvFixes;
    }

    public Element[]      elements;
    /// <summary>
    /// Not serialized, so the instances are rebuilt at runtime rather than saved.
    /// </summary>
    [NonSerialized]
    public VoxelElement[] elementInstances;

    public void CreateElements()
    {
        DestroyElementInstances();


        int length = elements.Length;

        elementInstances = new VoxelElement[length];

        for(int i = 0; i < length; i++)
        {
            VoxelElement ve = elements[i].voxelAsset.ReadAndApplyVoxFile(elements[i].parentTransform.gameObject, elements[i].zUp, false);

            ve.SetBlockTypeInfo(elements[i].voxelAsset);
            ve.xOffset = elements[i].offset.x;
            ve.yOffset = elements[i].offset.y;
            ve.zOffset = elements[i].offset.z;
            ve.zUp = elements[i].zUp;
            ve.zUpTex = elements[i].zUpTex;
            ve.uvFixes = elements[i].uvFixes;
            // Meshes are built only after the offset, orientation and UV settings above are
            // applied.
            ve.CreateMeshes();

            elementInstances[i] = ve;
        }
    }

    public void DestroyElementInstances()
    {
        if(elementInstances != null)
        {
            int length = elementInstances.Length;
            for(int i = 0; i < length; i++)
            {
                // Unity's bool check skips entries that were already destroyed; only the component
                // is destroyed, not its GameObject.
                if(elementInstances[i])
                    Destroy(elementInstances[i]);
            }

            elementInstances = null;
        }
    }
}
