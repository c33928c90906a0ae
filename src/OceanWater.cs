/*
 * Builds an ocean surface out of a NumGridsX by NumGridsZ array of child mesh objects and keeps
 * per-grid vertex data for it. Awake first makes OceanWaterManager fill its static wave settings.
 * It then derives all per-grid vertex and index counts from CellsPerGridLength, copies the day or
 * night material, pushes the wave settings into it and builds every grid. Each grid is made of
 * unshared four-vertex quads whose vertex colours hold the quad's world xz, joined to their
 * neighbours by extra triangles. Gerstner and GerstnerFast evaluate wave sums from the same kind
 * of settings on the CPU.
 */
using UnityEngine;

public class OceanWater : MonoBehaviour {

	/// <summary>
	/// Per-tile data kept after creation; xOffset and zOffset are the tile's truncated world
	/// origin, and vertices is the local array the mesh was built from.
	/// </summary>
	public struct Grid
    {
        public GameObject gameObject;
        public Mesh mesh;
        public Vector3[] vertices;
        public int xOffset;
        public int zOffset;
	}

    /// <summary>
    /// Derived in Awake: quad positions along one side of a grid.
    /// </summary>
    int CellsPerGridLengthPlusOne;
    /// <summary>
    /// World length of one grid side; with the defaults 20 * 0.35 = 7 units.
    /// </summary>
    float GridSize;

    [Range(0.1f, 1.0f)]
    public float CellSize = 0.35f;

    /// <summary>
    /// Number of quads that get their own triangles, e.g. 20 * 20 = 400.
    /// </summary>
    int NumCellsMinusOnePerGrid;

    [Range(1, 30)]
    public int CellsPerGridLength = 20;

    // These are calcuated
    int NumCellsPerGrid;
    /// <summary>
    /// With CellsPerGridLength 20: 441 quads of 4 vertices give 1764 top vertices, plus two skirts
    /// of 40 for 1844 allocated, and 400 * 18 = 7200 indices.
    /// </summary>
    int NumVerticesPerGridTop;
    int NumVerticesPerGridSkirt;
    int NumVerticesPerGrid;
    int NumIndicesPerGrid;

    [Range(1, 80)]
    public int NumGridsX = 34;
    [Range(1, 80)]
    public int NumGridsZ = 24;
    // These are calculated
    int NumGrids;
    /// <summary>
    /// Indexed x * NumGridsZ + z.
    /// </summary>
    Grid[] grids;

    /// <summary>
    /// SetShaderProperties overwrites these with OceanWaterManager's static values, so values set
    /// here last only until Awake.
    /// </summary>
    public Vector4 _GAmplitude = new Vector4(0.3f, 0.35f, 0.25f, 0.25f);
    public Vector4 _GFrequency = new Vector4(1.3f, 1.35f, 1.25f, 1.25f);
    public Vector4 _GSteepness = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
    public Vector4 _GSpeed = new Vector4(1.2f, 1.375f, 1.1f, 1.5f);
    public Vector4 _GDirectionAB = new Vector4(0.3f, 0.85f, 0.85f, 2.5f);
    public Vector4 _GDirectionCD = new Vector4(0.1f, 0.9f, 0.5f, 0.5f);

    public Material material;
    
    /// <summary>
    /// Per-component copy so setting vectors leaves the shared asset untouched; DontSave keeps it
    /// out of saved scenes and OnDestroy frees it.
    /// </summary>
    Material materialInstance;

    Vector4 C_AB;
    Vector4 C_CD;
    /// <summary>
    /// Every vertex gets a straight-up normal and a +x tangent, matching a flat plane.
    /// </summary>
    static Vector3 Normal = new Vector3(0.0f,1.0f,0.0f);
    static Vector4 Tangent = new Vector4(1.0f,0.0f,0.0f,1.0f);

    public Material materialDay;

	void Awake ()
    {
        // Must run first so the static wave values copied into the material come from the scene's
        // manager.
        OceanWaterManager.Init();

        NumGrids = NumGridsX * NumGridsZ;

        CellsPerGridLengthPlusOne = CellsPerGridLength + 1;
        GridSize = CellsPerGridLength * CellSize;

        NumCellsMinusOnePerGrid = CellsPerGridLength * CellsPerGridLength;
        NumCellsPerGrid = CellsPerGridLengthPlusOne * CellsPerGridLengthPlusOne;
        NumVerticesPerGridTop = NumCellsPerGrid * 4;
        NumVerticesPerGridSkirt = CellsPerGridLength * 2;
        NumVerticesPerGrid = NumVerticesPerGridTop + NumVerticesPerGridSkirt + NumVerticesPerGridSkirt;
        // Each drawn quad uses six triangles: its own two, two stitching it to the +x neighbour
        // and two to the +z neighbour, so 18 indices.
        NumIndicesPerGrid = NumCellsMinusOnePerGrid * 6 * 3;

        // PirateCove.Night selects material, otherwise materialDay is copied.
        materialInstance = new Material( PirateCove.Night ? material : materialDay );
        materialInstance.hideFlags = HideFlags.DontSave;
        SetShaderProperties();
        CreateOcean();
    }
    
    

