/*
 * Removes every solid voxel that lies on the positive side of a plane. The component's own
 * transform serves as that plane, both for a Space-key test and for the editor gizmo.
 */
using UnityEngine;

public class VoxelSlicePlane : MonoBehaviour {

	public VoxelObject testVoxelObject;

	// Update is called once per frame
	void Update () 
	{
		if( Input.GetKeyDown( KeyCode.Space ) )
		{
			testVoxelObject.SliceByPlane( transform.up, transform.position );
		}
	}

	public static void SliceVoxelObject( VoxelObject voxelObject, Plane slicePlane )
	{
		for( int x = 0; x < voxelObject.width; x++ )
		{
			for( int y = 0; y < voxelObject.height; y++ )
			{
				for( int z = 0; z < voxelObject.depth; z++ )
				{
					// The index is flattened x-major: with depth 4 and heightTimesDepth 12, block
					// (1,2,3) maps to 12 + 8 + 3 = 23.
					int index = x * voxelObject.heightTimesDepth + (y * voxelObject.depth + z);
					if( voxelObject.blocks[ index ] > 0 )
					{
						Vector3 position = voxelObject.BlockToWorldPosition( x, y, z );
						// GetSide is true on the side the plane normal points toward, so that half
						// of the object is cleared.
						if( slicePlane.GetSide( position ) )
						{
							voxelObject.SetBlock( x, y, z, 0 );
						}
					}
				}
			}
		}
	}


	
	void OnDrawGizmos()
	{
		float range = 5;

		// Draws a thin 5 by 5 square in the local XZ plane, with a short line along local up that
		// marks the normal.
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = new Color( 1.0f, 0.1f, 0.0f, 0.2f );
		Gizmos.DrawCube( Vector3.zero, new Vector3( range, 0.001f, range ) );
		Gizmos.color = new Color( 1.0f, 0.1f, 0.0f, 0.5f );
		Gizmos.DrawWireCube( Vector3.zero, new Vector3( range, 0.001f, range ) );
		Gizmos.color = new Color( 1.0f, 0.75f, 0.5f, 0.5f );
		Gizmos.DrawLine( Vector3.zero, Vector3.up * 0.3f );
		Gizmos.DrawLine( Vector3.forward * -range * 0.5f, Vector3.forward * range * 0.5f );
		Gizmos.DrawLine( Vector3.right * -range * 0.5f, Vector3.right * range * 0.5f );

		Gizmos.matrix = Matrix4x4.identity;
	}
}
