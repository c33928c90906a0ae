/*
 * Builds and splits a block-based voxel object. A flat byte grid of cells becomes mesh data face
 * by face, and its solid cells can be grouped into connected pieces that are each cloned into a
 * separate object. GetMeshInfo reads a source mesh's bounds and corner UVs to set the grid origin,
 * block size and per-face UV ranges. AddLowQualityMeshDataForFace then appends four vertices and
 * six indices per face into static arrays shared by every instance, at static cursors that
 * ResetArrayIndexes rewinds. SeparateChunks runs BuildChunkList to label connected groups, severs
 * connections whose anchor blocks are gone, and clones one object per group, redirecting child
 * links to each clone. InitGlobals must run before any face is added or any split is made, and
 * each instance's Awake calls it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewVoxelObject : MonoBehaviour
{
    /// <summary>
    /// Length of each flat per-vertex cache. At four vertices per face one build holds at most
    /// 15000 faces.
    /// </summary>
    private const int CachedVertexArraysLength = 60000;
    /// <summary>
    /// Length of the flat index cache. At six indices per face it has room for 20000 faces, more
    /// than the vertex caches allow.
    /// </summary>
    private const int CachedIndexArraysLength = 120000;

    /// <summary>
    /// Cleared when a parent link is removed. GetEnemy returns enemy only while this is true.
    /// </summary>
    public bool connectedToEnemy = true;
    public int width = 10;
    public int height = 10;
    public int depth = 10;
    /// <summary>
    /// Stride of one x slice in the index x * heightTimesDepth + y * depth + z. Nothing here
    /// recomputes it, so it must be kept equal to height * depth (10 * 10 = 100 by default).
    /// </summary>
    public int heightTimesDepth = 100;
    /// <summary>
    /// Local-space edge length of one block. GetMeshInfo overwrites it with the mesh's z extent
    /// divided by depth when given a non-positive desired size.
    /// </summary>
    public float blockSize = 0.1f;
    public float xLength = 1f;
    public float yLength = 1f;
    public float zLength = 1f;

    /// <summary>
    /// Makes InitGlobals allocate the pools only on the first of the repeated calls from every
    /// instance's Awake.
    /// </summary>
    static bool GlobalsInitialised = false;

    /// <summary>
    /// Size-class pools where entry x holds (x + 1) * 1024 elements, so sizes run from 1024 to
    /// 65536.
    /// </summary>
    public static Vector2[][] Vector2ArrayCache;
    public static Vector2[][] Vector2ArrayCache2;
    public static Vector3[][] Vector3ArrayCache;
    public static Vector4[][] Vector4ArrayCache;
    public static Color[][] ColorArrayCache;
    /// <summary>
    /// Index pool where entry x holds (x + 1) * 512 * 3 ints, from 1536 up to 393216.
    /// </summary>
    public static int[][] IndexArrayCache;

    /// <summary>
    /// Flat scratch arrays filled by AddLowQualityMeshDataForFace. They are static, so every
    /// instance writes the same arrays and only one mesh can be assembled at a time between
    /// ResetArrayIndexes calls.
    /// </summary>
    public static Vector2[] arrayCacheUVs;
    public static Vector2[] arrayCacheUV2s;
    public static Vector3[] arrayCacheVertices;
    public static Vector3[] arrayCacheNormals;
    public static Vector4[] arrayCacheTangents;
    public static Color[] arrayCacheColors;
    public static int[] arrayCacheIndices;

    /// <summary>
    /// Links to other voxel objects. Awake reads its Length, so it must be assigned before Awake.
    /// Dropped links are set to null rather than removed, which keeps slot numbers valid as keys
    /// into baseBlocksConnections and ConnectionGroups.
    /// </summary>
    public Connection[] connections = null;
    /// <summary>
    /// Captured once in Awake. Loops use this count instead of connections.Length and skip null
    /// slots.
    /// </summary>
    int numConnections = 0;
    /// <summary>
    /// World-space position of the mesh-bounds midpoint that GetMeshInfo stores in centerOffset.
    /// </summary>
    public Vector3 CenterPosition {
        get { return transform.TransformPoint(centerOffset); }
    }

    public Joint joint;
    public Enemy enemy;

    /// <summary>
    /// Recomputed by ScanConnections. hasParent is also cleared when a parent link is removed.
    /// </summary>
    public bool hasParent = false;
    public int numChildren = 0;

    /// <summary>
    /// UV at the lowest corner (Min) and the opposite corner (Max) of each axis-aligned face of the
    /// base mesh. GetMeshInfo captures them and AddLowQualityMeshDataForFace interpolates between
    /// them per block.
    /// </summary>
    Vector2 baseMeshUVFaceXPosMin;
    Vector2 baseMeshUVFaceXPosMax;
    Vector2 baseMeshUVFaceXNegMin;
    Vector2 baseMeshUVFaceXNegMax;

    Vector2 baseMeshUVFaceYPosMin;
    Vector2 baseMeshUVFaceYPosMax;
    Vector2 baseMeshUVFaceYNegMin;
    Vector2 baseMeshUVFaceYNegMax;

    Vector2 baseMeshUVFaceZPosMin;
    Vector2 baseMeshUVFaceZPosMax;
    Vector2 baseMeshUVFaceZNegMin;
    Vector2 baseMeshUVFaceZNegMax;

    /// <summary>
    /// When false, GetMeshInfo returns at once and offsets, centre and block size keep their
    /// current values. It is also switched off when neither a base mesh nor a MeshFilter is found.
    /// </summary>
    public bool useParentsMesh = true;
    /// <summary>
    /// Local position of the grid's minimum corner. Face vertices are placed at offset + coordinate
    /// * blockSize.
    /// </summary>
    public float xOffset;
    public float yOffset;
    public float zOffset;
    Vector3 halfBlock;
    Vector3 centerOffset;
    /// <summary>
    /// Scale from block coordinate to texture coordinate per axis. For example, with uvModY 0.1 a
    /// block at y 3 starts at 0.3 and its top edge is at 0.4.
    /// </summary>
    public float uvModX;
    public float uvModY;
    public float uvModZ;
    /// <summary>
    /// Per-face UV offset and scale used when there is no base mesh, indexed 0 -X, 1 +X, 2 -Y, 3
    /// +Y, 4 -Z, 5 +Z. The multiplier is applied before the offset.
    /// </summary>
    public Vector2[] uvOffsets = new Vector2[6];
    public Vector2[] uvMultipliers = new Vector2[] {
        new Vector2(1,1),
        new Vector2(1,1),
        new Vector2(1,1),
        new Vector2(1,1),
        new Vector2(1,1),
        new Vector2(1,1)
    };

    public int numBlocks = 0;

    public int numActiveBlocks;

    /// <summary>
    /// One byte per grid cell at x * heightTimesDepth + y * depth + z. BuildChunkList counts any
    /// non-zero value as solid.
    /// </summary>
    public byte[] blocks;
    public byte[] blockEffects;

    /// <summary>
    /// Parallel arrays: baseBlocks[i] is a block index that anchors connection slot
    /// baseBlocksConnections[i].
    /// </summary>
    public int[] baseBlocks;
    public int[] baseBlocksConnections;

    public ushort[] palette;
    public bool hasDetailTexture = false;

    /// <summary>
    /// When true, GetMeshInfo still reads face UVs but leaves offsets, centre and box collider
    /// untouched.
    /// </summary>
    public bool onlyUseParentMeshUVs = false;
    /// <summary>
    /// Mesh whose bounds and corner UVs GetMeshInfo reads, taken from this object's MeshFilter if
    /// unset. AddLowQualityMeshDataForFace checks it to choose corner-interpolated UVs over grid
    /// UVs.
    /// </summary>
    public Mesh baseMesh;
    /// <summary>
    /// Each flag both rearranges that face's corner UVs in GetMeshInfo and selects the alternative
    /// interpolation when adding faces. They must therefore hold the same value at both times for
    /// the two steps to match.
    /// </summary>
    public bool messWithPosXUV;
    public bool messWithNegXUV;
    public bool messWithPosYUV;
    public bool messWithNegYUV;
    public bool messWithPosZUV;
    public bool messWithNegZUV;

    Mesh voxelMesh;
    MeshFilter thisMeshFilter;
    MeshRenderer thisMeshRenderer;
    Rigidbody thisRigidbody;
    /// <summary>
    /// When present, GetMeshInfo resizes the box collider to the mesh bounds.
    /// </summary>
    public MeshCollider thisMeshCollider;
    public BoxCollider thisBoxCollider;
    Ragdoll ragdoll;

    /// <summary>
    /// Allocates every static pool on the first call: size-class arrays, flat caches and 50 pooled
    /// BlockChunks, which all instances then reuse.
    /// </summary>
    public static void InitGlobals()
    {
        if (!GlobalsInitialised)
        {
            GlobalsInitialised = true;

            Vector2ArrayCache = new Vector2[64][];
            Vector2ArrayCache2 = new Vector2[64][];
            Vector3ArrayCache = new Vector3[64][];
            Vector4ArrayCache = new Vector4[64][];
            ColorArrayCache = new Color[64][];
            IndexArrayCache = new int[256][];

            for (int x = 0; x < 64; x++)
            {
                // (x + 1) << 10 is (x + 1) * 1024, so x 0 gives 1024 and x 63 gives 65536.
                int intAdd = (x + 1) << 10;
                Vector2ArrayCache[x] = new Vector2[intAdd];
                Vector2ArrayCache2[x] = new Vector2[intAdd];
                Vector3ArrayCache[x] = new Vector3[intAdd];
                Vector4ArrayCache[x] = new Vector4[intAdd];
                ColorArrayCache[x] = new Color[intAdd];

            }

            for (int x = 0; x < 256; x++)
            {
                // (x + 1) << 9 is (x + 1) * 512 triangles at three indices each, so x 0 gives 1536
                // ints.
                int intAdd = (x + 1) << 9;
                IndexArrayCache[x] = new int[intAdd * 3];
            }


            arrayCacheUVs = new Vector2[CachedVertexArraysLength];
            arrayCacheUV2s = new Vector2[CachedVertexArraysLength];
            arrayCacheVertices = new Vector3[CachedVertexArraysLength];
            arrayCacheNormals = new Vector3[CachedVertexArraysLength];
            arrayCacheTangents = new Vector4[CachedVertexArraysLength];
            arrayCacheColors = new Color[CachedVertexArraysLength];
            arrayCacheIndices = new int[CachedIndexArraysLength];


            // Prefills the chunk pool so BuildChunkList can dequeue chunks instead of allocating
            // them while splitting.
            for (int x = 0; x < 50; x++)
            {
                var newBC = new NewVoxelObject.BlockChunk();
                newBC.blocks = new int[NewVoxelObject.BlockChunk.MaxBlocksInObject];
                BlockGroupsCache.Enqueue(newBC);
            }

        }
    }

    private void Awake()
    {
        // Static pools must exist before this instance adds faces or splits. The guard makes
        // repeated calls cheap.
        InitGlobals();
        numConnections = connections.Length;
    }

    /// <summary>
    /// Refreshes parent/child counts and caches the Joint that RemoveConnection destroys when the
    /// parent link goes.
    /// </summary>
    void Init()
    {
        ScanConnections();
        joint = GetComponent<Joint>();
    }




    /// <summary>
    /// Measures the base mesh's axis-aligned bounds and records, for each of the six faces, the UV
    /// at two opposite corners. It optionally rearranges those UVs, then sets block size, grid
    /// origin, centre and box collider from the bounds.
    /// </summary>
    void GetMeshInfo(float desiredVoxelSize)
    {

        if (!useParentsMesh)
        {

            return;
        }

        // Falls back to this object's own MeshFilter mesh. Without one, the base-mesh path is
        // switched off.
        if (!baseMesh)
        {
            MeshFilter meshFilter = transform.GetComponent<MeshFilter>();
            if (meshFilter)
                baseMesh = meshFilter.sharedMesh;
            else
                useParentsMesh = false;
        }

        if (!baseMesh)
        {
            return;
        }


        // Compared against squared distance, so a vertex counts as at a corner when within 0.1
        // units of it.
        float epsilon = .01f;

        // Normals and UVs are indexed per vertex below, so the mesh must have at least as many of
        // each as it has vertices.
        Vector3[] verts = baseMesh.vertices;
        Vector3[] normals = baseMesh.normals;
        Vector2[] uvs = baseMesh.uv;
        int numVerts = verts.Length;

        // Starting at the infinities lets the first vertex set both bounds. With no vertices they
        // stay infinite.
        Vector3 mins = new Vector3(Mathf.Infinity, Mathf.Infinity, Mathf.Infinity);
        Vector3 maxes = new Vector3(-Mathf.Infinity, -Mathf.Infinity, -Mathf.Infinity);

        for (int i = 0; i < numVerts; i++)
        {
            Vector3 v = verts[i];

            if (v.x <= mins.x) mins.x = v.x;
            if (v.x >= maxes.x) maxes.x = v.x;

            if (v.y <= mins.y) mins.y = v.y;
            if (v.y >= maxes.y) maxes.y = v.y;

            if (v.z <= mins.z) mins.z = v.z;
            if (v.z >= maxes.z) maxes.z = v.z;
        }

        // Corner points of the bounding box. Whatever their names, each face below pairs its
        // lowest corner with its opposite one; for example, -X uses (min x, min y, min z) and (min
        // x, max y, max z).
        Vector3 meshBottomLeft = new Vector3(mins.x, mins.y, mins.z);
        Vector3 meshTopLeft = new Vector3(mins.x, maxes.y, maxes.z);
        Vector3 meshMaxXYMinZ = new Vector3(maxes.x, mins.y, mins.z);
        Vector3 meshTopRight = new Vector3(maxes.x, maxes.y, maxes.z);
        Vector3 meshTopFarLeft = new Vector3(maxes.x, mins.y, maxes.z);
        Vector3 meshTopBack = new Vector3(mins.x, maxes.y, mins.z);
        Vector3 meshTopBackRight = new Vector3(maxes.x, maxes.y, mins.z);
        Vector3 meshBottomFrontRight = new Vector3(mins.x, mins.y, maxes.z);

        // Each vertex is tested against twelve corner/normal pairs and only the first match is
        // stored. A later vertex matching the same pair overwrites the earlier UV.
        for (int i = 0; i < numVerts; i++)
        {

            Vector3 vert = verts[i];
            // Normalised so the ±0.9 tests judge direction regardless of the stored normal's
            // length.
            Vector3 normNorm = normals[i].normalized;
            Vector2 uv = uvs[i];

            // The min corner with a normal along -x sets the -X Min. The same corner with a -y or
            // -z normal falls through to the -Y or -Z tests further down.
            if ((vert - meshBottomLeft).sqrMagnitude < epsilon && normNorm.x < -0.9f)
            {
                baseMeshUVFaceXNegMin = uv;
            }
            else if ((vert - meshTopLeft).sqrMagnitude < epsilon && normNorm.x < -0.9f)
            {
                baseMeshUVFaceXNegMax = uv;
            }
            else if ((vert - meshMaxXYMinZ).sqrMagnitude < epsilon && normNorm.x > 0.9f)
            {
                baseMeshUVFaceXPosMin = uv;
            }
            else if ((vert - meshTopRight).sqrMagnitude < epsilon && normNorm.x > 0.9f)
            {
                baseMeshUVFaceXPosMax = uv;
            }
            else if ((vert - meshBottomLeft).sqrMagnitude < epsilon && normNorm.y < -0.9f)
            {
                baseMeshUVFaceYNegMin = uv;
            }
            else if ((vert - meshTopFarLeft).sqrMagnitude < epsilon && normNorm.y < -0.9f)
            {
                baseMeshUVFaceYNegMax = uv;
            }
            else if ((vert - meshTopBack).sqrMagnitude < epsilon && normNorm.y > 0.9f)
            {
                baseMeshUVFaceYPosMin = uv;
            }
            else if ((vert - meshTopRight).sqrMagnitude < epsilon && normNorm.y > 0.9f)
            {
                baseMeshUVFaceYPosMax = uv;
            }
            else if ((vert - meshBottomLeft).sqrMagnitude < epsilon && normNorm.z < -0.9f)
            {
                baseMeshUVFaceZNegMin = uv;
            }
            else if ((vert - meshTopBackRight).sqrMagnitude < epsilon && normNorm.z < -0.9f)
            {
                baseMeshUVFaceZNegMax = uv;
            }
            else if ((vert - meshBottomFrontRight).sqrMagnitude < epsilon && normNorm.z > 0.9f)
            {
                baseMeshUVFaceZPosMin = uv;
            }
            else if ((vert - meshTopRight).sqrMagnitude < epsilon && normNorm.z > 0.9f)
            {
                baseMeshUVFaceZPosMax = uv;
            }
        }

        //manual flips / mirroring operations for when uvs aren't sized how they should be

        if (messWithPosZUV)
        {
            // With Min (a, b) and Max (c, d), this makes Min (d, a) and Max (b, c). For example,
            // Min (0, 0) and Max (1, 1) become Min (1, 0) and Max (0, 1).
            float mtemp = baseMeshUVFaceZPosMax.y;
            float mtemp2 = baseMeshUVFaceZPosMin.y;
            float mtemp3 = baseMeshUVFaceZPosMin.x;
            float mtemp4 = baseMeshUVFaceZPosMax.x;
            baseMeshUVFaceZPosMin.x = mtemp;
            baseMeshUVFaceZPosMin.y = mtemp3;
            baseMeshUVFaceZPosMax.x = mtemp2;
            baseMeshUVFaceZPosMax.y = mtemp4;

        }
        if (messWithNegZUV)
        {
            // The other arrangement: Min (a, b) and Max (c, d) become Min (b, c) and Max (d, a),
            // so (0, 0) and (1, 1) give Min (0, 1) and Max (1, 0).
            float mtemp = baseMeshUVFaceZNegMin.y;
            float mtemp2 = baseMeshUVFaceZNegMax.y;
            float mtemp3 = baseMeshUVFaceZNegMax.x;
            float mtemp4 = baseMeshUVFaceZNegMin.x;
            baseMeshUVFaceZNegMin.x = mtemp;
            baseMeshUVFaceZNegMin.y = mtemp3;
            baseMeshUVFaceZNegMax.x = mtemp2;
            baseMeshUVFaceZNegMax.y = mtemp4;
        }

        if (messWithPosYUV)
        {
            // Same arrangement as the -Z case: Min becomes (b, c) and Max becomes (d, a).
            float mtemp = baseMeshUVFaceYPosMin.y;
            float mtemp2 = baseMeshUVFaceYPosMax.y;
            float mtemp3 = baseMeshUVFaceYPosMax.x;
            float mtemp4 = baseMeshUVFaceYPosMin.x;
            baseMeshUVFaceYPosMin.x = mtemp;
            baseMeshUVFaceYPosMin.y = mtemp3;
            baseMeshUVFaceYPosMax.x = mtemp2;
            baseMeshUVFaceYPosMax.y = mtemp4;
        }
        if (messWithNegYUV)
        {
            // Same arrangement as the +Z case: Min becomes (d, a) and Max becomes (b, c).
            float mtemp = baseMeshUVFaceYNegMax.y;
            float mtemp2 = baseMeshUVFaceYNegMin.y;
            float mtemp3 = baseMeshUVFaceYNegMin.x;
            float mtemp4 = baseMeshUVFaceYNegMax.x;
            baseMeshUVFaceYNegMin.x = mtemp;
            baseMeshUVFaceYNegMin.y = mtemp3;
            baseMeshUVFaceYNegMax.x = mtemp2;
            baseMeshUVFaceYNegMax.y = mtemp4;
        }

        if (messWithPosXUV)
        {
            // Same arrangement as the +Z case.
            float mtemp = baseMeshUVFaceXPosMax.y;
            float mtemp2 = baseMeshUVFaceXPosMin.y;
            float mtemp3 = baseMeshUVFaceXPosMin.x;
            float mtemp4 = baseMeshUVFaceXPosMax.x;
            baseMeshUVFaceXPosMin.x = mtemp;
            baseMeshUVFaceXPosMin.y = mtemp3;
            baseMeshUVFaceXPosMax.x = mtemp2;
            baseMeshUVFaceXPosMax.y = mtemp4;
        }
        if (messWithNegXUV)
        {
            // Same arrangement as the -Z case.
            float mtemp = baseMeshUVFaceXNegMin.y;
            float mtemp2 = baseMeshUVFaceXNegMax.y;
            float mtemp3 = baseMeshUVFaceXNegMax.x;
            float mtemp4 = baseMeshUVFaceXNegMin.x;
            baseMeshUVFaceXNegMin.x = mtemp;
            baseMeshUVFaceXNegMin.y = mtemp3;
            baseMeshUVFaceXNegMax.x = mtemp2;
            baseMeshUVFaceXNegMax.y = mtemp4;
        }

        // A non-positive request derives block size from the mesh depth; for example, a z extent
        // of 2 with depth 10 gives 0.2. A positive request leaves blockSize as it was.
        if (desiredVoxelSize <= 0)
        {
            blockSize = Mathf.Abs(maxes.z - mins.z) / depth; // have to do depth for big animated objects
        }

        if (!onlyUseParentMeshUVs)
        {
            // The grid origin is the minimum bounds corner, so block (0, 0, 0) starts there.
            xOffset = meshBottomLeft.x;
            yOffset = meshBottomLeft.y;
            zOffset = meshBottomLeft.z;
            centerOffset = Vector3.Lerp(meshBottomLeft, meshTopRight, 0.5f);

        }

        // Bounds from (-1, 0, -1) to (1, 2, 1) give centre (0, 1, 0) and size (2, 2, 2).
        if (thisBoxCollider && !onlyUseParentMeshUVs)
        {
            thisBoxCollider.center = centerOffset;
            thisBoxCollider.size = new Vector3(meshTopRight.x - meshBottomLeft.x, meshTopRight.y - meshBottomLeft.y, meshTopRight.z - meshBottomLeft.z);
        }
    }


    /// <summary>
    /// Write cursors into the flat caches, shared by all instances. Each face advances them by 4
    /// and 6.
    /// </summary>
    static int vertIndex = 0;
    static int indexIndex = 0;

    /// <summary>
    /// Rewinds the shared cursors so the next build writes from slot 0. Call it before the first
    /// face of each mesh, since nothing else here resets them.
    /// </summary>
    public static void ResetArrayIndexes()
    {
        vertIndex = 0;
        indexIndex = 0;
    }

    /// <summary>
    /// Counts parent and child links. A link whose other end is null is logged and cleared. A
    /// second parent is logged, and hasParent stays true.
    /// </summary>
    void ScanConnections()
    {
        hasParent = false;
        numChildren = 0;

        for (int i = 0; i < numConnections; i++)
        {
            if (connections[i] != null)
            {
                if (connections[i].other == null)
                {
                    Debug.LogError("null Connection. This shouldn't happen here");
                    connections[i] = null;

                }
                else if (connections[i].otherIsParent)
                {
                    if (hasParent)
                        Debug.LogError("Multiple parents aren't allowed for voxel objects");
                    hasParent = true;

                }
                else
                {
                    numChildren++;
                }
            }
        }
    }



    /// <summary>
    /// Pooled list of block indices forming one connected group. Its fixed-capacity array lets
    /// reuse from BlockGroupsCache avoid reallocation.
    /// </summary>
    private class BlockChunk
    {
        public BlockChunk()
        {
        }

        /// <summary>
        /// Keeps any existing array and only zeroes the count. Stale entries past numBlocks remain
        /// but are never read.
        /// </summary>
        public void Init()
        {
            if (blocks == null)
            {
                blocks = new int[MaxBlocksInObject];
            }

            numBlocks = 0;
            connections.Clear();
        }

        public void BlocksAdd(int add)
        {
            // There is no capacity check: more than MaxBlocksInObject (1848) blocks in one group
            // raises an IndexOutOfRangeException.
            blocks[numBlocks] = add;
            numBlocks++;
        }

        public void BlocksAddRange(int[] addBlocks, int addAmount)
        {
            // Appends another chunk's entries after this one's. The combined count must also stay
            // within 1848.
            System.Array.Copy(addBlocks, 0, blocks, numBlocks, addAmount);
            numBlocks += addAmount;
        }

        public const int MaxBlocksInObject = 1848;
        public List<int> connections = new List<int>(4);
        public int[] blocks;
        public int numBlocks;

    };

    /// <summary>
    /// Group that owns each connection slot, filled by BuildChunkList. Null means none of that
    /// connection's anchor blocks are solid. Its 64 slots bound numConnections.
    /// </summary>
    static NewVoxelObject.BlockChunk[] ConnectionGroups = new NewVoxelObject.BlockChunk[64];

    /// <summary>
    /// Result of the last BuildChunkList call, shared by all instances.
    /// </summary>
    private static int NumSeparateGroups = 0;
    /// <summary>
    /// Groups found by the current BuildChunkList pass, in creation order.
    /// </summary>
    private static List<NewVoxelObject.BlockChunk> BlockGroups = new List<NewVoxelObject.BlockChunk>(5);
    /// <summary>
    /// Chunks not in use. Merged-away chunks return here and are reused.
    /// </summary>
    private static Queue<NewVoxelObject.BlockChunk> BlockGroupsCache = new Queue<NewVoxelObject.BlockChunk>(50);
    /// <summary>
    /// Scratch list of connection slots for one clone. With ten slots, a group may carry at most
    /// ten connections.
    /// </summary>
    private static int[] ConnectionCache = new int[10];

    /// <summary>
    /// Splits this object. After grouping, connections with no solid anchor are severed on both
    /// sides, and each group becomes a clone carrying the connection slots assigned to it. With
    /// zero groups, nothing is severed or cloned.
    /// </summary>
    public void SeparateChunks()
    {
        BuildChunkList();
        if (NumSeparateGroups > 0)
        {
            for (int i = 0; i < numConnections; ++i)
            {
                // Severing destroys the link's reliant objects and, for a parent link, detaches
                // this object.
                if (ConnectionGroups[i] == null)
                {
                    RemoveConnection(i);
                }
            }

            for (int i = 0; i < NumSeparateGroups; ++i)
            {
                int numConnectionsInClone = 0;
                // Collects every connection slot assigned to group i. For example, if slots 0 and
                // 3 point at that group, ConnectionCache starts [0, 3] and the count is 2.
                for (int x = 0; x < numConnections; ++x)
                {
                    if (ConnectionGroups[x] == BlockGroups[i])
                    {
                        ConnectionCache[numConnectionsInClone] = x;
                        numConnectionsInClone++;
                    }
                }
                // Clone moves child links to the copy, and CreateMesh is then called on that copy.
                var clone = Clone(ConnectionCache, numConnectionsInClone);
                clone.CreateMesh();
            }
        }
    }

    /// <summary>
    /// Labels face-adjacent solid blocks in one pass in increasing index order. Each block joins
    /// the group holding its -x, -y or -z neighbour, and groups meeting at one block are merged. A
    /// block that anchors a connection also merges its group into whichever group that connection
    /// already has, so pieces sharing a connection count as one.
    /// </summary>
    void BuildChunkList()
    {
        int newGroupNum = 0;

        // Clears assignments from the previous pass; only the first numConnections slots are used.
        for (int i = 0; i < numConnections; ++i)
        {
            ConnectionGroups[i] = null;
        }

        BlockGroups.Clear();

        int baseBlocksLength = baseBlocks.Length;
        // Sized to the current group count, zero at first, and reallocated whenever that count
        // changes.
        bool[] adjacentBlocksFound = new bool[newGroupNum];

        // find connected blocks
        for (int x=0; x < width; ++x)
        {
            // These flags stop neighbour lookups from wrapping; at z 0, for example, index minus 1
            // is the last cell of the previous row, not a neighbour.
            bool isXGreaterThanZero = x > 0;

            for (int y = 0; y < height; ++y)
            {
                bool isYGreaterThanZero = y > 0;

                for (int z = 0; z < depth; ++z)
                {
                    bool isZGreaterThanZero = z > 0;

                    // With height 10 and depth 10, block (2, 3, 4) is 2 * 100 + 3 * 10 + 4 = 234.
                    int blockIndex = x * heightTimesDepth + y * depth + z;

                    if (blocks[blockIndex] == 0)
                        continue;

                    for (int i = 0; i < newGroupNum; i++)
                    {
                        adjacentBlocksFound[i] = false;
                    }

                    // Neighbours one step back on each axis have lower indices, so they were
                    // placed in groups earlier in this pass.
                    int minusYBlock = blockIndex - depth;
                    int minusZBlock = blockIndex - 1;
                    int minusXBlock = blockIndex - heightTimesDepth;

                    int numMatches = 0;

                    // Flags every group containing any of the three neighbours. Each group's list
                    // is searched linearly and the search stops at the first hit.
                    for (int i = 0; i < newGroupNum; i++)
                    {
                        var thisChunk = BlockGroups[i];
                        int[] chunkBlocks = thisChunk.blocks;
                        int chunkBlocksLength = thisChunk.numBlocks;

                        for (int j = 0; j < chunkBlocksLength; j++)
                        {
                            int connectionCheckBlock = chunkBlocks[j];
                            if (isXGreaterThanZero && connectionCheckBlock == minusXBlock ||
                                isYGreaterThanZero && connectionCheckBlock == minusYBlock ||
                                isZGreaterThanZero && connectionCheckBlock == minusZBlock)
                            {
                                adjacentBlocksFound[i] = true;
                                numMatches++;
                                break;
                            }

                        }
                    }

                    int firstFoundGroup = -1;
                    int tempGroupNum = newGroupNum;
                    // i walks flags recorded before any merge, while tempGroupNumM1 tracks the
                    // same group's current position in BlockGroups as merged groups are removed.
                    // With flags [true, true, true], the second and third groups are both read
                    // from position 1 and folded into position 0. Position 0 never moves, because
                    // only later positions are removed.
                    int tempGroupNumM1 = 0;

                    if (numMatches > 0)
                    {
                        for (int i = 0; i < tempGroupNum; i++)
                        {
                            if (adjacentBlocksFound[i])
                            {
                                if (firstFoundGroup < 0)
                                {
                                    firstFoundGroup = tempGroupNumM1;

                                }
                                else
                                {
                                    BlockChunk firstChunk = BlockGroups[firstFoundGroup];
                                    BlockChunk foundChunk = BlockGroups[tempGroupNumM1];

                                    // Folds the later group into the first, moves its connection
                                    // assignments over, and returns the emptied chunk to the pool.
                                    firstChunk.BlocksAddRange(foundChunk.blocks, foundChunk.numBlocks);

                                    for (int c = 0; c < numConnections; ++c)
                                    {
                                        if (ConnectionGroups[c] == foundChunk)
                                            ConnectionGroups[c] = firstChunk;
                                    }

                                    BlockGroupsCache.Enqueue(BlockGroups[tempGroupNumM1]);

                                    // Removal shifts later groups down one place, which the
                                    // decrement of tempGroupNumM1 compensates for.
                                    BlockGroups.RemoveAt(tempGroupNumM1);
                                    newGroupNum--;
                                    tempGroupNumM1--;
                                }

                            }
                            tempGroupNumM1++;
                        }
                    }

                    //create new chunk
                    if (firstFoundGroup < 0)
                    {
                        // The new group goes at the end of BlockGroups. A pooled chunk is reset by
                        // Init before use.
                        firstFoundGroup = newGroupNum;

                        BlockChunk newChunk = null;
                        if (BlockGroupsCache.Count == 0)
                        {
                            newChunk = new BlockChunk();
                        }
                        else
                        {
                            newChunk = BlockGroupsCache.Dequeue();
                        }

                        newChunk.Init();
                        BlockGroups.Add(newChunk);
                        newGroupNum++;
                    }

                    // I think this is to do with allocating memory for the foundGroups array when a new BlockChunk is added
                    if (tempGroupNum != newGroupNum)
                        adjacentBlocksFound = new bool[newGroupNum];



                    BlockChunk chunk = BlockGroups[firstFoundGroup];
                    chunk.BlocksAdd(blockIndex);

                    // Only the first baseBlocks entry equal to this block is considered, because
                    // of the break below.
                    for (int i = 0; i < baseBlocksLength; ++i)
                    {
                        if (baseBlocks[i] == blockIndex)
                        {
                            int connectionIndex = baseBlocksConnections[i];
                            // If the connection already belongs to another group, this block's
                            // group is folded into it and removed. Separate pieces anchored to one
                            // connection therefore end up in a single clone.
                            if (ConnectionGroups[connectionIndex] != null && ConnectionGroups[connectionIndex] != chunk)
                            {
                                BlockChunk firstChunk = ConnectionGroups[connectionIndex];
                                BlockChunk chunkToAdd = BlockGroups[firstFoundGroup];

                                firstChunk.BlocksAddRange(chunkToAdd.blocks, chunkToAdd.numBlocks);

                                for (int c = 0; c < numConnections; ++c)
                                {
                                    if (ConnectionGroups[c] == chunkToAdd)
                                        ConnectionGroups[c] = firstChunk;
                                }

                                BlockGroupsCache.Enqueue(BlockGroups[firstFoundGroup]);

                                BlockGroups.RemoveAt(firstFoundGroup);
                                newGroupNum--;
                            }
                            else
                            {
                                // Covers both an unclaimed connection and one already held by this
                                // group.
                                ConnectionGroups[connectionIndex] = chunk;
                            }

                            break;
                        }
                    }
                }
            }
        }

        // Stored statically for SeparateChunks to read right after this call.
        NumSeparateGroups = newGroupNum;
    }

    /// <summary>
    /// Instantiates a copy of this object under the same parent with the same local pose.
    /// Transforms of the listed child links are moved out first, so they are not duplicated, then
    /// placed under the copy. For each listed non-parent link, the other object is told to point at
    /// the copy.
    /// </summary>
    public NewVoxelObject Clone(int[] connectionsInClone, int numConnectionsInClone)
    {
        var parent = transform.parent;

        int childCount = transform.childCount;

        // One slot per listed connection; slots for links that are not transform children stay
        // null.
        var oldTransforms = numConnectionsInClone > 0 ? new Transform[numConnectionsInClone] : null;

        for (int i = 0; i < numConnectionsInClone; ++i)
        {
            var connection = connections[connectionsInClone[i]];
            // Lifts the child's transform to this object's parent before copying.
            if (!connection.otherIsParent && connection.otherIsTransformChild) // special case for VSRs
            {
                var t = connection.other.transform;
                oldTransforms[i] = t;
                t.parent = parent;
            }
        }

        // Instantiate copies the whole GameObject, including this component and its field values.
        GameObject AND_GAMEOBJECT_BLOCKS_ALL_HIS_EXORCISTS = GameObject.Instantiate(gameObject);
        NewVoxelObject newObject = AND_GAMEOBJECT_BLOCKS_ALL_HIS_EXORCISTS.GetComponent<NewVoxelObject>();
        Transform t2 = AND_GAMEOBJECT_BLOCKS_ALL_HIS_EXORCISTS.transform;
        // The same parent, local position and rotation put the copy exactly where this object is.
        t2.parent = parent;
        t2.localPosition = transform.localPosition;
        t2.localRotation = transform.localRotation;

        if (numConnectionsInClone > 0)
        {
            for (int i = 0; i < numConnectionsInClone; ++i)
            {
                var connection = connections[connectionsInClone[i]];
                if (!connection.otherIsParent)
                {
                    if (connection.otherIsTransformChild) // special case for VSRs
                    {
                        var t3 = oldTransforms[i];
                        t3.parent = t2;
                    }
                    // The other object's first link to this object now targets the copy. Parent
                    // links are left unchanged.
                    connection.other.ReplaceConnection(this, newObject);
                }
            }
        }

        return newObject;
    }

    /// <summary>
    /// Repoints only the first link to the old object. Links with a null other found before it are
    /// logged and cleared.
    /// </summary>
    public void ReplaceConnection(NewVoxelObject oldVoxelObject, NewVoxelObject newVoxelObject)
    {
        for (int i = 0; i < numConnections; ++i)
        {
            if (connections[i] != null)
            {
                if (connections[i].other == null)
                {
                    Debug.LogError("null Connection. This shouldn't happen here");
                    connections[i] = null;

                }
                else if (connections[i].other == oldVoxelObject)
                {
                    connections[i].other = newVoxelObject;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// One-sided removal by target object. It does not call back, which keeps the two-sided removal
    /// by slot from recursing.
    /// </summary>
    public void RemoveConnection(NewVoxelObject connectionObject)
    {
        for (int i = 0; i < numConnections; ++i)
        {
            Connection c = connections[i];
            if (c != null)
            {
                if (c.other == null)
                {
                    Debug.LogError("null Connection. This shouldn't happen here");
                    c = null;
                }
                else if (c.other == connectionObject)
                {
                    // Reliant objects go first. A parent link then also detaches this object: it
                    // loses its enemy, joint and transform parent.
                    DeleteReliantObjects(c);

                    if (c.otherIsParent)
                    {
                        connectedToEnemy = false;
                        if (joint)
                        {
                            Destroy(joint);
                        }
                        transform.parent = null;
                        hasParent = false;
                    }
                    connections[i] = null;

                    break;
                }
            }
        }
    }
    /// <summary>
    /// Two-sided removal by slot. It tears down this side, has the other object drop its matching
    /// link through the object overload, and clears the slot. A null slot does nothing.
    /// </summary>
    public void RemoveConnection(int connectionIndex)
    {
        var c = connections[connectionIndex];
        if (c != null)
        {
            if (c.other == null)
            {
                Debug.LogError("null Connection. This shouldn't happen here");
                c = null;
            }
            else
            {
                DeleteReliantObjects(c);

                // The other object destroys the reliant objects on its own record of the link, and
                // detaches itself if this object was its parent.
                c.other.RemoveConnection(this);
                if (c.otherIsParent)
                {
                    connectedToEnemy = false;
                    if (joint)
                    {
                        Destroy(joint);
                    }
                    transform.parent = null;
                    hasParent = false;
                }

                connections[connectionIndex] = null;

            }
        }
    }

    /// <summary>
    /// Destroys each non-null GameObject listed on the link. The array itself must be non-null,
    /// since its Length is read.
    /// </summary>
    void DeleteReliantObjects(Connection connection)
    {
        var array = connection.connectionReliantGameObjects;
        for (int i = 0, iLen = array.Length; i < iLen; ++i)
        {
            GameObject thisGameObject = array[i];
            if (thisGameObject != null)
                Destroy(thisGameObject);
        }

    }


    /// <summary>
    /// Static scratch vector for UV writes, shared by all instances.
    /// </summary>
    static Vector3 tempVec2 = new Vector3();

    public Enemy GetEnemy()
    {
        return connectedToEnemy ? enemy : null;
    }

    public void CreateMesh() { }

    /// <summary>
    /// Serializable so connection lists can be edited in the inspector and saved with the object.
    /// </summary>
    [System.Serializable]
    public class Connection
    {
        public NewVoxelObject other;
        public bool otherIsParent;
        /// <summary>
        /// True when the other object's transform is a child of this one. Clone moves such
        /// transforms across to the copy.
        /// </summary>
        public bool otherIsTransformChild;
        /// <summary>
        /// Objects destroyed whenever this link is removed.
        /// </summary>
        public GameObject[] connectionReliantGameObjects;
    }

    /// <summary>
    /// Appends one quad for the face of blockPosition facing faceNormal. It writes four vertices at
    /// vertIndex and triangles (vi1, vi2, vi3) and (vi1, vi3, vi4) at indexIndex, then advances
    /// both cursors. faceNormal must equal one of the six unit axes exactly, since it is compared
    /// with ==. For example, xOffset -0.5, blockSize 0.1 and x 3 put the -X face at -0.2 and the +X
    /// face at -0.1. Writes are not checked against cache length.
    /// </summary>
    public void AddLowQualityMeshDataForFace(Vector3 blockPosition, Vector3 faceNormal, Color voxelColour, Vector2 voxelUV2, bool doUVs)
    {
        int vi1 = vertIndex; // start index

        int vi2 = vertIndex + 1;
        int vi3 = vertIndex + 2;
        int vi4 = vertIndex + 3;

        // -X face: all four vertices share x = xOffset + x * blockSize and span y to y+1 and z to
        // z+1.
        if (faceNormal.x == -1f)
        {
            arrayCacheVertices[vi2].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi2].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi2].z = zOffset + (blockPosition.z + 1) * blockSize;

            arrayCacheVertices[vi1].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi1].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi1].z = zOffset + (blockPosition.z + 1) * blockSize;

            arrayCacheVertices[vi4].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi4].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi4].z = zOffset + blockPosition.z * blockSize;

            arrayCacheVertices[vi3].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi3].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi3].z = zOffset + blockPosition.z * blockSize;


            // update UVs for this piece of geometry
            if (doUVs)
            {
                // Alpha at or below 0.9 is forced to 0. The adjusted colour is what gets stored
                // for the four vertices at the end.
                if (voxelColour.a <= 0.9f)
                {
                    voxelColour.a = 0f;
                }


                // Grid UVs mirrored along z: u = 1 - z * uvModZ and v = y * uvModY, then scaled
                // and offset by entry 0. For example, uvModZ 0.1 and z 2 give vi4 u 0.8 and vi1 u
                // 0.7 before scaling.
                if (!baseMesh)
                {
                    float UTemp1 = (blockPosition.z + 1) * uvModZ;
                    float UTemp2 = blockPosition.y * uvModY; //  for v1
                    float VTemp1 = blockPosition.z * uvModZ;
                    float VTemp2 = (blockPosition.y + 1) * uvModY;


                    UTemp1 = 1f - UTemp1;
                    VTemp1 = 1f - VTemp1;

                    //multipliers
                    UTemp1 *= uvMultipliers[0].x;
                    UTemp2 *= uvMultipliers[0].y;
                    VTemp1 *= uvMultipliers[0].x;
                    VTemp2 *= uvMultipliers[0].y;

                    //offsets
                    UTemp1 += uvOffsets[0].x;
                    UTemp2 += uvOffsets[0].y;
                    VTemp1 += uvOffsets[0].x;
                    VTemp2 += uvOffsets[0].y;


                    // tempVec2 only relays values. The resulting UVs are vi2 (z+1, y+1), vi1 (z+1,
                    // y), vi4 (z, y) and vi3 (z, y+1), matching each vertex's position.
                    tempVec2.x = UTemp1;
                    tempVec2.y = VTemp2;
                    arrayCacheUVs[vi2].x = tempVec2.x;
                    arrayCacheUVs[vi2].y = tempVec2.y;
                    tempVec2.y = UTemp2;
                    arrayCacheUVs[vi1].x = tempVec2.x;
                    arrayCacheUVs[vi1].y = tempVec2.y;
                    tempVec2.x = VTemp1;
                    arrayCacheUVs[vi4].x = tempVec2.x;
                    arrayCacheUVs[vi4].y = tempVec2.y;
                    tempVec2.y = VTemp2;
                    arrayCacheUVs[vi3].x = tempVec2.x;
                    arrayCacheUVs[vi3].y = tempVec2.y;


                }
                else
                {
                    // Alternative mapping for a rearranged face: u lies between the corners' y
                    // components with z mirrored as 1 - t, and v between their x components along
                    // y.
                    if (messWithNegXUV)
                    {
                        float mt1 = Mathf.Lerp(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, blockPosition.y * uvModY);  //  for v1
                        float mt2 = Mathf.Lerp(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, (1f - (blockPosition.z + 1) * uvModZ));
                        float mt3 = Mathf.Lerp(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, (blockPosition.y + 1) * uvModY);
                        float mt4 = Mathf.Lerp(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, 1f - blockPosition.z * uvModZ);
                        arrayCacheUVs[vi3].x = mt4;
                        arrayCacheUVs[vi3].y = mt3;
                        arrayCacheUVs[vi2].x = mt2;
                        arrayCacheUVs[vi2].y = mt3;
                        arrayCacheUVs[vi1].x = mt2;
                        arrayCacheUVs[vi1].y = mt1;
                        arrayCacheUVs[vi4].x = mt4;
                        arrayCacheUVs[vi4].y = mt1;
                    }
                    else
                    {
                        // Default corner mapping: u runs from Min.x to Max.x along y, and v from
                        // Min.y to Max.y along z. Mathf.Lerp clamps t to 0..1. For example, Min.x
                        // 0.2, Max.x 0.6, uvModY 0.1 and y 3 give u 0.32.
                        float UTemp1 = Mathf.Lerp(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, blockPosition.y * uvModY);  //  for v1

                        float UTemp2 = Mathf.Lerp(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, blockPosition.z * uvModZ); //  for v1

                        float VTemp1 = Mathf.Lerp(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, (blockPosition.y + 1) * uvModY);
                        float VTemp2 = Mathf.Lerp(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, (blockPosition.z + 1) * uvModZ);


                        arrayCacheUVs[vi2].x = VTemp1;
                        arrayCacheUVs[vi2].y = VTemp2;
                        arrayCacheUVs[vi1].x = UTemp1;
                        arrayCacheUVs[vi1].y = VTemp2;
                        arrayCacheUVs[vi4].x = UTemp1;
                        arrayCacheUVs[vi4].y = UTemp2;
                        arrayCacheUVs[vi3].x = VTemp1;
                        arrayCacheUVs[vi3].y = UTemp2;
                    }


                }

            }
            // Tangent constant for this face from BlockMath, the same on all four vertices.
            arrayCacheTangents[vi1] = BlockMath.FaceTangentLeft;
            arrayCacheTangents[vi2] = BlockMath.FaceTangentLeft;
            arrayCacheTangents[vi3] = BlockMath.FaceTangentLeft;
            arrayCacheTangents[vi4] = BlockMath.FaceTangentLeft;

            // Two triangles share the diagonal vi1-vi3. Their winding follows the vertex placement
            // above, so placement and this order must change together.
            arrayCacheIndices[indexIndex] = vi1;
            arrayCacheIndices[indexIndex + 1] = vi2;
            arrayCacheIndices[indexIndex + 2] = vi3;
            arrayCacheIndices[indexIndex + 3] = vi1;
            arrayCacheIndices[indexIndex + 4] = vi3;
            arrayCacheIndices[indexIndex + 5] = vi4;


        }
        else if (faceNormal.x == 1f)
        {
            // +X face: x = xOffset + (x + 1) * blockSize, the far side of the block.
            arrayCacheVertices[vi1].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi1].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi1].z = zOffset + (blockPosition.z + 1) * blockSize;

            arrayCacheVertices[vi2].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi2].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi2].z = zOffset + (blockPosition.z + 1) * blockSize;

            arrayCacheVertices[vi3].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi3].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi3].z = zOffset + blockPosition.z * blockSize;

            arrayCacheVertices[vi4].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi4].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi4].z = zOffset + blockPosition.z * blockSize;

            if (doUVs)
            {
                if (voxelColour.a <= 0.9f)
                {
                    voxelColour.a = 0f;
                }


                // Grid UVs without mirroring: u = z * uvModZ and v = y * uvModY, scaled and offset
                // by entry 1. For example, vi1 at (y+1, z+1) gets ((z+1) * uvModZ, (y+1) * uvModY)
                // before scaling.
                if (!baseMesh)
                {
                    float UTemp1 = (blockPosition.z) * uvModZ;
                    float UTemp2 = blockPosition.y * uvModY; //  for v1
                    float VTemp1 = (blockPosition.z + 1) * uvModZ;
                    float VTemp2 = (blockPosition.y + 1) * uvModY;

                    //multipliers
                    UTemp1 *= uvMultipliers[1].x;
                    UTemp2 *= uvMultipliers[1].y;
                    VTemp1 *= uvMultipliers[1].x;
                    VTemp2 *= uvMultipliers[1].y;

                    //offsets
                    UTemp1 += uvOffsets[1].x;
                    UTemp2 += uvOffsets[1].y;
                    VTemp1 += uvOffsets[1].x;
                    VTemp2 += uvOffsets[1].y;


                    tempVec2.x = VTemp1;
                    tempVec2.y = VTemp2;
                    arrayCacheUVs[vi1].x = tempVec2.x;
                    arrayCacheUVs[vi1].y = tempVec2.y;
                    tempVec2.y = UTemp2;
                    arrayCacheUVs[vi2].x = tempVec2.x;
                    arrayCacheUVs[vi2].y = tempVec2.y;
                    tempVec2.x = UTemp1;
                    arrayCacheUVs[vi3].x = tempVec2.x;
                    arrayCacheUVs[vi3].y = tempVec2.y;
                    tempVec2.y = VTemp2;
                    arrayCacheUVs[vi4].x = tempVec2.x;
                    arrayCacheUVs[vi4].y = tempVec2.y;

                }
                else
                {


                    // Rearranged mapping: u lies between the corners' y components along z, and v
                    // between their x components along y, mirrored.
                    if (messWithPosXUV)
                    {
                        float mt1 = Mathf.Lerp(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, (1f - blockPosition.y * uvModY));
                        float mt2 = Mathf.Lerp(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, (blockPosition.z + 1) * uvModZ);
                        float mt3 = Mathf.Lerp(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, (1f - ((blockPosition.y + 1) * uvModY)));
                        float mt4 = Mathf.Lerp(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, blockPosition.z * uvModZ);
                        arrayCacheUVs[vi4].x = mt4;
                        arrayCacheUVs[vi4].y = mt3;
                        arrayCacheUVs[vi1].x = mt2;
                        arrayCacheUVs[vi1].y = mt3;
                        arrayCacheUVs[vi2].x = mt2;
                        arrayCacheUVs[vi2].y = mt1;
                        arrayCacheUVs[vi3].x = mt4;
                        arrayCacheUVs[vi3].y = mt1;
                    }
                    else
                    {
                        // Default mapping as on the -X face: u follows y and v follows z across
                        // this face's Min/Max corners.
                        float UTemp1 = Mathf.Lerp(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, blockPosition.y * uvModY);
                        float UTemp2 = Mathf.Lerp(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, blockPosition.z * uvModZ);
                        float VTemp1 = Mathf.Lerp(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, (blockPosition.y + 1) * uvModY);
                        float VTemp2 = Mathf.Lerp(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, (blockPosition.z + 1) * uvModZ);

                        arrayCacheUVs[vi1].x = VTemp1;
                        arrayCacheUVs[vi1].y = VTemp2;
                        arrayCacheUVs[vi2].x = UTemp1;
                        arrayCacheUVs[vi2].y = VTemp2;
                        arrayCacheUVs[vi3].x = UTemp1;
                        arrayCacheUVs[vi3].y = UTemp2;
                        arrayCacheUVs[vi4].x = VTemp1;
                        arrayCacheUVs[vi4].y = UTemp2;

                    }

                }


            }
            arrayCacheTangents[vi1] = BlockMath.FaceTangentRight;
            arrayCacheTangents[vi2] = BlockMath.FaceTangentRight;
            arrayCacheTangents[vi3] = BlockMath.FaceTangentRight;
            arrayCacheTangents[vi4] = BlockMath.FaceTangentRight;

            arrayCacheIndices[indexIndex] = vi1;
            arrayCacheIndices[indexIndex + 1] = vi2;
            arrayCacheIndices[indexIndex + 2] = vi3;
            arrayCacheIndices[indexIndex + 3] = vi1;
            arrayCacheIndices[indexIndex + 4] = vi3;
            arrayCacheIndices[indexIndex + 5] = vi4;


        }
        else if (faceNormal.y == -1f)
        {
            // -Y face: all four vertices share y = yOffset + y * blockSize.
            arrayCacheVertices[vi1].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi1].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi1].z = zOffset + (blockPosition.z + 1) * blockSize;

            arrayCacheVertices[vi2].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi2].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi2].z = zOffset + (blockPosition.z + 1) * blockSize;

            arrayCacheVertices[vi3].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi3].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi3].z = zOffset + blockPosition.z * blockSize;

            arrayCacheVertices[vi4].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi4].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi4].z = zOffset + blockPosition.z * blockSize;

            if (doUVs)
            {
                // On an object with a detail texture, voxels with alpha above 0.9 get alpha 0.4
                // and grid UVs even when a base mesh is set. All other voxels follow the usual
                // alpha rule.
                bool detailTextureApplied = false;

                if (hasDetailTexture && voxelColour.a > 0.9f)
                {
                    detailTextureApplied = true;
                    voxelColour.a = 0.4f;
                }
                else
                {
                    if (voxelColour.a <= 0.9f)
                    {
                        voxelColour.a = 0f;
                    }
                }


                // Grid UVs mirrored along x: u = 1 - x * uvModX and v = z * uvModZ, scaled and
                // offset by entry 2.
                if (!baseMesh || detailTextureApplied)
                {
                    float UTemp1 = (blockPosition.x + 1) * uvModX;
                    float UTemp2 = blockPosition.z * uvModZ; //  for v1
                    float VTemp1 = blockPosition.x * uvModX;
                    float VTemp2 = (blockPosition.z + 1) * uvModZ;


                    UTemp1 = 1f - UTemp1;
                    VTemp1 = 1f - VTemp1;

                    //multipliers
                    UTemp1 *= uvMultipliers[2].x;
                    UTemp2 *= uvMultipliers[2].y;
                    VTemp1 *= uvMultipliers[2].x;
                    VTemp2 *= uvMultipliers[2].y;

                    //offsets
                    UTemp1 += uvOffsets[2].x;
                    UTemp2 += uvOffsets[2].y;
                    VTemp1 += uvOffsets[2].x;
                    VTemp2 += uvOffsets[2].y;

                    tempVec2.x = VTemp1;
                    tempVec2.y = VTemp2;
                    arrayCacheUVs[vi2].x = tempVec2.x;
                    arrayCacheUVs[vi2].y = tempVec2.y;
                    tempVec2.x = UTemp1;
                    arrayCacheUVs[vi1].x = tempVec2.x;
                    arrayCacheUVs[vi1].y = tempVec2.y;
                    tempVec2.y = UTemp2;
                    arrayCacheUVs[vi4].x = tempVec2.x;
                    arrayCacheUVs[vi4].y = tempVec2.y;
                    tempVec2.x = VTemp1;
                    arrayCacheUVs[vi3].x = tempVec2.x;
                    arrayCacheUVs[vi3].y = tempVec2.y;


                }
                else
                {


                    if (messWithNegYUV)
                    {
                        float mt1 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, 1f - blockPosition.x * uvModX);
                        float mt2 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, 1f - blockPosition.z * uvModZ);
                        float mt3 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, (1f - (blockPosition.x + 1) * uvModX));
                        float mt4 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, (1f - (blockPosition.z + 1) * uvModZ));
                        arrayCacheUVs[vi1].x = mt4;
                        arrayCacheUVs[vi1].y = mt3;
                        arrayCacheUVs[vi4].x = mt2;
                        arrayCacheUVs[vi4].y = mt3;
                        arrayCacheUVs[vi3].x = mt2;
                        arrayCacheUVs[vi3].y = mt1;
                        arrayCacheUVs[vi2].x = mt4;
                        arrayCacheUVs[vi2].y = mt1;
                    }
                    else
                    {
                        // Default mapping: u follows x and v follows z. The scattered writes below
                        // give vi1 (x+1, z+1), vi2 (x, z+1), vi3 (x, z) and vi4 (x+1, z), matching
                        // the positions.
                        float UTemp1 = Mathf.Lerp(baseMeshUVFaceYNegMin.x, baseMeshUVFaceYNegMax.x, blockPosition.x * uvModX);
                        float UTemp2 = Mathf.Lerp(baseMeshUVFaceYNegMin.y, baseMeshUVFaceYNegMax.y, blockPosition.z * uvModZ);
                        float VTemp1 = Mathf.Lerp(baseMeshUVFaceYNegMin.x, baseMeshUVFaceYNegMax.x, (blockPosition.x + 1) * uvModX);
                        float VTemp2 = Mathf.Lerp(baseMeshUVFaceYNegMin.y, baseMeshUVFaceYNegMax.y, (blockPosition.z + 1) * uvModZ);

                        arrayCacheUVs[vi4].x = VTemp1;
                        arrayCacheUVs[vi2].y = VTemp2;
                        arrayCacheUVs[vi3].x = UTemp1;
                        arrayCacheUVs[vi1].y = VTemp2;
                        arrayCacheUVs[vi2].x = UTemp1;
                        arrayCacheUVs[vi4].y = UTemp2;
                        arrayCacheUVs[vi1].x = VTemp1;
                        arrayCacheUVs[vi3].y = UTemp2;
                    }
                }
            }
            arrayCacheTangents[vi1] = BlockMath.FaceTangentDown;
            arrayCacheTangents[vi2] = BlockMath.FaceTangentDown;
            arrayCacheTangents[vi3] = BlockMath.FaceTangentDown;
            arrayCacheTangents[vi4] = BlockMath.FaceTangentDown;

            arrayCacheIndices[indexIndex] = vi1;
            arrayCacheIndices[indexIndex + 1] = vi2;
            arrayCacheIndices[indexIndex + 2] = vi3;
            arrayCacheIndices[indexIndex + 3] = vi1;
            arrayCacheIndices[indexIndex + 4] = vi3;
            arrayCacheIndices[indexIndex + 5] = vi4;

        }
        else if (faceNormal.y == 1f)
        {
            // +Y face: all four vertices share y = yOffset + (y + 1) * blockSize.
            arrayCacheVertices[vi2].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi2].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi2].z = zOffset + (blockPosition.z + 1) * blockSize;

            arrayCacheVertices[vi1].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi1].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi1].z = zOffset + (blockPosition.z + 1) * blockSize;

            arrayCacheVertices[vi4].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi4].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi4].z = zOffset + blockPosition.z * blockSize;

            arrayCacheVertices[vi3].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi3].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi3].z = zOffset + blockPosition.z * blockSize;


            // update UVs for this piece of geometry
            if (doUVs)
            {
                if (voxelColour.a <= 0.9f)
                {
                    voxelColour.a = 0f;
                }

                // Grid UVs mirrored on both axes: u = 1 - x * uvModX and v = 1 - z * uvModZ,
                // scaled and offset by entry 3. For example, uvModX 0.1 at x 0 gives u 1 at vi4
                // and 0.9 at vi3.
                if (!baseMesh)
                {
                    float UTemp1 = (blockPosition.x + 1) * uvModX;
                    float UTemp2 = (blockPosition.z + 1) * uvModZ;
                    float VTemp1 = blockPosition.x * uvModX;
                    float VTemp2 = blockPosition.z * uvModZ;

                    UTemp1 = 1f - UTemp1;
                    VTemp1 = 1f - VTemp1;
                    UTemp2 = 1f - UTemp2;
                    VTemp2 = 1f - VTemp2;

                    //multipliers
                    UTemp1 *= uvMultipliers[3].x;
                    UTemp2 *= uvMultipliers[3].y;
                    VTemp1 *= uvMultipliers[3].x;
                    VTemp2 *= uvMultipliers[3].y;

                    //offsets
                    UTemp1 += uvOffsets[3].x;
                    UTemp2 += uvOffsets[3].y;
                    VTemp1 += uvOffsets[3].x;
                    VTemp2 += uvOffsets[3].y;

                    tempVec2.x = VTemp1;
                    tempVec2.y = VTemp2;
                    arrayCacheUVs[vi4].x = tempVec2.x;
                    arrayCacheUVs[vi4].y = tempVec2.y;
                    tempVec2.x = UTemp1;
                    arrayCacheUVs[vi3].x = tempVec2.x;
                    arrayCacheUVs[vi3].y = tempVec2.y;
                    tempVec2.y = UTemp2;
                    arrayCacheUVs[vi2].x = tempVec2.x;
                    arrayCacheUVs[vi2].y = tempVec2.y;
                    tempVec2.x = VTemp1;
                    arrayCacheUVs[vi1].x = tempVec2.x;
                    arrayCacheUVs[vi1].y = tempVec2.y;
                }
                else
                {


                    // Rearranged mapping: u lies between the corners' y components along z,
                    // mirrored, and v between their x components along x.
                    if (messWithPosYUV)
                    {
                        float mt1 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, blockPosition.x * uvModX);
                        float mt2 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, (1f - ((blockPosition.z + 1) * uvModZ)));
                        float mt3 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, (blockPosition.x + 1) * uvModX);
                        float mt4 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, 1f - blockPosition.z * uvModZ);
                        arrayCacheUVs[vi3].x = mt4;
                        arrayCacheUVs[vi3].y = mt3;
                        arrayCacheUVs[vi2].x = mt2;
                        arrayCacheUVs[vi2].y = mt3;
                        arrayCacheUVs[vi1].x = mt2;
                        arrayCacheUVs[vi1].y = mt1;
                        arrayCacheUVs[vi4].x = mt4;
                        arrayCacheUVs[vi4].y = mt1;
                    }
                    else
                    {
                        // Default mapping: u follows x and v follows z across the +Y corners.
                        float UTemp1 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, blockPosition.x * uvModX);
                        float UTemp2 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, blockPosition.z * uvModZ);
                        float VTemp1 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, (blockPosition.x + 1) * uvModX);
                        float VTemp2 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, (blockPosition.z + 1) * uvModZ);

                        arrayCacheUVs[vi2].x = VTemp1;
                        arrayCacheUVs[vi2].y = VTemp2;
                        arrayCacheUVs[vi1].x = UTemp1;
                        arrayCacheUVs[vi1].y = VTemp2;
                        arrayCacheUVs[vi4].x = UTemp1;
                        arrayCacheUVs[vi4].y = UTemp2;
                        arrayCacheUVs[vi3].x = VTemp1;
                        arrayCacheUVs[vi3].y = UTemp2;
                    }
                }

            }
            arrayCacheTangents[vi1] = BlockMath.FaceTangentUp;
            arrayCacheTangents[vi2] = BlockMath.FaceTangentUp;
            arrayCacheTangents[vi3] = BlockMath.FaceTangentUp;
            arrayCacheTangents[vi4] = BlockMath.FaceTangentUp;


            arrayCacheIndices[indexIndex] = vi1;
            arrayCacheIndices[indexIndex + 1] = vi2;
            arrayCacheIndices[indexIndex + 2] = vi3;
            arrayCacheIndices[indexIndex + 3] = vi1;
            arrayCacheIndices[indexIndex + 4] = vi3;
            arrayCacheIndices[indexIndex + 5] = vi4;

        }
        else if (faceNormal.z == -1f)
        {
            // -Z face: all four vertices share z = zOffset + z * blockSize.
            arrayCacheVertices[vi2].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi2].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi2].z = zOffset + blockPosition.z * blockSize;

            arrayCacheVertices[vi1].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi1].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi1].z = zOffset + blockPosition.z * blockSize;

            arrayCacheVertices[vi4].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi4].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi4].z = zOffset + blockPosition.z * blockSize;

            arrayCacheVertices[vi3].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi3].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi3].z = zOffset + blockPosition.z * blockSize;

            if (doUVs)
            {
                if (voxelColour.a <= 0.9f)
                {
                    voxelColour.a = 0f;
                }

                // Grid UVs without mirroring: u = x * uvModX and v = y * uvModY, scaled and offset
                // by entry 4.
                if (!baseMesh)
                {
                    float UTemp1 = (blockPosition.x) * uvModX;
                    float UTemp2 = blockPosition.y * uvModY;
                    float VTemp1 = (blockPosition.x + 1) * uvModX;
                    float VTemp2 = (blockPosition.y + 1) * uvModY;

                    //multipliers
                    UTemp1 *= uvMultipliers[4].x;
                    UTemp2 *= uvMultipliers[4].y;
                    VTemp1 *= uvMultipliers[4].x;
                    VTemp2 *= uvMultipliers[4].y;

                    //offsets
                    UTemp1 += uvOffsets[4].x;
                    UTemp2 += uvOffsets[4].y;
                    VTemp1 += uvOffsets[4].x;
                    VTemp2 += uvOffsets[4].y;


                    tempVec2.x = VTemp1;
                    tempVec2.y = VTemp2;
                    arrayCacheUVs[vi2].x = tempVec2.x;
                    arrayCacheUVs[vi2].y = tempVec2.y;
                    tempVec2.x = UTemp1;
                    arrayCacheUVs[vi1].x = tempVec2.x;
                    arrayCacheUVs[vi1].y = tempVec2.y;
                    tempVec2.y = UTemp2;
                    arrayCacheUVs[vi4].x = tempVec2.x;
                    arrayCacheUVs[vi4].y = tempVec2.y;
                    tempVec2.x = VTemp1;
                    arrayCacheUVs[vi3].x = tempVec2.x;
                    arrayCacheUVs[vi3].y = tempVec2.y;
                }
                else
                {


                    // Rearranged mapping: u lies between the corners' y components along y,
                    // mirrored, and v between their x components along x.
                    if (messWithNegZUV)
                    {
                        float mt1 = Mathf.Lerp(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, blockPosition.x * uvModX);

                        float mt2 = Mathf.Lerp(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, (1f - (blockPosition.y + 1) * uvModY));
                        float mt3 = Mathf.Lerp(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, (blockPosition.x + 1) * uvModX);
                        float mt4 = Mathf.Lerp(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, 1f - blockPosition.y * uvModY);
                        arrayCacheUVs[vi3].x = mt4;
                        arrayCacheUVs[vi3].y = mt3;
                        arrayCacheUVs[vi2].x = mt2;
                        arrayCacheUVs[vi2].y = mt3;
                        arrayCacheUVs[vi1].x = mt2;
                        arrayCacheUVs[vi1].y = mt1;
                        arrayCacheUVs[vi4].x = mt4;
                        arrayCacheUVs[vi4].y = mt1;
                    }
                    else
                    {
                        // Default mapping: u follows x and v follows y across the -Z corners.
                        float UTemp1 = Mathf.Lerp(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, blockPosition.x * uvModX);
                        float UTemp2 = Mathf.Lerp(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, blockPosition.y * uvModY);
                        float VTemp1 = Mathf.Lerp(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, (blockPosition.x + 1) * uvModX);
                        float VTemp2 = Mathf.Lerp(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, (blockPosition.y + 1) * uvModY);

                        arrayCacheUVs[vi2].x = VTemp1;
                        arrayCacheUVs[vi2].y = VTemp2;
                        arrayCacheUVs[vi1].x = UTemp1;
                        arrayCacheUVs[vi1].y = VTemp2;
                        arrayCacheUVs[vi4].x = UTemp1;
                        arrayCacheUVs[vi4].y = UTemp2;
                        arrayCacheUVs[vi3].x = VTemp1;
                        arrayCacheUVs[vi3].y = UTemp2;
                    }


                }

            }
            arrayCacheTangents[vi1] = BlockMath.FaceTangentBack;
            arrayCacheTangents[vi2] = BlockMath.FaceTangentBack;
            arrayCacheTangents[vi3] = BlockMath.FaceTangentBack;
            arrayCacheTangents[vi4] = BlockMath.FaceTangentBack;


            arrayCacheIndices[indexIndex] = vi1;
            arrayCacheIndices[indexIndex + 1] = vi2;
            arrayCacheIndices[indexIndex + 2] = vi3;
            arrayCacheIndices[indexIndex + 3] = vi1;
            arrayCacheIndices[indexIndex + 4] = vi3;
            arrayCacheIndices[indexIndex + 5] = vi4;

        }
        else if (faceNormal.z == 1f)
        {
            // +Z face: all four vertices share z = zOffset + (z + 1) * blockSize.
            arrayCacheVertices[vi1].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi1].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi1].z = zOffset + (blockPosition.z + 1) * blockSize;

            arrayCacheVertices[vi2].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi2].y = yOffset + (blockPosition.y + 1) * blockSize;
            arrayCacheVertices[vi2].z = zOffset + (blockPosition.z + 1) * blockSize;

            arrayCacheVertices[vi3].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[vi3].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi3].z = zOffset + (blockPosition.z + 1) * blockSize;

            arrayCacheVertices[vi4].x = xOffset + (blockPosition.x + 1) * blockSize;
            arrayCacheVertices[vi4].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[vi4].z = zOffset + (blockPosition.z + 1) * blockSize;

            if (doUVs)
            {
                if (voxelColour.a <= 0.9f)
                {
                    voxelColour.a = 0f;
                }

                // Grid UVs mirrored along x: u = 1 - x * uvModX and v = y * uvModY, scaled and
                // offset by entry 5.
                if (!baseMesh)
                {
                    float UTemp1 = (blockPosition.x + 1) * uvModX;
                    float UTemp2 = (blockPosition.y) * uvModY;
                    float VTemp1 = (blockPosition.x) * uvModX;
                    float VTemp2 = (blockPosition.y + 1) * uvModY;


                    UTemp1 = 1f - UTemp1;
                    VTemp1 = 1f - VTemp1;

                    //multipliers
                    UTemp1 *= uvMultipliers[5].x;
                    UTemp2 *= uvMultipliers[5].y;
                    VTemp1 *= uvMultipliers[5].x;
                    VTemp2 *= uvMultipliers[5].y;

                    //offsets
                    UTemp1 += uvOffsets[5].x;
                    UTemp2 += uvOffsets[5].y;
                    VTemp1 += uvOffsets[5].x;
                    VTemp2 += uvOffsets[5].y;

                    tempVec2.x = UTemp1;
                    tempVec2.y = VTemp2;
                    arrayCacheUVs[vi1].x = tempVec2.x;
                    arrayCacheUVs[vi1].y = tempVec2.y;
                    tempVec2.x = VTemp1;
                    arrayCacheUVs[vi2].x = tempVec2.x;
                    arrayCacheUVs[vi2].y = tempVec2.y;
                    tempVec2.y = UTemp2;
                    arrayCacheUVs[vi3].x = tempVec2.x;
                    arrayCacheUVs[vi3].y = tempVec2.y;
                    tempVec2.x = UTemp1;
                    arrayCacheUVs[vi4].x = tempVec2.x;
                    arrayCacheUVs[vi4].y = tempVec2.y;
                }
                else
                {


                    // Rearranged mapping: u runs from Max.y toward Min.y along y, mirrored, and v
                    // between the x components along x, mirrored. Only this face interpolates
                    // between the y components in reverse order.
                    if (messWithPosZUV)
                    {
                        float mt1 = Mathf.Lerp(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, (1f - blockPosition.x * uvModX));

                        float mt2 = Mathf.Lerp(baseMeshUVFaceZPosMax.y, baseMeshUVFaceZPosMin.y, (1f - (blockPosition.y + 1) * uvModY));


                        float mt3 = Mathf.Lerp(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, (1f - (blockPosition.x + 1) * uvModX));


                        float mt4 = Mathf.Lerp(baseMeshUVFaceZPosMax.y, baseMeshUVFaceZPosMin.y, (1f - blockPosition.y * uvModY));

                        arrayCacheUVs[vi4].x = mt4;
                        arrayCacheUVs[vi4].y = mt3;
                        arrayCacheUVs[vi1].x = mt2;
                        arrayCacheUVs[vi1].y = mt3;
                        arrayCacheUVs[vi2].x = mt2;
                        arrayCacheUVs[vi2].y = mt1;
                        arrayCacheUVs[vi3].x = mt4;
                        arrayCacheUVs[vi3].y = mt1;
                    }
                    else
                    {

                        // Default mapping: u follows x and v follows y across the +Z corners.
                        float UTemp1 = Mathf.Lerp(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, blockPosition.x * uvModX);

                        float UTemp2 = Mathf.Lerp(baseMeshUVFaceZPosMin.y, baseMeshUVFaceZPosMax.y, blockPosition.y * uvModY);

                        float VTemp1 = Mathf.Lerp(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, (blockPosition.x + 1) * uvModX);
                        float VTemp2 = Mathf.Lerp(baseMeshUVFaceZPosMin.y, baseMeshUVFaceZPosMax.y, (blockPosition.y + 1) * uvModY);



                        arrayCacheUVs[vi1].x = VTemp1;
                        arrayCacheUVs[vi1].y = VTemp2;
                        arrayCacheUVs[vi2].x = UTemp1;
                        arrayCacheUVs[vi2].y = VTemp2;
                        arrayCacheUVs[vi3].x = UTemp1;
                        arrayCacheUVs[vi3].y = UTemp2;
                        arrayCacheUVs[vi4].x = VTemp1;
                        arrayCacheUVs[vi4].y = UTemp2;
                    }

                }

            }
            arrayCacheTangents[vi1] = BlockMath.FaceTangentForward;
            arrayCacheTangents[vi2] = BlockMath.FaceTangentForward;
            arrayCacheTangents[vi3] = BlockMath.FaceTangentForward;
            arrayCacheTangents[vi4] = BlockMath.FaceTangentForward;


            arrayCacheIndices[indexIndex] = vi1;
            arrayCacheIndices[indexIndex + 1] = vi2;
            arrayCacheIndices[indexIndex + 2] = vi3;
            arrayCacheIndices[indexIndex + 3] = vi1;
            arrayCacheIndices[indexIndex + 4] = vi3;
            arrayCacheIndices[indexIndex + 5] = vi4;
        }

        // Written on every call, whichever face branch ran.
        arrayCacheNormals[vi1] = faceNormal;
        arrayCacheNormals[vi2] = faceNormal;
        arrayCacheNormals[vi3] = faceNormal;
        arrayCacheNormals[vi4] = faceNormal;

        // Carries the alpha as adjusted above when doUVs is true. With doUVs false, the colour is
        // stored unchanged and the UV slots keep their earlier contents.
        arrayCacheColors[vi1] = voxelColour;
        arrayCacheColors[vi2] = voxelColour;
        arrayCacheColors[vi3] = voxelColour;
        arrayCacheColors[vi4] = voxelColour;


        // The same UV2 on all four corners, so it is constant across the face.
        arrayCacheUV2s[vi1] = voxelUV2;
        arrayCacheUV2s[vi2] = voxelUV2;
        arrayCacheUV2s[vi3] = voxelUV2;
        arrayCacheUV2s[vi4] = voxelUV2;


        // The next face starts writing at vertIndex + 4 and indexIndex + 6.
        vertIndex += 4;
        indexIndex += 6;



    }


}
