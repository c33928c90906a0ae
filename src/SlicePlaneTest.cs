/*
 * Pressing G slices the assigned voxel object with all cut planes in one call.
 */
using UnityEngine;

public class SlicePlaneTest : MonoBehaviour
{
    public VoxelSlicePlane[] cutPlanes;
    public VoxelObject voxelObject;

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.G))
        {
            voxelObject.SliceByPlane(cutPlanes);
        }
    }
}