    void OnDestroy()
    {
        if( materialInstance )
        {
            DestroyImmediate( materialInstance );
            materialInstance = null;
        }
    }

    void CreateOcean()
    {
	    grids = new Grid[NumGrids];

	    for (int x = 0; x < NumGridsX; x++)
        {
            for (int z = 0; z < NumGridsZ; z++)
            {
                int gridIndex = x * NumGridsZ + z;

                // The cast truncates toward zero, so with a GridSize of 6.6 the second grid gets
                // offset 6, not 6.6; offsets equal the world origin only when these sums are whole
                // numbers.
                int xOffset = (int)(transform.position.x + x * GridSize);
                int zOffset = (int)(transform.position.z + z * GridSize);

                grids[gridIndex] = CreateGrid(xOffset, zOffset, materialInstance);
                grids[gridIndex].gameObject.transform.parent = transform;
                // localPosition uses the unrounded spacing, so meshes sit exactly GridSize apart
                // whatever the truncated offsets.
                grids[gridIndex].gameObject.transform.localPosition = new Vector3(x * GridSize, 0.0f, z * GridSize);
            }
        }

    }

    Grid CreateGrid( int xOffset, int zOffset, Material material )
    {
        Grid grid = new Grid();
        // An unnamed GameObject per grid; CreateOcean parents it under this transform afterwards.
        grid.gameObject = new GameObject();

        MeshRenderer meshRenderer = grid.gameObject.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = material;
        MeshFilter meshFilter = grid.gameObject.AddComponent<MeshFilter>();
        grid.mesh = new Mesh { };

        Vector3[] vertices = new Vector3[NumVerticesPerGrid];
        Color[] colors = new Color[NumVerticesPerGrid];
        Vector3[] normals = new Vector3[NumVerticesPerGrid];
        Vector4[] tangents = new Vector4[NumVerticesPerGrid];
        int[] trianglesIndices = new int[NumIndicesPerGrid];

        int vertIndex = 0;
        int triangleIndex = 0;

        // Walks x-major over CellsPerGridLength + 1 positions each way, writing one unshared quad
        // per position at vertIndex, +1 (+x), +2 (+z) and +3 (+x +z).
        for (int x = 0; x < CellsPerGridLengthPlusOne; x++)
        {
            for (int z = 0; z < CellsPerGridLengthPlusOne; z++)
            {
                vertices[vertIndex] = new Vector3(x * CellSize, 0.0f, z * CellSize);
                vertices[vertIndex + 1] = new Vector3((x + 1) * CellSize, 0.0f, z * CellSize);
                vertices[vertIndex + 2] = new Vector3(x * CellSize, 0.0f, (z + 1) * CellSize);
                vertices[vertIndex + 3] = new Vector3((x + 1) * CellSize, 0.0f, (z + 1) * CellSize);

                normals[vertIndex] = Normal;
                normals[vertIndex + 1] = Normal;
                normals[vertIndex + 2] = Normal;
                normals[vertIndex + 3] = Normal;

                tangents[vertIndex] = Tangent;
                tangents[vertIndex + 1] = Tangent;
                tangents[vertIndex + 2] = Tangent;
                tangents[vertIndex + 3] = Tangent;

                // All four corners share the quad's lower corner world xz in red and green, so the
                // colour is constant over the whole quad.
                Color vertColor = new Color(xOffset + vertices[vertIndex].x, zOffset + vertices[vertIndex].z, 0.0f, 1.0f);
                colors[vertIndex] = vertColor;
                colors[vertIndex + 1] = vertColor;
                colors[vertIndex + 2] = vertColor;
                colors[vertIndex + 3] = vertColor;

                // Quads in the last row and column get no triangles of their own; they exist only
                // as targets of the stitching triangles of the quads before them.
                if (x < CellsPerGridLength && z < CellsPerGridLength)
                {
                    // The quad itself, wound v0, v2, v1 and v1, v2, v3.
                    trianglesIndices[triangleIndex] = vertIndex;
                    trianglesIndices[triangleIndex + 1] = vertIndex + 2;
                    trianglesIndices[triangleIndex + 2] = vertIndex + 1;
                    trianglesIndices[triangleIndex + 3] = vertIndex + 1;
                    trianglesIndices[triangleIndex + 4] = vertIndex + 2;
                    trianglesIndices[triangleIndex + 5] = vertIndex + 3;
                    triangleIndex += 6;

                    // CellsPerGridLengthPlusOne * 4 steps to the quad at x + 1 with the same z;
                    // its corners 0 and 2 lie on this quad's corners 1 and 3, so these two
                    // triangles have zero area until those vertices move apart.
                    trianglesIndices[triangleIndex] = vertIndex + 1;
                    trianglesIndices[triangleIndex + 1] = vertIndex + 3;
                    trianglesIndices[triangleIndex + 2] = vertIndex + CellsPerGridLengthPlusOne * 4;
                    trianglesIndices[triangleIndex + 3] = vertIndex + 3;
                    trianglesIndices[triangleIndex + 4] = vertIndex + CellsPerGridLengthPlusOne * 4 + 2;
                    trianglesIndices[triangleIndex + 5] = vertIndex + CellsPerGridLengthPlusOne * 4;
                    triangleIndex += 6;

                    // vertIndex + 4 is the next quad in z; its corners 0 and 1 lie on this quad's
                    // corners 2 and 3, giving another zero-area pair along the +z edge.
                    trianglesIndices[triangleIndex] = vertIndex + 3;
                    trianglesIndices[triangleIndex + 1] = vertIndex + 2;
                    trianglesIndices[triangleIndex + 2] = vertIndex + 4;
                    trianglesIndices[triangleIndex + 3] = vertIndex + 3;
                    trianglesIndices[triangleIndex + 4] = vertIndex + 4;
                    trianglesIndices[triangleIndex + 5] = vertIndex + 4 + 1;
                    triangleIndex += 6;
                }
                // A quad is 4 vertices, increment the index by 4
                vertIndex += 4;
            }
        }

        // The mesh vertices setter copies the data, so changes to this kept array reach the mesh
        // only when it is assigned again.
        grid.vertices = vertices;
        grid.xOffset = xOffset;
        grid.zOffset = zOffset;

        grid.mesh.vertices = vertices;
        grid.mesh.normals = normals;
        grid.mesh.tangents = tangents;
        grid.mesh.colors = colors;
        grid.mesh.triangles = trianglesIndices;

        // sharedMesh makes the filter use this mesh directly, without creating an instance.
        meshFilter.sharedMesh = grid.mesh;

        return grid;

    }

