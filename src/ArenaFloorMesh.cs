/*
 * Builds a flat, upward-facing floor mesh for a 20 by 30 tile grid and swaps it in for a
 * placeholder renderer. CreateFloorMesh reads tile centres from FloorGrid's static GetTilePosition
 * and trap flags from the scene's FloorGrid. It lays down a left border quad from min to the first
 * column and, for each column, a filler strip toward the next column plus one quad per tile. It
 * finishes with a right border quad out to max. Tiles holding a trap inside the oval are shortened
 * so their own cell is left open. The mesh belongs to this component and is destroyed by ClearMesh
 * or OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArenaFloorMesh : MonoBehaviour
{
    /// <summary>
    /// Per-tile size pair recorded by AddGapInfo.
    /// </summary>
    public class Gap
    {
        public float x;
        public float z;

        public Gap(float sizeX, float sizeZ)
        {
            x = sizeX;
            z = sizeZ;
        }
    }

    Mesh floorMesh;

    /// <summary>
    /// Indexed [x, z] with x in 0..19 and z in 0..29; AddGapInfo with indices outside that range
    /// throws.
    /// </summary>
    public Gap[,] gaps = new Gap[20, 30];

    /// <summary>
    /// Outer corners of the floor. The border quads and the first and last tile rows stretch out to
    /// these, and the first vertex uses min as given, including its y.
    /// </summary>
    public Vector3 min;
    public Vector3 max;

    public Renderer placeholderFloor;

    void Start()
    {
        
    }

    private void OnDestroy()
    {
        if (floorMesh != null)
        {
            // A mesh made with new Mesh is not freed along with the GameObject, so it is destroyed
            // explicitly here.
            DestroyImmediate(floorMesh);
            floorMesh = null;
        }
    }

    public void AddGapInfo(int x, int z, float sizeX, float sizeZ)
    {
        gaps[x, z] = new Gap(sizeX, sizeZ);
    }

    public void CreateFloorMesh()
    {
        // placeholderFloor must be assigned, and a FloorGrid must exist in the scene for the
        // HasTrap calls below.
        placeholderFloor.enabled = false;

        FloorGrid floorGrid = FindObjectOfType<FloorGrid>();

        floorMesh = new Mesh();

        Vector3 tileMin = FloorGrid.GetTilePosition(0, 0);
        Vector3 tileMax = FloorGrid.GetTilePosition(19, 29);
        float tileSize = 1.8999999f;
        // Each tile quad reaches halfTileSize on either side of the tile centre in x.
        float halfTileSize = tileSize * 0.5f;
        int lastTileZ = 29;

        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();

        vertices.Add(min);
        vertices.Add(new Vector3(tileMin.x - halfTileSize, 0.0f, min.z));
        vertices.Add(new Vector3(tileMin.x - halfTileSize, 0.0f, max.z));
        vertices.Add(new Vector3(min.x, 0.0f, max.z));
        // 4 vertices so far, so this quad's triangles are 0,2,1 and 0,3,2.
        AddQuad(ref triangles, vertices.Count);

        for (int x = 0; x < 20; x ++)
        {
            Vector3 posMinX = FloorGrid.GetTilePosition(x, 0);
            Vector3 posMaxX = FloorGrid.GetTilePosition(x + 1, 0);

            // Covers the strip between the right edge of column x and the left edge of column x+1,
            // across the full depth min.z to max.z.
            vertices.Add(new Vector3(posMinX.x + halfTileSize, 0.0f, min.z));
            vertices.Add(new Vector3(posMaxX.x - halfTileSize, 0.0f, min.z));
            vertices.Add(new Vector3(posMaxX.x - halfTileSize, 0.0f, max.z));
            vertices.Add(new Vector3(posMinX.x + halfTileSize, 0.0f, max.z));
            AddQuad(ref triangles, vertices.Count);

            for (int z = 0; z < 30; z ++)
            {
                Vector3 posMin = FloorGrid.GetTilePosition(x, z);
                // The first row starts at min.z instead of half a tile before the tile centre:
                // this posMin.z minus halfTileSize equals min.z.
                if (z == 0) posMin = new Vector3(posMin.x, 0.0f, min.z + halfTileSize);

                Vector3 posMax;
                // The last row extends to max.z, since the quad's far edge is posMax.z minus
                // halfTileSize.
                if (z == lastTileZ) posMax = new Vector3(posMin.x, 0.0f, max.z + halfTileSize);
                else posMax = FloorGrid.GetTilePosition(x, z + 1);


                // For a trap tile inside the oval, the quad starts at the tile's far edge instead
                // of its near edge. Only the spacing up to the next tile is covered, and the trap
                // cell stays open.
                if (floorGrid.HasTrap(x, z) && FloorGrid.PositionInsideOval(posMin.x, posMin.z))
                {
                    vertices.Add(new Vector3(posMin.x - halfTileSize, 0, posMin.z + halfTileSize));
                    vertices.Add(new Vector3(posMin.x + halfTileSize, 0, posMin.z + halfTileSize));
                    vertices.Add(new Vector3(posMin.x + halfTileSize, 0, posMax.z - halfTileSize));
                    vertices.Add(new Vector3(posMin.x - halfTileSize, 0, posMax.z - halfTileSize));
                }
                else
                {
                    vertices.Add(new Vector3(posMin.x - halfTileSize, 0, posMin.z - halfTileSize));
                    vertices.Add(new Vector3(posMin.x + halfTileSize, 0, posMin.z - halfTileSize));
                    vertices.Add(new Vector3(posMin.x + halfTileSize, 0, posMax.z - halfTileSize));
                    vertices.Add(new Vector3(posMin.x - halfTileSize, 0, posMax.z - halfTileSize));
                }

                
                // Every branch adds exactly four vertices in the order min-min, max-min, max-max,
                // min-max, which AddQuad relies on.
                AddQuad(ref triangles, vertices.Count);
            }
        }

        vertices.Add(new Vector3(tileMax.x + halfTileSize, 0.0f, min.z));
        vertices.Add(new Vector3(max.x, 0.0f, min.z));
        vertices.Add(max);
        vertices.Add(new Vector3(tileMax.x + halfTileSize, 0.0f, max.z));
        AddQuad(ref triangles, vertices.Count);

        // The floor lies flat at y 0, so every vertex shares the up normal. The total is 4 × (1 +
        // 20 + 600 + 1) = 2488 vertices, well within 16-bit indices.
        Vector3 normalUp = Vector3.up;
        int numVertices = vertices.Count;
        Vector3[] normals = new Vector3[numVertices];
        for (int i = 0; i < numVertices; ++i)
        {
            normals[i] = normalUp;
        }

        floorMesh.vertices = vertices.ToArray();
        floorMesh.normals = normals;
        floorMesh.triangles = triangles.ToArray();

        // Bounds are recalculated after the vertices are set, so culling uses the new extent.
        floorMesh.RecalculateBounds();

        GetComponent<MeshFilter>().sharedMesh = floorMesh;

    }

    /// <summary>
    /// Triangulates the last four vertices added. The winding (0,2,1) and (0,3,2) runs clockwise
    /// when seen from above, which Unity draws as front-facing, so the floor is visible from above.
    /// </summary>
    void AddQuad(ref List<int> triangles, int count)
    {
        triangles.Add(count - 4);
        triangles.Add(count - 2);
        triangles.Add(count - 3);
        triangles.Add(count - 4);
        triangles.Add(count - 1);
        triangles.Add(count - 2);
    }

    public void ClearMesh()
    {
        if (floorMesh != null)
        {
            DestroyImmediate(floorMesh);
            floorMesh = null;
        }
    }

    public void CreateFloorMeshNoFuckOff()
    {
        floorMesh = new Mesh();

        // quadGaps collects the non-null Gap entries of one x column and is cleared before the
        // next column.
        List<Gap> quadGaps = new List<Gap>(4);
        for (int x = 0; x < 20; x ++)
        {
            for (int z = 0; z < 30; z ++)
            {
                Gap gap = gaps[x, z];
                if (gap != null) quadGaps.Add(gap);
            }
            quadGaps.Clear();
        }

        


        GetComponent<MeshFilter>().sharedMesh = floorMesh;
    }
}
