/*
 * Draws each listed VoxelObject's mesh every frame, at its transform and with its material on the
 * default layer, through Graphics.DrawMesh instead of a renderer component.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestEnemyVORenderer : MonoBehaviour
{
    public List<VoxelObject> voxelObjects = new List<VoxelObject>();

    /// <summary>
    /// Graphics.DrawMesh submits a mesh for the current frame only, so the calls must repeat every
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        int count = voxelObjects.Count;
        for(int i = 0; i < count; i++)
        {
            Graphics.DrawMesh(voxelObjects[i].VoxelMesh, voxelObjects[i].transform.localToWorldMatrix, voxelObjects[i].ObjectMaterial, LayerManager.DefaultLayer);
        }
    }
}