    /// <summary>
    /// Walks each grid's vertices in CreateGrid's x-major order, stepping four vertices per quad
    /// and CellSize in world x and z from the grid's offsets. It then assigns the stored array back
    /// to the mesh.
    /// </summary>
    void UpdateWater()
    {

        for (int gridIndex = 0; gridIndex < NumGrids; gridIndex++ )
        {
            Grid grid = grids[gridIndex];
            Vector3[] vertices = grid.vertices;
            float x = grid.xOffset;
            int vertexIndex = 0;

            for (int i = 0; i < CellsPerGridLengthPlusOne; i++)
            {
                float z = grid.zOffset;
                for (int j = 0; j < CellsPerGridLengthPlusOne; j++)
                {
                    // Skip to the next cell, which is 4 vertices per cell
                    z += CellSize;
                    
                    vertexIndex += 4;
                }
                // We are done with this row of cells, so skip to the next x offset
                x += CellSize;
            }
            grid.mesh.vertices = vertices;
        }
    }

    /// <summary>
    /// Builds a displacement for one xz point. Each wave's phase is frequency times the point's
    /// projection on its direction plus Time.time times its speed; the x and z offsets come from
    /// cosines and y from sines.
    /// </summary>
    Vector3 Gerstner(Vector2 xzVtx, Vector4 steepness, Vector4 amp, Vector4 freq, Vector4 speed, Vector4 dirAB, Vector4 dirCD)
    {
        Vector3 offs;
        
	    Vector4 AB = new Vector4(steepness.x * amp.x * dirAB.x, steepness.x * amp.x * dirAB.y, steepness.y * amp.y *dirAB.z, steepness.y * amp.y * dirAB.w);
	    Vector4 CD = new Vector4(steepness.z * amp.z * dirAB.x, steepness.z * amp.z * dirAB.y, steepness.w * amp.w *dirAB.z, steepness.w * amp.w * dirAB.w);

        Vector4 dotABCD = new Vector4(
            freq.x * (dirAB.x * xzVtx.x + dirAB.y * xzVtx.y),
            freq.y * (dirAB.z * xzVtx.x + dirAB.w * xzVtx.y),
            freq.z * (dirCD.x * xzVtx.x + dirCD.y * xzVtx.y),
            freq.w * (dirCD.z * xzVtx.x + dirCD.w * xzVtx.y)
        );

        Vector4 TIME = Time.time * speed;

        Vector4 COS = new Vector4(Mathf.Cos(dotABCD.x + TIME.x), Mathf.Cos(dotABCD.y + TIME.y), Mathf.Cos(dotABCD.z + TIME.z), Mathf.Cos(dotABCD.w + TIME.w));
        Vector4 SIN = new Vector4(Mathf.Sin(dotABCD.x + TIME.x), Mathf.Sin(dotABCD.y + TIME.y), Mathf.Sin(dotABCD.z + TIME.z), Mathf.Sin(dotABCD.w + TIME.w));

        offs.x = Vector3.Dot(COS, new Vector4(AB.x, AB.z, CD.x, CD.z));
        offs.z = Vector3.Dot(COS, new Vector4(AB.y, AB.w, CD.y, CD.w));
        offs.y = Vector3.Dot(SIN, amp);

        return offs;
    }

