using UnityEngine;

/// <summary>
/// Builds a decal mesh from the triangles of other meshes that fall inside a
/// unit box, clipping triangles that cross the faces of the box.
/// </summary>
public class DecalMesh : MonoBehaviour
{
    // Indices of the box faces
    private const int FaceNX = 0;
    private const int FacePX = 1;
    private const int FaceNY = 2;
    private const int FacePY = 3;
    private const int FaceNZ = 4;
    private const int FacePZ = 5;
    private const int FaceNone = 6;

    // This might be a bit optimistic, but should support all practical cases I can think of regardless
    private const int MaxVertices = 64000;
    
    // Allows us to ignore triangles that face too far from the cube's local -Z
    public float allowedNormalAngle = 90f;

    public MeshFilter[] testMeshFilters;

    // Size of the vertex buffer arrays.  Grown by 1000 vertices when the
    // buffer arrays can no longer support the number of vertices encountered.
    private int currentVertexArrayLength = 1000;

    // Buffer storage for vertices belonging to new triangles on the mesh from
    // the decal.
    private Vector3[] vertices = new Vector3[1000];

    // The normals for the vertices in the 'vertices' array
    private Vector3[] normals = new Vector3[1000];

    // The tangents for the vertices in the 'vertices' array
    private Vector4[] tangents = new Vector4[1000];

    // Triangles that have been added to the mesh, all are assumed to be facing
    // the right way if they pass the local Z<0 normal test and are touching
    // vertices enclosed by the decal's local cube.
    private int[] triangles = new int[3000];

	// Whether the vertex arrays are at capacity
	private bool atCapacity;

	// The vertex count to be passed to the vertex arrays for meshing
    private int vertexCount = 0;

    // The number of triangles to pass to the GPU for rendering.
    private int triangleCount = 0;

    // ping pong between A and B if this is set to true to avoid updating while
    // rendering
    public bool doubleBuffer = true;

    // The current of the two meshes being used with the mesh filter for
    // rendering.
    private Mesh currentMesh;

    // One of the two meshes we're using for double buffering
    private Mesh meshA;

    // One of the two meshes we're using for double buffering
    private Mesh meshB;

    // The mesh filter the decal mesh is rendered with
    private MeshFilter thisMeshFilter;

    // Avoiding garbage allocations!
    private Vector3 v3 = new Vector3();

    // Avoiding garbage allocations!
    private Vector3 tangentXYZ = new Vector3();

    // Avoiding garbage allocations!
    private Vector3[] vLs = new Vector3[3];

    // Avoiding garbage allocations!
    private float[] times = new float[6];

    private void OnEnable()
    {
        // Requires a MeshFilter on this object. A mesh already on the filter is emptied and reused
        // as meshA; meshB is always created fresh.
        thisMeshFilter = GetComponent<MeshFilter>();
        meshA = thisMeshFilter.sharedMesh;
        if (meshA == null)
        {
            meshA = new Mesh();
            meshA.name = "TestDecalMesh";
        }
        else
        {
            meshA.Clear();
        }

        meshB = new Mesh();
        currentMesh = meshA;
    }

    void Update()
    {
    }

    /// <summary>
    /// Adds 1000 vertex slots and 3000 index slots. Lengths run 1000, 2000 ... 64000. The next step
    /// would exceed MaxVertices, so it sets atCapacity and fails, keeping the vertex count below
    /// the 65535 limit of 16-bit mesh indices.
    /// </summary>
    private bool GrowArrays()
    {
        int newVertexArrayLength = currentVertexArrayLength + 1000;
        if(newVertexArrayLength > MaxVertices)
        {
            atCapacity = true;
            return false;
        }

        int newTriangleArrayLength = triangles.Length + 3000;

        System.Array.Resize(ref vertices, newVertexArrayLength);
        System.Array.Resize(ref normals, newVertexArrayLength);
        System.Array.Resize(ref tangents, newVertexArrayLength);
        System.Array.Resize(ref triangles, newTriangleArrayLength);
        currentVertexArrayLength = newVertexArrayLength;

        return true;
    }

