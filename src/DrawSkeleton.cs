/*
 * Builds, once in Start, a single mesh holding one box for every block of the parent VoxelObject
 * whose type equals VoxelType_Bone, and renders it with EntityManager.SkeletonFlashMaterial. A
 * coroutine then destroys the GameObject after lifetime seconds. Until then, FixedUpdate applies
 * random impulse force and torque to the VoxelObject's Rigidbody at random intervals. OnDestroy
 * releases the mesh that Start created.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Draws a box mesh over the Skeleton blocks of the parent VoxelObject and jolts that VoxelObject until the part is destroyed.
/// </summary>
public class DrawSkeleton : MonoBehaviour
{

	/// <summary>
	/// Bounds in seconds for the random gap between shocks, used for the first shock in Start and
	/// after every shock in FixedUpdate.
	/// </summary>
	private const float ShockForceFreqMin = 0.02f;
	private const float ShockForceFreqMax = 0.1f;

	/// <summary>The time the part will take to dematerialize.</summary>
	public float lifetime = 2.3f;
	/// <summary> Physics force will be applied to the VoxelObject at random times, the strength is determined by this.</summary>
	public float shockForce = 7f;
	/// <summary> Physics torque will be applied to the VoxelObject at random times, the strength is determined by this.</summary>
	public float shockTorque = 80f;

	public Material material;

	float nextShockTime;
	Mesh newMesh;
	VoxelObject voxelObject;
	Rigidbody voxelObjectRigidbody;

	void Start()
	{
		voxelObject = this.GetComponentInParent<VoxelObject>();
		nextShockTime = Time.time + Random.Range(ShockForceFreqMin, ShockForceFreqMax);

		float blockSize = voxelObject.blockSize;
		Vector3 blockPosition = new Vector3();
		int heightTimesDepth = voxelObject.heightTimesDepth;
		float heightTimesDepthRecip = voxelObject.heightTimesDepthRecip;
		int depth = voxelObject.depth;
		float depthRecip = voxelObject.depthRecip;

		float xOffset = voxelObject.xOffset;
		float yOffset = voxelObject.yOffset;
		float zOffset = voxelObject.zOffset;

		var vertices = new List<Vector3>();
		var tris = new List<int>();

		var numBlocks = voxelObject.numBlocks;

		int currentTriIndex = 0;

		// Each bone block adds 8 vertices; currentTriIndex is the index of that block's first
		// vertex, so the 36 indices added below refer only to its own corners.
		for (int i = 0; i < numBlocks; i++)
		{
			if (voxelObject.blocks[i] == VoxelObject.VoxelType_Bone)
			{
				tris.Add(currentTriIndex);
				tris.Add(currentTriIndex + 1);
				tris.Add(currentTriIndex + 2);
				tris.Add(currentTriIndex);
				tris.Add(currentTriIndex + 2);
				tris.Add(currentTriIndex + 3);
				tris.Add(currentTriIndex + 4);
				tris.Add(currentTriIndex + 6);
				tris.Add(currentTriIndex + 5);
				tris.Add(currentTriIndex + 4);
				tris.Add(currentTriIndex + 7);
				tris.Add(currentTriIndex + 6);
				tris.Add(currentTriIndex + 3);
				tris.Add(currentTriIndex + 4);
				tris.Add(currentTriIndex);
				tris.Add(currentTriIndex + 3);
				tris.Add(currentTriIndex + 7);
				tris.Add(currentTriIndex + 4);
				tris.Add(currentTriIndex + 2);
				tris.Add(currentTriIndex + 1);
				tris.Add(currentTriIndex + 5);
				tris.Add(currentTriIndex + 2);
				tris.Add(currentTriIndex + 5);
				tris.Add(currentTriIndex + 6);
				tris.Add(currentTriIndex + 3);
				tris.Add(currentTriIndex + 6);
				tris.Add(currentTriIndex + 7);
				tris.Add(currentTriIndex + 3);
				tris.Add(currentTriIndex + 2);
				tris.Add(currentTriIndex + 6);
				tris.Add(currentTriIndex);
				tris.Add(currentTriIndex + 4);
				tris.Add(currentTriIndex + 5);
				tris.Add(currentTriIndex);
				tris.Add(currentTriIndex + 5);
				tris.Add(currentTriIndex + 1);

				// Decodes the flat index as i = x*heightTimesDepth + y*depth + z. Example with
				// heightTimesDepth 16, depth 4 and the recip fields holding 1/16 and 1/4: i = 37
				// gives x = 2, remainder 5, y = 1, z = 1.
				int colliderX = Mathf.FloorToInt(i * heightTimesDepthRecip);
                int colliderY = Mathf.FloorToInt((i - (colliderX * heightTimesDepth)) * depthRecip);
                int colliderZ = i - (colliderX * heightTimesDepth) - (colliderY * depth);

				// Corners 0 to 3 form the bottom square at the block's lowest y, stepping +x, then
				// +z, then -x. Corners 4 to 7 repeat that square one blockSize higher, so corner
				// k+4 sits directly above corner k, which the triangle indices above rely on.
				blockPosition.x = colliderX * blockSize + xOffset;
				blockPosition.y = colliderY * blockSize + yOffset;
				blockPosition.z = colliderZ * blockSize + zOffset;
				vertices.Add(blockPosition);
				blockPosition.x += blockSize;
				vertices.Add(blockPosition);
				blockPosition.z += blockSize;
				vertices.Add(blockPosition);
				blockPosition.x -= blockSize;
				vertices.Add(blockPosition);

				blockPosition.y += blockSize;
				blockPosition.z -= blockSize;
				vertices.Add(blockPosition);
				blockPosition.x += blockSize;
				vertices.Add(blockPosition);
				blockPosition.z += blockSize;
				vertices.Add(blockPosition);
				blockPosition.x -= blockSize;
				vertices.Add(blockPosition);

				currentTriIndex += 8;
			}
		}

		newMesh = new Mesh();
		newMesh.vertices = vertices.ToArray();
		newMesh.triangles = tris.ToArray();
		MeshFilter filter = gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
		MeshRenderer renderer = gameObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;

		// If the mesh cannot be attached, the object is destroyed at once and no timed removal is
		// started.
		if (filter != null && newMesh != null)
		{
			filter.sharedMesh = newMesh;
			renderer.sharedMaterial = EntityManager.SkeletonFlashMaterial;
			StartCoroutine(DestroyAfterTime(lifetime));
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void OnDestroy()
	{
		if (newMesh != null)
		{
			// A Mesh created in code is not freed along with its GameObject, so it is destroyed
			// here.
			DestroyImmediate(newMesh);
		}
	}

    void FixedUpdate()
    {
		// Shocks run only while shockForce is positive, so setting it to zero also stops the
		// torque.
		if (shockForce > 0f && voxelObject != null && nextShockTime < Time.time)
		{
			nextShockTime = Time.time + Random.Range(ShockForceFreqMin, ShockForceFreqMax);
			// The Rigidbody is looked up on the first shock and cached. If none is found, the
			// lookup repeats on each later shock.
			if(voxelObjectRigidbody == null)
			{
				voxelObjectRigidbody = voxelObject.GetComponent<Rigidbody>();
			}
			if (voxelObjectRigidbody != null)
			{
				// The push lands at a random point within one unit of the centre of mass, so it
				// adds spin on top of the explicit torque.
				voxelObjectRigidbody.AddForceAtPosition(Random.insideUnitSphere * shockForce, voxelObjectRigidbody.worldCenterOfMass + Random.insideUnitSphere, ForceMode.Impulse);
				voxelObjectRigidbody.AddTorque(Random.insideUnitSphere * shockTorque, ForceMode.Impulse);
			}
		}
        
    }

	/// <summary>Used for GameObject dematerialization after a certain amount of time has elapsed.</summary>
	/// <param name="time">Time to wait continue destruction of the GameObject in seconds.</param> 
	IEnumerator DestroyAfterTime(float time)
	{
		// Counts down by Time.deltaTime once per frame, so the wait follows the game's time scale.
		while (time > 0.0f)
		{
			time -= Time.deltaTime;
			yield return null;
		}

		Destroy(gameObject);
	}
}