    /// <summary>
    /// Height-only wave sum: four sines of frequency times projection plus speed times time, each
    /// scaled by its amplitude; e.g. at x = z = 0 and time 0 it returns 0.
    /// </summary>
    float GerstnerFast(float x, float z, Vector4 amp, Vector4 freq, Vector4 speed, Vector4 dirAB, Vector4 dirCD, float time) {
        float dot_a = freq.x * (dirAB.x * x + dirAB.y * z);
        float dot_b = freq.y * (dirAB.z * x + dirAB.w * z);
        float dot_c = freq.z * (dirCD.x * x + dirCD.y * z);
        float dot_d = freq.w * (dirCD.z * x + dirCD.w * z);

        // speed is a by-value struct copy, so scaling it here leaves the caller's vector
        // unchanged.
        speed.x *= time;
        speed.y *= time;
        speed.w *= time;
        speed.z *= time;

        return Mathf.Sin(dot_a + speed.x) * amp.x +
        Mathf.Sin(dot_b + speed.y) * amp.y +
        Mathf.Sin(dot_c + speed.z) * amp.z +
        Mathf.Sin(dot_d + speed.w) * amp.w;
    }

    /// <summary>
    /// Uses the instance wave fields, which after SetShaderProperties hold the manager's values, so
    /// it gives the same height as OceanWaterManager.YOffset at Time.time.
    /// </summary>
    float MatchShaderYOffset(float x, float y) {
        return GerstnerFast(x, y, _GAmplitude, _GFrequency, _GSpeed, _GDirectionAB, _GDirectionCD, Time.time);
    }

    void OnDrawGizmosSelected() {
        // Shows the whole ocean area as a translucent yellow box one unit tall, e.g. 238 by 168
        // units with the defaults.
        float sizeX = CellSize * CellsPerGridLength * NumGridsX;
        float sizeZ = CellSize * CellsPerGridLength * NumGridsZ;
        Gizmos.color = new Color(1, 1, 0, 0.2f);
        Gizmos.DrawCube(transform.position + new Vector3(sizeX * 0.5f, 0.5f, sizeZ * 0.5f), new Vector3(sizeX, 1f, sizeZ));
    }

    /// <summary>
    /// Also runnable from the inspector context menu; does nothing until Awake has made the
    /// material copy. Steepness is stored in the field but not sent to the material.
    /// </summary>
    [ContextMenu( "Set Shader Properties" )]
    void SetShaderProperties()
    {
        // Gerstner
        if( materialInstance )
        {
            _GAmplitude = OceanWaterManager.GAmplitude;
            _GFrequency = OceanWaterManager.GFrequency;
            _GSteepness = OceanWaterManager.GSteepness;
            _GSpeed = OceanWaterManager.GSpeed;
            _GDirectionAB = OceanWaterManager.GDirectionAB;
            _GDirectionCD = OceanWaterManager.GDirectionCD;
            materialInstance.SetVector( "_GAmplitude", OceanWaterManager.GAmplitude );
            materialInstance.SetVector( "_GFrequency", OceanWaterManager.GFrequency );
            materialInstance.SetVector( "_GSpeed", OceanWaterManager.GSpeed );
            materialInstance.SetVector( "_GDirectionAB", OceanWaterManager.GDirectionAB );
            materialInstance.SetVector( "_GDirectionCD", OceanWaterManager.GDirectionCD );
        }
    }
}