    [ContextMenu("Clear Decal")]
    private void ClearMesh()
    {
        // Only the buffers are reset; the meshes keep their geometry until the next CreateDecal
        // uploads. Without this, every call appends to what earlier calls built.
        vertexCount = 0;
        triangleCount = 0;
        atCapacity = false;
        currentVertexArrayLength = 1000;
        vertices = new Vector3[1000];
        normals = new Vector3[1000];
        tangents = new Vector4[1000];
        triangles = new int[3000];
    }

    [ContextMenu("Create Decal")]
    private void CreateDecal()
    {
        if (testMeshFilters == null || testMeshFilters.Length == 0)
        {
            return;
        }

        for (int i = 0; i < testMeshFilters.Length; i++)
        {
            // Each filter appends to the same buffers, and the mesh is re-uploaded after each one.
            // The box is this object's own position, rotation and local scale.
            CreateDecal(
                testMeshFilters[i].transform,
                transform.position,
                transform.rotation,
                transform.localScale);
        }
    }

    public void CreateDecal(
		Transform        otherObject,
		Vector3          position,
		Quaternion       rotation,
		Vector3          size)
    {
        // atCapacity stays set until ClearMesh, so once the cap is hit every call returns before
        // touching the meshes.
        if(atCapacity)
        {
            return;
		}

		// TRS builds the box-to-world matrix from the decal pose, so its inverse takes world
		// points into the box. The decal covers x and y in [-0.5, 0.5] and z in [0, 1].
		Matrix4x4 worldToNewSpace = Matrix4x4.TRS(position, rotation, size);
        Matrix4x4 newToWorldSpace = worldToNewSpace.inverse;
        Matrix4x4 thisObjectWorldToTransformedLocalSpace = transform.worldToLocalMatrix;
        // Maps box space straight into this object's local space. Every emitted vertex goes
        // through it so the mesh can sit on this object's filter.
        Matrix4x4 newToThisObjectTransformedLocalSpace = thisObjectWorldToTransformedLocalSpace * worldToNewSpace;

        // It only makes sense to render the decal triangles that face us, so
        // there's no point in considering something pointing towards +Z in the
        // new space
        Vector3 newSpaceNegativeZDirection = -Vector3.forward;
        float angleThreshold = allowedNormalAngle * Mathf.Deg2Rad;

        // Get a Mesh to poke at
        Mesh mesh = null;
        MeshFilter otherObjectMeshFilter = otherObject.GetComponent<MeshFilter>();
        if(otherObjectMeshFilter != null)
        {
            mesh = otherObjectMeshFilter.sharedMesh;
        }
        
        // A collider's mesh is used only when there is no filter or the filter has no mesh.
        if(mesh == null)
        {
            MeshCollider otherObjectMeshCollider = otherObject.GetComponent<MeshCollider>();
            if (otherObjectMeshCollider != null)
            {
                mesh = otherObjectMeshCollider.sharedMesh;
            }
        }

        if (mesh == null)
        {
            return;
        }

        Vector3[] testMeshVertices = mesh.vertices;
        Vector3[] testMeshNormals = mesh.normals;
        Vector4[] testMeshTangents = mesh.tangents;
        int[] testMeshTriangles = mesh.triangles;
        int testMeshTriangleCount = testMeshTriangles.Length;

        Matrix4x4 otherMeshLocalToTransformedWorldSpace = otherObject.localToWorldMatrix;

        // Each pass adds at most four vertices and six indices, which is the room the capacity
        // check below reserves. The triangle buffer keeps three index slots per vertex slot, so it
        // never fills before the vertex buffers do.
        for (int i = 0; i < testMeshTriangleCount; i += 3)
        {
            // Ensure that we have enough space for new
            // triangles we want to add for this pass.
            if (vertexCount + 4 >= currentVertexArrayLength)
            {
                // When growth fails, the loop stops and the triangles gathered so far are still
                // uploaded below.
                if(GrowArrays() == false)
                {
                    break;
                }
            }

            // check normals to see if it is facing us or not
            // transform normal to new space, is z direction towards camera?
            //   if not, ignore it.
            // Test for vertex inside the cube

            // Cache triangle vertices as local variables for speed (and style)
            Vector3 vert0 = testMeshVertices[testMeshTriangles[i]];
            Vector3 vert1 = testMeshVertices[testMeshTriangles[i + 1]];
            Vector3 vert2 = testMeshVertices[testMeshTriangles[i + 2]];
            
            // Again, normals, tangents, and binormals are used to apply lighting
            // to triangles, so only the direction and not the distance matter
            Vector3 sourceNormal = testMeshNormals.Length > 0 ? testMeshNormals[testMeshTriangles[i]] : Vector3.Cross(vert1 - vert0, vert2 - vert0);
            // Only the first corner's normal stands for the whole triangle. Without mesh normals,
            // the face normal from the first two edges is used. Normalizing after both transforms
            // makes the dot product below a cosine.
            Vector3 testMeshVertexLocalNormal = newToWorldSpace.MultiplyVector(otherMeshLocalToTransformedWorldSpace.MultiplyVector(sourceNormal)).normalized;

            // The angle from arccos(dot(normal, -z)) needs to be less than
            // the allowed angle for this face of the cube to be rendered.
            float dotNormalDirection = Vector3.Dot(testMeshVertexLocalNormal, newSpaceNegativeZDirection);
            // With the default 90 degrees, a triangle is kept when its normal has no +Z part in
            // box space. (0,0,-1) gives acos(1) = 0 and (1,0,0) gives exactly 90 degrees, so both
            // are kept; (0,0,1) gives 180 and is skipped.
            if (Mathf.Acos(dotNormalDirection) > angleThreshold)
            {
                // The whole triangle is pointing this way out of bounds, it
                // can't possibly enter the cube box.
                continue;
            }

            // Transform from the Decal local space to the mesh local space.
            // This is only so the arrays of triangles and vertices match
            // what it would be were it attached to the creation mesh.
            testMeshVertexLocalNormal = newToThisObjectTransformedLocalSpace.MultiplyVector(testMeshVertexLocalNormal);

            Vector3 edgeDirection = (vert1 - vert0).normalized;
            // Uses the first corner's tangent, or the first edge direction with w = 1 when the
            // mesh has none. It goes from the source's local space to this object's local space
            // through world space, not through the box.
            Vector4 testMeshLocalTangent = testMeshTangents.Length > 0 ? testMeshTangents[testMeshTriangles[i]] : new Vector4(edgeDirection.x, edgeDirection.y, edgeDirection.z, 1f);
            tangentXYZ.x = testMeshLocalTangent.x;
            tangentXYZ.y = testMeshLocalTangent.y;
            tangentXYZ.z = testMeshLocalTangent.z;
            tangentXYZ = thisObjectWorldToTransformedLocalSpace.MultiplyVector(otherMeshLocalToTransformedWorldSpace.MultiplyVector(tangentXYZ));
            testMeshLocalTangent.x = tangentXYZ.x;
            testMeshLocalTangent.y = tangentXYZ.y;
            testMeshLocalTangent.z = tangentXYZ.z;

            // Transform from the creator space to the Decal local space
            // using the world coordinates as an intermediate step.
            vert0 = otherMeshLocalToTransformedWorldSpace.MultiplyPoint(vert0);
            vert1 = otherMeshLocalToTransformedWorldSpace.MultiplyPoint(vert1);
            vert2 = otherMeshLocalToTransformedWorldSpace.MultiplyPoint(vert2);

            // These box-space positions feed the bounds tests and the clipping. vLs is overwritten
            // in place when outside corners are pulled onto the box.
            vLs[0] = newToWorldSpace.MultiplyPoint(vert0);
            vLs[1] = newToWorldSpace.MultiplyPoint(vert1);
            vLs[2] = newToWorldSpace.MultiplyPoint(vert2);

            // The bounds are inclusive, so a corner lying on a face counts as inside.
            bool isVert0InBounds = vLs[0].x >= -0.5f && vLs[0].x <= 0.5f
                                && vLs[0].y >= -0.5f && vLs[0].y <= 0.5f
                                && vLs[0].z >= -0.0f && vLs[0].z <= 1.0f;

            bool isVert1InBounds = vLs[1].x >= -0.5f && vLs[1].x <= 0.5f
                                && vLs[1].y >= -0.5f && vLs[1].y <= 0.5f
                                && vLs[1].z >= -0.0f && vLs[1].z <= 1.0f;

            bool isVert2InBounds = vLs[2].x >= -0.5f && vLs[2].x <= 0.5f
                                && vLs[2].y >= -0.5f && vLs[2].y <= 0.5f
                                && vLs[2].z >= -0.0f && vLs[2].z <= 1.0f;

            // Possible outcomes:
            //   - 0 vertices within: the triangle is discarded
            //   - All vertices within: the triangle is added as-is
            //   - 1 vertex within: the other two are moved onto the box faces,
            //     adding a fourth vertex where they hit different faces
            //   - 2 vertices within: the triangle is clipped into a quad
            if (!isVert0InBounds && !isVert1InBounds && !isVert2InBounds)
            {
                continue;
            }

            if (isVert0InBounds && isVert1InBounds && isVert2InBounds)
            {
                // Three vertices, same directional normal.
                //
                // Normals, tangents, and binormals are used to color and
                // apply shininess to surface geometry.  They are directions
                // from the vertex, so since no vertices are being moved
                // or created they can be copied directly.
                Vector3 testMeshVert1LocalNormal = testMeshVertexLocalNormal;
                Vector3 testMeshVert2LocalNormal = testMeshVertexLocalNormal;

                vertices[vertexCount]     = newToThisObjectTransformedLocalSpace.MultiplyPoint(vLs[0]);
                vertices[vertexCount + 1] = newToThisObjectTransformedLocalSpace.MultiplyPoint(vLs[1]);
                vertices[vertexCount + 2] = newToThisObjectTransformedLocalSpace.MultiplyPoint(vLs[2]);
                normals[vertexCount]      = testMeshVertexLocalNormal;
                normals[vertexCount + 1]  = testMeshVert1LocalNormal;
                normals[vertexCount + 2]  = testMeshVert2LocalNormal;
                tangents[vertexCount]     = testMeshLocalTangent;
                tangents[vertexCount + 1] = testMeshLocalTangent;
                tangents[vertexCount + 2] = testMeshLocalTangent;
                triangles[triangleCount]     = vertexCount;
                triangles[triangleCount + 1] = vertexCount + 1;
                triangles[triangleCount + 2] = vertexCount + 2;

                triangleCount += 3;
                vertexCount += 3;
            }
            else
            {
                int numInBounds = (isVert0InBounds ? 1 : 0)
                                + (isVert1InBounds ? 1 : 0)
                                + (isVert2InBounds ? 1 : 0);
                
                if(numInBounds == 1)
                {
                    int inBoundsIndex = isVert0InBounds ? 0 : isVert1InBounds ? 1 : 2;
                    
                    int outOfBoundsIndex1 = 0;
                    int outOfBoundsIndex2 = 0;

                    if (isVert0InBounds)
                    {
                        outOfBoundsIndex1 = 1;
                        outOfBoundsIndex2 = 2;
                    }
                    else if (isVert1InBounds)
                    {
                        outOfBoundsIndex1 = 0;
                        outOfBoundsIndex2 = 2;
                    }
                    else if (isVert2InBounds)
                    {
                        outOfBoundsIndex1 = 0;
                        outOfBoundsIndex2 = 1;
                    }

                    // Find ray directions to intersection and move the points to
                    // their shared intersection lines
                    Vector3 v1dir = vLs[outOfBoundsIndex1] - vLs[inBoundsIndex];
                    // An outside corner never shares the inside corner's position, so this
                    // magnitude is non-zero. The directions are unit length, so the times from
                    // IntersectRayKnown are distances in box units.
                    float v1directionMagnitude = v1dir.magnitude;
                    float v1distRecip = 1.0f / v1directionMagnitude;
                    v1dir *= v1distRecip;
                    Vector3 v2dir = vLs[outOfBoundsIndex2] - vLs[inBoundsIndex];
                    float v2directionMagnitude = v2dir.magnitude;
                    float v2distRecip = 1.0f / v2directionMagnitude;
                    v2dir *= v2distRecip;

                    int face1;
                    int face2;
                    
                    float dist1 = IntersectRayKnown(vLs[inBoundsIndex], v1dir, out face1);
                    float dist2 = IntersectRayKnown(vLs[inBoundsIndex], v2dir, out face2);

                    // Each outside corner is pulled back along its edge to where the edge leaves
                    // the box. This leaves a smaller triangle with the same corner order.
                    vLs[outOfBoundsIndex1] = vLs[inBoundsIndex] + v1dir * dist1;
                    vLs[outOfBoundsIndex2] = vLs[inBoundsIndex] + v2dir * dist2;

                    Vector3 testMeshVert0LocalNormal = testMeshVertexLocalNormal;
                    Vector3 testMeshVert1LocalNormal = testMeshVertexLocalNormal;
                    Vector3 testMeshVert2LocalNormal = testMeshVertexLocalNormal;

                    vertices[vertexCount]     = newToThisObjectTransformedLocalSpace.MultiplyPoint(vLs[0]);
                    vertices[vertexCount + 1] = newToThisObjectTransformedLocalSpace.MultiplyPoint(vLs[1]);
                    vertices[vertexCount + 2] = newToThisObjectTransformedLocalSpace.MultiplyPoint(vLs[2]);
                    normals[vertexCount]      = testMeshVert0LocalNormal;
                    normals[vertexCount + 1]  = testMeshVert1LocalNormal;
                    normals[vertexCount + 2]  = testMeshVert2LocalNormal;
                    tangents[vertexCount]     = testMeshLocalTangent;
                    tangents[vertexCount + 1] = testMeshLocalTangent;
                    tangents[vertexCount + 2] = testMeshLocalTangent;
                    triangles[triangleCount]     = vertexCount;
                    triangles[triangleCount + 1] = vertexCount + 1;
                    triangles[triangleCount + 2] = vertexCount + 2;

                    triangleCount += 3;

                    // If the two intersections lie on different faces, a
                    // fourth vertex is added where those faces meet.
                    if (face1 != face2)
                    {
                        // The added vertex takes face1's coordinate on face1's axis and face2's
                        // coordinate on face2's axis, and averages the third. Hits (0.5, 0.2, 0.4)
                        // on +X and (0.1, 0.5, 0.6) on +Y give (0.5, 0.5, 0.5), on the edge where
                        // the two faces meet.
                        Vector3 createdNormal = testMeshVertexLocalNormal;
                        v3.x = (face1 == FaceNX || face1 == FacePX) ?
                                 vLs[outOfBoundsIndex1].x :
                               (face2 == FaceNX || face2 == FacePX) ?
                                 vLs[outOfBoundsIndex2].x :
                                 vLs[outOfBoundsIndex1].x * 0.5f + vLs[outOfBoundsIndex2].x * 0.5f;
                        v3.y = (face1 == FaceNY || face1 == FacePY) ?
                                 vLs[outOfBoundsIndex1].y :
                               (face2 == FaceNY || face2 == FacePY) ?
                                 vLs[outOfBoundsIndex2].y :
                                 vLs[outOfBoundsIndex1].y * 0.5f + vLs[outOfBoundsIndex2].y * 0.5f;
                        v3.z = (face1 == FaceNZ || face1 == FacePZ) ?
                                 vLs[outOfBoundsIndex1].z :
                               (face2 == FaceNZ || face2 == FacePZ) ?
                                 vLs[outOfBoundsIndex2].z :
                                 vLs[outOfBoundsIndex1].z * 0.5f + vLs[outOfBoundsIndex2].z * 0.5f;

                        vertices[vertexCount + 3] = newToThisObjectTransformedLocalSpace.MultiplyPoint(v3);
                        normals[vertexCount + 3] = createdNormal;
                        tangents[vertexCount + 3] = testMeshLocalTangent;

                        // This order keeps the extra triangle wound like the source: (out1, new,
                        // out2) when corner 0 or 2 is inside, and (new, out1, out2) when corner 1
                        // is.
                        if (isVert1InBounds == false)
                        {
                            triangles[triangleCount]     = vertexCount + outOfBoundsIndex1;
                            triangles[triangleCount + 1] = vertexCount + 3;
                            triangles[triangleCount + 2] = vertexCount + outOfBoundsIndex2;
                        }
                        else
                        {
                            triangles[triangleCount] = vertexCount + 3;
                            triangles[triangleCount + 1] = vertexCount + outOfBoundsIndex1;
                            triangles[triangleCount + 2] = vertexCount + outOfBoundsIndex2;
                        }

                        triangleCount += 3;
                        // The extra vertex sits in slot +3, after the three written above, which
                        // the += 3 below accounts for.
                        vertexCount += 1;
                    }

                    vertexCount += 3;
                }
                else if (numInBounds == 2)
                {
                    // Two vertices in bounds, clip the triangle into a quad
                    int outOfBoundsIndex = isVert1InBounds && isVert2InBounds ? 0 : isVert0InBounds && isVert2InBounds ? 1 : 2;

                    // inBoundsIndex1 ends as the lower inside index and inBoundsIndex2 as the
                    // higher. The default 1 is right whenever corner 0 or 2 is the one outside.
                    int inBoundsIndex1 = 1;
                    int inBoundsIndex2 = 1;

                    if (isVert0InBounds)
                    {
                        inBoundsIndex1 = 0;
                    }

                    if (isVert2InBounds)
                    {
                        inBoundsIndex2 = 2;
                    }

                    Vector3 v1dir = vLs[outOfBoundsIndex] - vLs[inBoundsIndex1];
                    float v1directionMagnitude = v1dir.magnitude;
                    float v1distRecip = 1.0f / v1directionMagnitude;
                    v1dir *= v1distRecip;
                    Vector3 v2dir = vLs[outOfBoundsIndex] - vLs[inBoundsIndex2];
                    float v2directionMagnitude = v2dir.magnitude;
                    float v2distRecip = 1.0f / v2directionMagnitude;
                    v2dir *= v2distRecip;
                    
                    int face1;
                    int face2;

                    // Both rays aim at the same outside corner, so vLsT1 and vLsT2 are where its
                    // two edges leave the box.
                    float dist1 = IntersectRayKnown(vLs[inBoundsIndex1], v1dir, out face1);
                    float dist2 = IntersectRayKnown(vLs[inBoundsIndex2], v2dir, out face2);

                    // Find ray directions to intersection and move the points to
                    // their shared intersection lines
                    Vector3 vLsT1 = vLs[inBoundsIndex1] + v1dir * dist1;
                    Vector3 vLsT2 = vLs[inBoundsIndex2] + v2dir * dist2;

                    Vector3 testMeshVert1LocalNormal = testMeshVertexLocalNormal;
                    Vector3 testMeshVert2LocalNormal = testMeshVertexLocalNormal;
                    Vector3 testMeshVert3LocalNormal = testMeshVertexLocalNormal;

                    // Layout: +0 and +3 are the inside corners, and +1 and +2 are the clip points
                    // on their edges toward the outside corner.
                    vertices[vertexCount] = newToThisObjectTransformedLocalSpace.MultiplyPoint(vLs[inBoundsIndex1]);
                    vertices[vertexCount + 1] = newToThisObjectTransformedLocalSpace.MultiplyPoint(vLsT1);
                    vertices[vertexCount + 2] = newToThisObjectTransformedLocalSpace.MultiplyPoint(vLsT2);
                    vertices[vertexCount + 3] = newToThisObjectTransformedLocalSpace.MultiplyPoint(vLs[inBoundsIndex2]);

                    normals[vertexCount] = testMeshVertexLocalNormal;
                    normals[vertexCount + 1] = testMeshVert1LocalNormal;
                    normals[vertexCount + 2] = testMeshVert2LocalNormal;
                    normals[vertexCount + 3] = testMeshVert3LocalNormal;

                    tangents[vertexCount] = testMeshLocalTangent;
                    tangents[vertexCount + 1] = testMeshLocalTangent;
                    tangents[vertexCount + 2] = testMeshLocalTangent;
                    tangents[vertexCount + 3] = testMeshLocalTangent;
                    
                    // The two branches cover all three outside positions. They split the quad into
                    // (in1, in2, T1) and (in2, T2, T1), or into (in1, T1, in2) and (in2, T1, T2)
                    // when corner 1 is outside, keeping the source winding in each case.
                    if (outOfBoundsIndex == 2 && inBoundsIndex1 == 0 && inBoundsIndex2 == 1 ||
                        outOfBoundsIndex == 0 && inBoundsIndex1 == 1 && inBoundsIndex2 == 2)
                    {
                        triangles[triangleCount] = vertexCount;
                        triangles[triangleCount + 1] = vertexCount + 3;
                        triangles[triangleCount + 2] = vertexCount + 1;
                        triangles[triangleCount + 3] = vertexCount + 3;
                        triangles[triangleCount + 4] = vertexCount + 2;
                        triangles[triangleCount + 5] = vertexCount + 1;
                    }
                    else if (outOfBoundsIndex == 1 && inBoundsIndex1 == 0 && inBoundsIndex2 == 2)
                    {
                        triangles[triangleCount] = vertexCount;
                        triangles[triangleCount + 1] = vertexCount + 1;
                        triangles[triangleCount + 2] = vertexCount + 3;
                        triangles[triangleCount + 3] = vertexCount + 3;
                        triangles[triangleCount + 4] = vertexCount + 1;
                        triangles[triangleCount + 5] = vertexCount + 2;
                    }

                    triangleCount += 6;
                    vertexCount += 4;
                }
            }
        }

        // Clearing first drops the old triangles, so assigning new vertices is not checked against
        // indices from the previous data.
        currentMesh.Clear();
        currentMesh.vertices = vertices;
        currentMesh.normals = normals;
        currentMesh.tangents = tangents;
        currentMesh.triangles = triangles;

        thisMeshFilter.sharedMesh = currentMesh;

        // After this mesh is shown, the next call writes into the other one, so the shown mesh is
        // never rebuilt in place while double buffering is on.
        if (doubleBuffer)
        {
            if (currentMesh == meshA)
            {
                currentMesh = meshB;
            }
            else
            {
                currentMesh = meshA;
            }
        }
    }

    /// <summary>
    /// We know here that the ray starts inside the cube, so of the
    /// intersection times with each face of the box we keep the shortest
    /// positive one.
    /// 
    /// Based on the Liang-Barsky algorithm:
    /// https://en.wikipedia.org/wiki/Liang-Barsky_algorithm
    /// </summary>
    /// <param name="rayOrigin">The starting point of the 3d ray being tested</param>
    /// <param name="rayDirection">The direction of the ray being tested</param>
    /// <param name="faceHit">Out variable to store the index of the face hit into</param>
    /// <returns>The distance to the intersection</returns>
    private float IntersectRayKnown(Vector3 rayOrigin, Vector3 rayDirection, out int faceHit)
    {
        // A zero direction component leaves time 0 for that axis's faces, which the search below
        // skips because it only takes positive times.
        if (rayDirection.x != 0)
        {
            float xDirRecip = 1.0f / rayDirection.x;
            times[FaceNX] = (-0.5f - rayOrigin.x) * xDirRecip;
            times[FacePX] = (0.5f - rayOrigin.x) * xDirRecip;
        }
        else
        {
            times[FaceNX] = 0f;
            times[FacePX] = 0f;
        }
        
        if (rayDirection.y != 0)
        {
            float yDirRecip = 1.0f / rayDirection.y;
            times[FaceNY] = (-0.5f - rayOrigin.y) * yDirRecip;
            times[FacePY] = (0.5f - rayOrigin.y) * yDirRecip;
        }
        else
        {
            times[FaceNY] = 0f;
            times[FacePY] = 0f;
        }

        if (rayDirection.z != 0)
        {
            float zDirRecip = 1.0f / rayDirection.z;
            times[FaceNZ] = (-0.0f - rayOrigin.z) * zDirRecip;
            times[FacePZ] = (1.0f - rayOrigin.z) * zDirRecip;
        }
        else
        {
            times[FaceNZ] = 0f;
            times[FacePZ] = 0f;
        }

        faceHit = FaceNone;
        // A bestTime of 0 marks no hit yet. The origin is inside the box, so the smallest positive
        // time is the exit face; a face the origin lies on gives time 0 and is passed over. Origin
        // (0, 0, 0.5) with direction (1, 0, 0) gives -0.5 for -X, 0.5 for +X and 0 elsewhere, so
        // +X at 0.5.
        float bestTime = 0f;

        for (int i = FaceNX; i <= FacePZ; i++)
        {
            if(times[i] > 0)
            {
                if (times[i] < bestTime || bestTime == 0)
                {
                    faceHit = i;
                    bestTime = times[i];
                }
            }
        }

        // No face was hit
        if(faceHit > FacePZ)
        {
            // With FaceNone and distance 0, the caller places the clip point on the ray origin.
            return 0f;
        }

        return times[faceHit];
    }
}
