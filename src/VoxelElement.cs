/*
 * Turns a width × height × depth grid of block bytes into Unity meshes and colliders for a voxel
 * body that is linked to other bodies by connections, and can split that body into separate
 * elements. CreateMeshes visits every solid cell and writes a quad for each side whose neighbour
 * is empty or outside the grid. The quads collect in static scratch arrays, and AddMesh moves them
 * into pooled arrays each time about 60,000 vertices have built up. The first mesh is shown on
 * this object and each later one on a child object. SeparateChunks groups touching blocks with
 * BuildChunkList, moves every group after the first into a new element through Clone, and
 * redirects connections on both sides. The scratch arrays and their counters are static, so one
 * build must finish before another starts; CreateMeshes runs Init itself the first time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ExecuteInEditMode makes OnEnable, OnDestroy and the other Unity callbacks run in the editor as
/// well, so the component fetches or adds its MeshFilter, MeshRenderer and MeshCollider as soon as
/// it is enabled in a scene.
/// </summary>
[ExecuteInEditMode]
public class VoxelElement : MonoBehaviour
{
	/// <summary>
	/// Block value 0 means no block here: the cell gets no faces, and any solid neighbour draws a
	/// face towards it in its palette colour.
	/// </summary>
	public const byte VoxelType_Empty = 0;
	/// <summary>
	/// 255 also means no block, but marks the outside. GetSurroundingBlockTypes reports it for
	/// every neighbour beyond the grid edge, and faces towards it count as outer faces, which are
	/// the only ones that can get skin colour or skin texture.
	/// </summary>
	public const byte VoxelType_EmptyOuter = 255;
	/// <summary>
	/// CreateMeshes flushes after a cell once vertIndex reaches this. vertIndex grows in steps of 4
	/// and a cell adds at most 6 faces, so before a flush it is at most 59968, and the scratch
	/// arrays peak at 59968 + 24 = 59992 vertices, under CachedVertexArraysLength.
	/// </summary>
	private const int MaxVerticesPerMesh = 59970;
	/// <summary>
	/// Slots in meshes and subMeshObjects. One build must produce no more than this many meshes,
	/// because numMeshes indexes those arrays directly.
	/// </summary>
	private const int MaxMeshes = 24;
	/// <summary>
	/// Bit flags that SetBlockTypeInfo combines into one byte per entry of blockTypeInfo;
	/// CreateMeshes tests only the NoSkin bit.
	/// </summary>
	private const byte BlockTypeInfo_Invisible = 1;
	private const byte BlockTypeInfo_Bone = 2;
	private const byte BlockTypeInfo_Brain = 4;
	private const byte BlockTypeInfo_Hair = 8;
	private const byte BlockTypeInfo_NoSkin = 16;

	/// <summary>
	/// Scratch sizes. Each face uses 4 vertices and 6 indices, so indices need 1.5 times the vertex
	/// count, and twice the vertex length leaves room for that.
	/// </summary>
	private const int CachedVertexArraysLength = 60000;
	private const int CachedIndexArraysLength = 60000 * 2;

	[HideInInspector]
	public byte[] blocks;
	/// <summary>
	/// Optional per-cell bytes parallel to blocks; CreateMeshes indexes them only when the array is
	/// present and non-empty.
	/// </summary>
	[HideInInspector]
	public byte[] blockEffects;
	/// <summary>
	/// Flag byte per block type. CreateMeshes reads it at block - 1, and SetBlockTypeInfo writes it
	/// at the colourMap entry of each colour.
	/// </summary>
	public byte[] blockTypeInfo = new byte[256];

	/// <summary>
	/// Selects a row in VoxelElementManager.ColourPalettes and SpecGlossPalettes; CreateMeshes
	/// reads the colour at block - 1 and the spec/gloss pair at block.
	/// </summary>
	public ushort palette;	// index to get palette for colours
	/// <summary>
	/// SetBlockTypeInfo translates each block type's colour number through this to find its
	/// blockTypeInfo slot; Clone gives the new element the same array reference.
	/// </summary>
	public byte[] colourMap; // map of the blocks colours
	/// <summary>
	/// Edge length of one cell in local units. The default works out to 0.04, so a cell at x = 2
	/// with xOffset 0 has its +X face at 3 * 0.04 = 0.12.
	/// </summary>
	public float blockSize = 0.16f * 0.25f;	// Size of the blocks in this object

	/// <summary>
	/// These three fix the layout of blocks, which is x * height * depth + y * depth + z with z
	/// varying fastest. They must stay in step with the length of blocks, and Init or CreateMeshes
	/// must run after a change to recompute heightTimesDepth.
	/// </summary>
	public int width  = 10;	// I think this is number of elements in the X axis
	public int height = 10;	// elements in the Y axis
	public int depth  = 10;	// elements in the Z axis

	/// <summary>
	/// Picks which six-entry UV table the textured face builders sample; a value not listed in
	/// their switch falls back to BasicCubeMapUV.
	/// </summary>
	public UVType uvType = UVType.CubeMap;
	/// <summary>
	/// hasSkin turns on skin treatment for outer faces of blocks without the NoSkin flag. textured
	/// replaces the tinted skin colour with white plus texture UVs, and secondTexture is passed to
	/// the builders as separatePosZTex.
	/// </summary>
	public bool hasSkin;
	public bool textured;
	public bool secondTexture;
	/// <summary>
	/// Added to every vertex and gizmo position after scaling by blockSize, which shifts the whole
	/// grid in local space.
	/// </summary>
	public float xOffset;
	public float yOffset;
	public float zOffset;
	/// <summary>
	/// zUp picks the ZUp face builder for the X faces, and zUpTex picks it for the Y and Z faces.
	/// For +X, !zUpTex is also passed as flipPosX.
	/// </summary>
	public bool zUp = false;
	public bool zUpTex = false;
	/// <summary>
	/// Per-side flags that exchange which grid axis feeds u and which feeds v in the textured
	/// builders.
	/// </summary>
	public UVFixes uvFixes;
	/// <summary>
	/// heightTimesDepth is the index stride between x slices and is recomputed by Init and
	/// CreateMeshes. The reciprocals turn a cell coordinate into its 0..1 fraction of the grid for
	/// texture lookups; for example, x = 3 of width 10 starts at 0.3.
	/// </summary>
	private int heightTimesDepth;
	private float widthRecip;
	private float heightRecip;
	private float depthRecip;

	// animation related
	public Connection[] connections = null;
	/// <summary>
	/// Number of slots in connections that every loop walks. OnEnable sets it from the array length
	/// and Clone sets it on the new element, so any code that replaces connections must update it
	/// too.
	/// </summary>
	private int numConnections;
	public Joint joint = null;			// joint for connection to parent
	public Enemy enemy = null;

	/// <summary>
	/// Recomputed by ScanConnections; RemoveConnection clears hasParent when the parent link is
	/// removed.
	/// </summary>
	public bool hasParent = false;
	public int numChildren = 0;
	/// <summary>
	/// baseBlocks[i] and baseBlocksConnections[i] form pairs, so both arrays must have the same
	/// length. BuildChunkList uses them to tie each connection to the chunk that contains its
	/// block.
	/// </summary>
	public int[] baseBlocks;							// place in the voxel array of the blocks of the connection to a parent / other object
	public int[] baseBlocksConnections;				// connection index for each baseblock above
													
	// Color in gamespace
	public Color skinColourMin = new Color(0.0f, 0.0f, 0.0f, 1.0f);
	/// <summary>
	/// CreateMeshes lerps each of r, g and b between these two, without clamping, using one random
	/// fraction per cell; alpha is not taken from either.
	/// </summary>
	public Color skinColourMax = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	/// <summary>
	/// Scratch colour overwritten for each skin cell. Its alpha stays 1 because only r, g and b are
	/// ever written.
	/// </summary>
	private Color blockSkinColour = new Color(0.0f, 0.0f, 0.0f, 1.0f);

	// mesh collection stuff
	private static Color ColorWhite = Color.white;
	private	bool hasAssignedMesh = false;
	private Mesh currentMesh;
	/// <summary>
	/// meshes[0] is shown by this object's own filter and collider, and each later slot i by
	/// subMeshObjects[i]. Slots keep their Mesh between builds so that AddMesh can clear and refill
	/// it.
	/// </summary>
	private Mesh[] meshes;
	private int numMeshes = 0;
	private GameObject[] subMeshObjects;	// meshes that for whatever reason shouldn't be seperated need their own object
	private MeshFilter thisMeshFilter;
	private MeshRenderer thisMeshRenderer;
	/// <summary>
	/// AddMesh assigns mesh 0 to this collider and toggles convex off and on after each refill.
	/// </summary>
	public MeshCollider thisMeshCollider;

	/// <summary>
	/// Cleared by both RemoveConnection overloads when the parent link is removed.
	/// </summary>
	public bool connectedToEnemy = true;

	#region Mesh caches
	/// <summary>
	/// Pools indexed by size class: entry i holds (i + 1) * 1024 elements. This lets AddMesh hand
	/// Unity an array at least as long as the vertex count without allocating on each build.
	/// </summary>
	public static Vector2[][] Vector2ArrayCache;
	public static Vector2[][] Vector2ArrayCache2;
	public static Vector3[][] Vector3ArrayCache;
	public static Vector4[][] Vector4ArrayCache;
	public static Color[][] ColorArrayCache;
	/// <summary>
	/// Entry i holds (i + 1) * 512 triangles, that is (i + 1) * 1536 ints.
	/// </summary>
	public static int[][] IndexArrayCache;

	/// <summary>
	/// Scratch arrays that the face builders write into at vertIndex and indexIndex; AddMesh copies
	/// the filled prefix out and then resets both counters.
	/// </summary>
	public static Vector2[] arrayCacheUVs;
	public static Vector2[] arrayCacheUV2s;
	public static Vector3[] arrayCacheVertices;
	public static Vector3[] arrayCacheNormals;
	public static Vector4[] arrayCacheTangents;
	public static Color[] arrayCacheColors;
	public static int[] arrayCacheIndices;

	/// <summary>
	/// Static, so every element shares them: a build on one element must finish before a build on
	/// another starts.
	/// </summary>
	private static int vertIndex = 0;
	private static int indexIndex = 0;

	#endregion

	#region Graph Object Generation temp vars

	/// <summary>
	/// Set by InitGlobals, so only the first Init in the process allocates the pools.
	/// </summary>
	private static bool GlobalsInitialised = false;
	/// <summary>
	/// Number of chunks found by the last BuildChunkList run.
	/// </summary>
	private static int NumSeparateGroups = 0;
	/// <summary>
	/// Indexed by connection index: the chunk containing that connection's base block, or null if
	/// there is none. Its 64 slots mean numConnections must not exceed 64 when chunks are built.
	/// </summary>
	private static BlockChunk [] ConnectionGroups = new BlockChunk [64];
	/// <summary>
	/// Live chunks of the current BuildChunkList run, in creation order with merged chunks removed.
	/// </summary>
	private static List<BlockChunk> BlockGroups = new List<BlockChunk>(5);
	/// <summary>
	/// Chunks removed by merges, reused by later runs so that their block arrays need not be
	/// allocated again.
	/// </summary>
	private static Queue<BlockChunk> BlockGroupsCache = new Queue<BlockChunk>(50);
	/// <summary>
	/// Indices of the connections that move to one clone. It has 10 slots, so a chunk must carry no
	/// more than 10 connections.
	/// </summary>
	private static int[] ConnectionCache = new int[10];

	#endregion

	#region Tempo Variables (No idea what these things do)
	#region Common UV Types
	/// <summary>
	/// Each entry is (u origin, v origin, u scale, v scale) for one side: a grid fraction t maps to
	/// origin + scale * t, so a negative scale runs the texture backwards. The standard builder
	/// reads row 0 for -Y, 1 for +Z, 2 for +Y, 3 for -Z, 4 for -X and 5 for +X; the ZUp builder
	/// uses a different assignment.
	/// </summary>
	public static Vector4[] BasicCubeMapUV = new Vector4[] {
		new Vector4(0.625f, 0.0f, -0.25f, 0.25f), 		// front
		new Vector4(0.625f, 0.25f, -0.25f, 0.25f), 		// back
		new Vector4(0.625f, 0.75f, -0.25f, -0.25f), 	// up
		new Vector4(0.625f, 1.0f, -0.25f, -0.25f),		// down
		new Vector4(0.875f, 0.25f, -0.25f, 0.25f), 		// left
		new Vector4(0.125f, 0.25f, 0.25f, 0.25f),		// right
	};

	/// <summary>
	/// Same six-row layout as BasicCubeMapUV, selected by UVType.HumanHead.
	/// </summary>
	public static Vector4[] HumanHeadUV = new Vector4[] {
		new Vector4(0.6341005f, 0.01377079f, -0.2576968f, 0.23831831f), 		// front
		new Vector4(0.6341005f, 0.2520891f, -0.2576968f, 0.2463079f), 		// back
		new Vector4(0.6341005f, 0.7367826f, -0.2576968f, -0.2383856f), 	// up
		new Vector4(0.6341005f, 0.9831323f, -0.2576968f, -0.2463497f),		// down
        new Vector4(0.8724815f, 0.2520891f, -0.238379f, 0.2463079f), 		// left
		new Vector4(0.1380699f, 0.2520891f, 0.2383358f, 0.2463079f),		// right
	};

	/// <summary>
	/// Same layout, selected by UVType.HumanBody.
	/// </summary>
	public static Vector4[] HumanBodyUV = new Vector4[] {
		new Vector4(0.3106068f, 0.6353741f, -0.1728507f, 0.2150366f), 		// front
		new Vector4(0.3104901f, 0.8504107f, -0.1729142f, 0.1344968f), 		// back
		new Vector4(0.4450181f, 0.6354703f, 0.1727483f, 0.2149404f), 	// up
		new Vector4(0.3106068f, 0.6353741f, -0.1725636f, -0.134786f),		// down
		new Vector4(0.3106068f, 0.6353741f, 0.1344112f, 0.2150366f), 		// left
		new Vector4(0.1379117f, 0.635342f, -0.1345625f, 0.2150687f),		// right
	};
	/// <summary>
	/// The limb tables follow the same layout. Each is chosen by the UVType case for the same body
	/// part, and the plain Arm and Leg values choose the Upper tables.
	/// </summary>
	public static Vector4[] HumanUpperLeftArmUV = new Vector4[] {
		new Vector4(0.5332277f, 0.3420486f, -0.1443908f, -0.04813045f),
		new Vector4(0.3405303f, 0.3906311f, 0.04873383f, 0.04891968f), // back
		new Vector4(0.5332604f, 0.390526f, -0.1439962f, 0.04902482f), // up
		new Vector4(0.5332277f, 0.3420486f, 0.04813004f, 0.04837221f),		// down
		new Vector4(0.5332277f, 0.3420486f, -0.144358f, 0.04847735f), // left
		new Vector4(0.5340167f, 0.4887128f, -0.1447525f, -0.04916203f),		// right
	};
	
	public static Vector4[] HumanUpperRightArmUV = new Vector4[] {
		new Vector4(0.588717f, 0.188392f, -0.146275f, -0.04859024f),
		new Vector4(0.3939481f, 0.2374812f, 0.04896879f, 0.04872382f), // back
		new Vector4(0.5889031f, 0.237421f, -0.1459862f, 0.04878408f), // up
		new Vector4(0.588717f, 0.188392f, 0.04872406f, 0.04896873f),		// down
		new Vector4(0.588717f, 0.188392f, -0.1459861f, 0.04902899f), // left
		new Vector4(0.5886143f, 0.1398016f, -0.1462753f, -0.04883498f),		// right
	};

	public static Vector4[] HumanLowerLeftArmUV = new Vector4[] {
		new Vector4(0.5360563f, 0.2930812f, 0.04882169f, 0.04645646f),
		new Vector4(0.584796f, 0.2929954f, 0.1592425f, 0.04626203f), // back
		new Vector4(0.7448102f, 0.4358017f, 0.04865766f, -0.04662788f), // up
		new Vector4(0.5856495f, 0.4360821f, 0.1588774f, -0.04724312f),		// down
		new Vector4(0.5856495f, 0.4360821f, 0.1592467f, 0.04845953f), // left
		new Vector4(0.5852658f, 0.3889086f, 0.1587727f, -0.04965115f),		// right
	};

	public static Vector4[] HumanLowerRightArmUV = new Vector4[] {
		new Vector4(0.8543995f, 0.08846205f, -0.0501442f, 0.04782695f),
		new Vector4(0.8042837f, 0.08843225f, -0.1636834f, 0.04775989f), // back
		new Vector4(0.5927139f, 0.1862799f, 0.04788637f, -0.05008775f), // up
		new Vector4(0.804f, 0.2342583f, -0.1635468f, -0.0478875f),		// down
		new Vector4(0.804f, 0.2342583f, -0.1636453f, 0.05014777f), // left
		new Vector4(0.8041082f, 0.1864033f, -0.1635079f, -0.05021113f),		// right
	};

	public static Vector4[] HumanUpperLeftLegUV = new Vector4[] {
		new Vector4(0.2143059f, 0.3206446f, -0.05430639f, 0.1734458f),
		new Vector4(0.05606324f, 0.5444521f, 0.05422503f, -0.05036753f), // back
		new Vector4(0.05606324f, 0.3221092f, 0.05422503f, 0.1719754f), // up
		new Vector4(0.05606324f, 0.2724795f, 0.05422503f, 0.04889166f),		// down
		new Vector4(0.006433672f, 0.3221092f, 0.04962957f, 0.1727133f), // left
		new Vector4(0.1599995f, 0.3206388f, -0.04971122f, 0.1734457f),		// right
	};

	public static Vector4[] HumanUpperRightLegUV = new Vector4[] {
		new Vector4(0.8649859f, 0.7051567f, -0.05401051f, 0.1718565f),
		new Vector4(0.7075973f, 0.9264355f, 0.05393887f, -0.04936779f), // back
		new Vector4(0.7075973f, 0.7052656f, 0.05393887f, 0.171802f), // up
		new Vector4(0.7075973f, 0.6558979f, 0.05393887f, 0.04936773f),		// down
		new Vector4(0.6582295f, 0.7052656f, 0.04936779f, 0.171802f), // left
		new Vector4(0.8109756f, 0.7052112f, -0.04943943f, 0.1718565f),		// right
	};

	public static Vector4[] HumanLowerLeftLegUV = new Vector4[] {
		new Vector4(0.1853023f, 0.2245972f, -0.04704306f, -0.04488321f),
		new Vector4(0.1853554f, 0.1796428f, 0.1619848f, -0.04711409f), // back
		new Vector4(0.3472341f, 0.2245972f, 0.04488298f, 0.0470428f), // up
		new Vector4(0.1853023f, 0.2245972f, 0.1619318f, 0.0470428f),		// down
		new Vector4(0.1853023f, 0.2245972f, 0.1619848f, -0.04495437f), // left
		new Vector4(0.1853023f, 0.27164f, 0.1619318f, 0.04488319f),		// right
	};

	public static Vector4[] HumanLowerRightLegUV = new Vector4[] {
		new Vector4(0.9452378f, 0.6003127f, 0.04845881f, -0.04623401f),
		new Vector4(0.9454656f, 0.5541507f, -0.1665772f, -0.04838657f), // back
		new Vector4(0.7784327f, 0.6003126f, -0.04623419f, 0.04845881f), // up
		new Vector4(0.9452378f, 0.6003127f, -0.166805f, 0.0484587f),		// down
		new Vector4(0.9452378f, 0.6003127f, -0.1665773f, -0.04616201f), // left
		new Vector4(0.9452378f, 0.6487714f, -0.166805f, 0.04623401f),		// right
	};

	/// <summary>
	/// Same layout, selected by UVType.HumanHips.
	/// </summary>
	public static Vector4[] HumanHipsUV = new Vector4[] {
		new Vector4(0.1340669f, 0.08147838f, -0.1309517f, 0.04047816f),		// front
		new Vector4(0.1340669f, 0.1219565f, -0.1309517f, 0.07797626f),			// back
		new Vector4(0.2120431f, 0.08147838f, 0.1309517f, 0.04047816f),			// up
		new Vector4(0.1340669f, 0.08147838f, -0.1309517f, -0.07797609f),			// down
		new Vector4(0.1340669f, 0.08147838f, 0.07797618f, 0.04047816f),			// left
		new Vector4(0.4209711f, 0.08147838f, -0.07797632f, 0.04047816f),			// right
	};
	#endregion

	#endregion

	// constantly make sure we have a MeshFilter
	private void OnEnable()
	{
		// Fetching or adding all three components here lets the other methods use thisMeshFilter,
		// thisMeshRenderer and thisMeshCollider without null checks. Clone relies on this having
		// run inside AddComponent.
		thisMeshFilter = GetComponent<MeshFilter>();
		if( thisMeshFilter == null )
		{
			thisMeshFilter = gameObject.AddComponent<MeshFilter>();
		}
		thisMeshRenderer = GetComponent<MeshRenderer>();
		if( thisMeshRenderer == null )
		{
			thisMeshRenderer = gameObject.AddComponent<MeshRenderer>();
		}
		thisMeshCollider = GetComponent<MeshCollider>();
		if( thisMeshCollider == null )
		{
			thisMeshCollider = gameObject.AddComponent<MeshCollider>();
		}
		// Empty arrays instead of null keep the loops in BuildChunkList, OnDrawGizmosSelected and
		// ScanConnections valid for an element that has no connections.
		if( baseBlocks == null )
		{
			baseBlocks = new int[0];
		}
		if( baseBlocksConnections == null )
		{
			baseBlocksConnections = new int[0];
		}
		if( connections == null )
		{
			connections = new Connection[0];
		}
		numConnections = connections.Length;
		// Null when the object has no Joint; the RemoveConnection overloads check for that before
		// destroying it.
		joint = GetComponent<Joint>();
	}

	// Dumb but whatever
	public void Init()
	{
		// Allocates the per-element mesh slots, and the shared pools once per process, then
		// builds. If blocks is null, it fills a width * height * depth grid with random 0 or 1
		// values as test data, so about half the cells are solid.
		if( !GlobalsInitialised )
		{
			InitGlobals();
		}

		meshes = new Mesh[MaxMeshes];
		subMeshObjects = new GameObject[MaxMeshes];
		numMeshes = 0;
		heightTimesDepth = height * depth;

		if( blocks == null)
		{
			// default to a my standard test box type thing
			blocks = new byte[width * heightTimesDepth];
			for( int i = 0; i < blocks.Length; i++)
			{
				blocks[i] = (Random.value > 0.5f) ? (byte)1 : (byte)0;
			}
		}
		// Connections are scanned before the build. ClearMeshes then sets numMeshes to 0, so
		// CreateMeshes treats every mesh slot as new and creates child objects for all meshes
		// after the first.
		ScanConnections();
        ClearMeshes();
        CreateMeshes();
	}

	// for quick testing
	private void OnDestroy()
	{
		// Meshes made with new Mesh() are not freed along with the GameObject, so this destroys
		// them and the child objects that show them.
		ClearMeshes();
	}

	/// <summary>
	/// Destroys the meshes from startIndex upward and the child objects that show them, then sets
	/// numMeshes to startIndex. Slot 0 has no child object because mesh 0 lives on this object.
	/// Slots are not set to null, but Unity's == treats a destroyed object as null, so AddMesh
	/// makes a new Mesh there on the next build.
	/// </summary>
	private void ClearMeshes(int startIndex = 0)
	{
		if( meshes != null )
		{
			for( int i = startIndex; i < MaxMeshes; i++ )
			{
				if( meshes[i] != null )
				{
					DestroyImmediate(meshes[i]);
					if( i > 0 )
					{
						Destroy(subMeshObjects[i]);
					}
				}
			}
		}
		numMeshes = startIndex;
	}

	/// <summary>
	/// Builds one flag byte per colour of each block type from its visible, bone, brain, hair and
	/// noSkin settings. Each colour number goes through colourMap, so colourMap must be set and
	/// must cover every colour listed. A colour shared by two types ends up with the later type's
	/// flags, because each write replaces the whole byte.
	/// </summary>
	public void SetBlockTypeInfo(VoxelAsset voxelAsset)
	{
		for( int i = 0; i < voxelAsset.blockTypes.Length; i++)
		{
			for( int j = 0; j < voxelAsset.blockTypes[i].colours.Length; j++)
			{
				byte info = 0;

				// The bit is inverted: it is set for a type that is not visible.
				if( !voxelAsset.blockTypes[i].visible) info |= BlockTypeInfo_Invisible;
				if( voxelAsset.blockTypes[i].bone) info |= BlockTypeInfo_Bone;
				if( voxelAsset.blockTypes[i].brain) info |= BlockTypeInfo_Brain;
				if( voxelAsset.blockTypes[i].hair) info |= BlockTypeInfo_Hair;
				if( voxelAsset.blockTypes[i].noSkin) info |= BlockTypeInfo_NoSkin;

				blockTypeInfo[colourMap[voxelAsset.blockTypes[i].colours[j]]] = info;
			}
		}
	}

	/// <summary>
	/// Recounts hasParent and numChildren from connections. Empty slots are skipped, and a slot
	/// whose other element is gone is logged and cleared. A second parent is logged but still
	/// leaves hasParent true, and it does not count as a child.
	/// </summary>
	private void ScanConnections()
	{
		hasParent = false;
		numChildren = 0;
		for( int i = 0; i < numConnections; i++)
		{
			if( connections[i] == null ) continue;

			if( connections[i].other == null ) 
			{
				Debug.LogError("null Connection. This shouldn't happen here");
				connections[i] = null;
				continue;
			}
			else if( connections[i].otherIsParent)
			{
				if( hasParent )
				{
					Debug.LogError("Multiple parents aren't allowed for voxel objects");
				}
				hasParent = true;
			}
			else
			{
				numChildren++;
			}
		}
	}

	/// <summary>
	/// Splits this element into one element per group of face-touching blocks. The chunk left at
	/// index 0 of BlockGroups stays here; every later chunk is copied into a clone, gets its meshes
	/// built, and is then emptied here. Connections whose base block lies in no chunk are removed
	/// first, together with their reliant objects. With no solid blocks at all, nothing is removed
	/// or rebuilt.
	/// </summary>
	[ContextMenu("Separate Chunks")]
	public void SeparateChunks()
	{
		BuildChunkList();
		if( NumSeparateGroups > 0 )
		{
			// somehow we'll have to remove some connections for ANY bocks that didn't get connected to something
			for( int i = 0; i < numConnections; i++)
			{
				// RemoveConnection(int) returns at once for a slot that is already null, so empty
				// slots cause no work here.
				if( ConnectionGroups[i] == null ) RemoveConnection(i);
			}

			// now clone the things
			for( int groupIndex = 1; groupIndex < NumSeparateGroups; groupIndex++)
			{
				// figure out connections
				int numConnectionsInClone = 0;
				// Collects the connections whose base block fell in this chunk; those links move
				// to the clone.
				for( int i = 0; i < numConnections; i++)
				{
					if( ConnectionGroups[i] == BlockGroups[groupIndex])
					{
						// needs to be cloned up
						ConnectionCache[numConnectionsInClone] = i; 
						numConnectionsInClone++;
					}
				}

				VoxelElement clone = Clone(ConnectionCache, numConnectionsInClone, BlockGroups[groupIndex]);
				// Clone gave the new element its own copy of the block array, so clearing these
				// cells afterwards does not affect it.
				clone.CreateMeshes();
				BlockChunk clonedChunk = BlockGroups[groupIndex];
				for( int i = 0; i < clonedChunk.numBlocks; i++)
				{
					blocks[clonedChunk.blocks[i]] = VoxelType_Empty;
				}
			}
			// A single rebuild after all clones, using the blocks that remain.
			CreateMeshes();
		}
	}

	// groups the solid blocks into chunks that touch each other
	private void BuildChunkList()
	{
		// Labels connected blocks in one pass over solid cells in x, y, z order. Each block checks
		// only its -X, -Y and -Z neighbours, which were visited earlier, and then joins, merges or
		// starts a chunk. Blocks that touch only at an edge or corner are not joined. Base blocks
		// tie connections to chunks, and merges keep all blocks of one connection in a single
		// chunk. The neighbour test scans every block of every chunk, so the work grows with the
		// square of the number of solid blocks.
		int numGroups = 0;
		for( int i = 0; i < numConnections; i++)
		{
			ConnectionGroups[i] = null;
		}
		BlockGroups.Clear();

		int numBaseBlocks = baseBlocks.Length;
		// Sized to the current chunk count and reallocated whenever that count changes.
		bool[] touchingGroups = new bool[numGroups];
		for( int x = 0; x < width; x++)
		{
			// The hasNeg flags stop the index arithmetic from wrapping. At z = 0, for example,
			// blockIndex - 1 is the last cell of the previous row, not a neighbour.
			bool hasNegX = x > 0;
			for( int y = 0; y < height; y++)
			{
				bool hasNegY = y > 0;
				for( int z = 0; z < depth; z++)
				{
					bool hasNegZ = z > 0;
					// Same layout as blocks. With height 10 and depth 10, cell (3, 4, 7) is 300 +
					// 40 + 7 = 347.
					int blockIndex = x * heightTimesDepth + y * depth + z;
					if( blocks[blockIndex] == VoxelType_Empty ) continue;

					for( int i = 0; i < numGroups; i++)
					{
						touchingGroups[i] = false;
					}

					int negXIndex = blockIndex - heightTimesDepth;
					int negYIndex = blockIndex - depth;
					int negZIndex = blockIndex - 1;
					int numTouching = 0;
					for( int groupIndex = 0; groupIndex < numGroups; groupIndex++)
					{
						int[] groupBlocks = BlockGroups[groupIndex].blocks;
						int groupNumBlocks = BlockGroups[groupIndex].numBlocks;
						for( int i = 0; i < groupNumBlocks; i++)
						{
							int otherBlock = groupBlocks[i];
							if( (hasNegX && otherBlock == negXIndex) || (hasNegY && otherBlock == negYIndex) || (hasNegZ && otherBlock == negZIndex) )
							{
								touchingGroups[groupIndex] = true;
								numTouching++;
								break;
							}
						}
					}

					// targetGroup becomes the first touching chunk, which has the lowest index, so
					// removing later chunks never shifts its position.
					int targetGroup = -1;
					int prevNumGroups = numGroups;
					int currentGroup = 0;
					if( numTouching > 0 )
					{
						// i walks the chunk indices from before this block's merges, matching
						// touchingGroups, while currentGroup tracks the same chunk in the
						// shrinking list. For example, if chunks A, B and C all touch: A becomes
						// the target, B merges at i = 1 and currentGroup goes back to 0 and then
						// to 1, so C is read at its new index 1 when i = 2.
						for( int i = 0; i < prevNumGroups; i++)
						{
							if( touchingGroups[i] )
							{
								if( targetGroup < 0 )
								{
									targetGroup = currentGroup;
								}
								else
								{
									// merge every other touching group into the first one
									BlockChunk target = BlockGroups[targetGroup];
									BlockChunk merged = BlockGroups[currentGroup];
									target.BlocksAddRange(merged.blocks, merged.numBlocks);
									for( int c = 0; c < numConnections; c++)
									{
										// Connections that pointed at the absorbed chunk now point
										// at the target chunk.
										if( ConnectionGroups[c] == merged ) ConnectionGroups[c] = target;
									}
									// Absorbed chunks go back to the pool; Init on reuse resets
									// their count but keeps their array.
									BlockGroupsCache.Enqueue(BlockGroups[currentGroup]);
									BlockGroups.RemoveAt(currentGroup);
									numGroups--;
									currentGroup--;
								}
							}
							currentGroup++;
						}
					}

					if( targetGroup < 0 )
					{
						// No neighbour chunk was found, so a new chunk starts at the end of the
						// list.
						targetGroup = numGroups;
						BlockChunk newGroup = null;
						if( BlockGroupsCache.Count == 0 )
						{
							newGroup = new BlockChunk();
						}
						else
						{
							newGroup = BlockGroupsCache.Dequeue();
						}
						newGroup.Init();
						BlockGroups.Add(newGroup);
						numGroups++;
					}

					if( prevNumGroups != numGroups )
					{
						touchingGroups = new bool[numGroups];
					}

					// For a base block, records the chunk of its connection, or merges chunks when
					// that connection already sits in another chunk. Because of the break, only
					// the first baseBlocks entry with this index counts.
					BlockChunk group = BlockGroups[targetGroup];
					group.BlocksAdd(blockIndex);
					for( int i = 0; i < numBaseBlocks; i++)
					{
						if( baseBlocks[i] == blockIndex )
						{
							int connectionIndex = baseBlocksConnections[i];
							// An earlier chunk not yet joined to this one already holds the
							// connection. This whole chunk, including the block just added, moves
							// into that chunk and is dropped from the list.
							if( ConnectionGroups[connectionIndex] != null && ConnectionGroups[connectionIndex] != group )
							{
								BlockChunk connectionGroup = ConnectionGroups[connectionIndex];
								BlockChunk currentChunk = BlockGroups[targetGroup];
								connectionGroup.BlocksAddRange(currentChunk.blocks, currentChunk.numBlocks);
								for( int c = 0; c < numConnections; c++)
								{
									if( ConnectionGroups[c] == currentChunk ) ConnectionGroups[c] = connectionGroup;
								}
								BlockGroupsCache.Enqueue(BlockGroups[targetGroup]);
								BlockGroups.RemoveAt(targetGroup);
								numGroups--;
							}
							else
							{
								ConnectionGroups[connectionIndex] = group;
							}
							break;
						}
					}
				}
			}
		}
		NumSeparateGroups = numGroups;
	}

	// Clone the block! Relocate(?) the connections -
	public VoxelElement Clone(int [] connectionsInClone, int numConnectionsInClone, BlockChunk blockChunk)
	{
		// Creates a sibling element that holds only blockChunk's cells, in a grid of the same size
		// and with the same look and placement, and gives it the listed connections. Linked
		// children that are also transform children are lifted to this element's parent before the
		// new object exists and placed under the clone afterwards. Each child's link back is then
		// redirected with ReplaceConnection, while parent links are copied without touching the
		// other side. The Connection objects themselves are shared between both arrays, not
		// copied.
		Transform parent = transform.parent;
		int numObjectsUnderParent = transform.childCount; // we need to remember how many objects we DIDN'T want to reset the index afterwards
		Transform[] childrenToClone = null;

		if( numConnectionsInClone > 0 )
		{
			childrenToClone = new Transform[numConnectionsInClone];
			for( int i = 0; i < numConnectionsInClone; i++)
			{
				Connection connection = connections[connectionsInClone[i]];
				// Only child links that are also transform children move. childrenToClone stays
				// null at other positions, and the later loop reads it only under the same
				// condition.
				if( connection.otherIsParent == false && connection.otherIsTransformChild == true )
				{
					Transform t = connection.other.transform;
					childrenToClone[i] = t;
					t.parent = parent;
				}
			}
		}

		GameObject go = new GameObject();
		// AddComponent runs OnEnable on the new component, which adds its MeshFilter, MeshRenderer
		// and MeshCollider and sets connections to an empty array with numConnections 0. The
		// renderer assignment and the connection setup below depend on that.
		go.AddComponent<VoxelElement>();
		VoxelElement vObj = go.GetComponent<VoxelElement>();

		// maybe real slow but fun to play with for now
		byte[] clonedVoxelObjectBlocks = new byte[blocks.Length];
		for( int i = 0; i < blockChunk.numBlocks; i++)
		{
			clonedVoxelObjectBlocks[blockChunk.blocks[i]] = blocks[blockChunk.blocks[i]];
		}
		vObj.blocks = clonedVoxelObjectBlocks;
		vObj.width = width;
		vObj.height = height;
		vObj.depth = depth;
		vObj.palette = palette;
		vObj.blockSize = blockSize;
		vObj.xOffset = xOffset;
		vObj.yOffset = yOffset;
		vObj.zOffset = zOffset;
		// Assigning the arrays shares them with this element, while the UVFixes struct is copied
		// by value.
		vObj.blockTypeInfo = blockTypeInfo;
		vObj.colourMap = colourMap;
		vObj.uvType = uvType;
		vObj.hasSkin = hasSkin;
		vObj.textured = textured;
		vObj.secondTexture = secondTexture;
		vObj.zUp = zUp;
		vObj.zUpTex = zUpTex;
		vObj.uvFixes = uvFixes;
		vObj.skinColourMin = skinColourMin;
		vObj.skinColourMax = skinColourMax;
		vObj.thisMeshRenderer.sharedMaterial = thisMeshRenderer.sharedMaterial;

		// Same parent and the same local position and rotation, so the clone's blocks appear
		// exactly where they were.
		Transform t2 = go.transform;
		t2.parent = parent;
		t2.localPosition = transform.localPosition;
		t2.localRotation = transform.localRotation;

		vObj.connections = new Connection[numConnectionsInClone];
		// Must be set here because OnEnable already ran with no connections and left this at 0.
		vObj.numConnections = numConnectionsInClone;
		if( numConnectionsInClone > 0 )
		{
			for( int i = 0; i < numConnectionsInClone; i++)
			{
				// This is a bit tested but should work for parents with one connection
				Connection connection = connections[connectionsInClone[i]];
				vObj.connections[i] = connection;
					
				if( connection.otherIsParent ) continue;

				if( connection.otherIsTransformChild ){
					childrenToClone[i].parent = t2;
				}

				// Points the child's link at the clone, so that the child's later lookups and
				// removals reach the element that now holds the link.
				connection.other.ReplaceConnection(this, vObj);
			}
		}
		return vObj;
	}

	/// <summary>
	/// Redirects the first connection whose other side is oldVoxelObject to newVoxelObject and
	/// leaves any later matches alone. Slots whose other element is gone are logged and cleared
	/// along the way.
	/// </summary>
	public void ReplaceConnection(VoxelElement oldVoxelObject, VoxelElement newVoxelObject )
	{
		for( int i = 0; i < numConnections; i++)
		{
			if( connections[i] == null ) continue;

			if( connections[i].other == null ) 
			{
				Debug.LogError("null Connection. This shouldn't happen here");
				connections[i] = null;
				continue;
			}
			else if( connections[i].other == oldVoxelObject)
			{
				connections[i].other = newVoxelObject;
				break;
			}
		}
	}

	/// <summary>
	/// Drops this side's link to connectionObject: destroys the reliant objects, clears the slot,
	/// and detaches this element if the link was to its parent. Detaching clears connectedToEnemy,
	/// destroys the joint and unparents the transform. It does not call back into connectionObject;
	/// RemoveConnection(int) handles both sides.
	/// </summary>
	public void RemoveConnection(VoxelElement connectionObject)
	{
		for( int i = 0; i < numConnections; i++)
		{
			Connection connection = connections[i];
			if( connection == null ) continue;

			if( connection.other == null ) 
			{
				Debug.LogError("null Connection. This shouldn't happen here");
				connection = null;
				continue;
			}
			else if( connection.other == connectionObject)
			{
				DeleteReliantObjects(connection);

				if( connection.otherIsParent ) 
				{
					connectedToEnemy = false;
					// Unity's bool conversion is false for a missing or destroyed Joint, so this
					// skips when there is none.
					if( joint) Destroy(joint);
					transform.parent = null;
					hasParent = false;
				}

				connections[i] = null;
				break;
			}
		}
	}

	/// <summary>
	/// Removes one connection on both sides. Reliant objects are destroyed, the other element drops
	/// its link back through RemoveConnection(VoxelElement), and if the other element was the
	/// parent, this one is detached in the same way.
	/// </summary>
	public void RemoveConnection(int connectionIndex)
	{
		Connection connection = connections[connectionIndex];
		if( connection == null ) return;

		if( connection.other == null ) 
		{
			Debug.LogError("null Connection. This shouldn't happen here");
			connection = null;
			return;
		}

		DeleteReliantObjects(connection);
		connection.other.RemoveConnection(this);

		if( connection.otherIsParent ) 
		{
			connectedToEnemy = false;
			if( joint) Destroy(joint);
			transform.parent = null;
			hasParent = false;
		}

		connections[connectionIndex] = null;
	}

	/// <summary>
	/// Destroys every listed reliant GameObject that still exists. connectionReliantGameObjects
	/// must not be null, since its Length is read first, and Destroy takes effect at the end of the
	/// frame.
	/// </summary>
	private void DeleteReliantObjects(Connection connection)
	{
		int reliantLength = connection.connectionReliantGameObjects.Length;
		for( int j = 0; j < reliantLength; j++)
		{
			// destroy all the reliant things!
			GameObject reliant = connection.connectionReliantGameObjects[j];
			if( reliant != null)
			{
				Destroy(reliant);
			}
		}
	}


	/// <summary>
	/// Rebuilds all meshes from blocks. Cells are visited in x, z, y order; for each solid cell the
	/// six neighbours come from GetSurroundingBlockTypes, and a quad is written for each side whose
	/// neighbour is 0 or 255. AddMesh cuts the faces into meshes of fewer than 60,000 vertices, and
	/// child objects are then created, refreshed or destroyed to match the new mesh count. A
	/// disabled component skips the build, and if Init has never run, Init runs and does the build
	/// itself.
	/// </summary>
	[ContextMenu("Create Meshes")]
	public void CreateMeshes()
	{
        if (!enabled)
        {
            return;
        }

		if( meshes == null )
		{
			Init();
			return;
		}

		int prevNumMeshes = numMeshes;
		numMeshes = 0;

		Vector3 vertPos = Vector3.zero;
		bool atLeastOneFaceNotHidden = false;
		// Entry order is +X, -X, +Y, -Y, +Z, -Z.
		ushort[] surroundingBlockTypes = new ushort[6];
		heightTimesDepth = height * depth;

		vertIndex = 0;
		indexIndex = 0;
		// The textured builders use these reciprocals to turn cell coordinates into 0..1 fractions
		// of the grid.
		widthRecip = 1.0f / width;
		heightRecip = 1.0f / height;
		depthRecip = 1.0f / depth;
		
		int index = 0;
		for( int x = 0; x < width; x++)
		{
			for( int z = 0; z < depth; z++)
			{
				vertPos.x = x;
				vertPos.y = 0;
				vertPos.z = z;
				for( int y = 0; y < height; y++)
				{
					int blockOffset = (x * heightTimesDepth) + (y * depth) + z;
					byte block = blocks[blockOffset];
					GetSurroundingBlockTypes(ref surroundingBlockTypes, x, y, z);

					bool noFacesForThisVoxel = ( block == VoxelType_Empty || block == VoxelType_EmptyOuter);

					if( !noFacesForThisVoxel )
					{
						// Outer sides face past the grid edge or into a 255 cell, and only they
						// can get skin colour or texture. A side facing a 0 cell is still drawn,
						// but in the palette colour.
						bool outerPosX = surroundingBlockTypes[0] == VoxelType_EmptyOuter;
						bool outerNegX = surroundingBlockTypes[1] == VoxelType_EmptyOuter;
						bool outerPosY = surroundingBlockTypes[2] == VoxelType_EmptyOuter;
						bool outerNegY = surroundingBlockTypes[3] == VoxelType_EmptyOuter;
						bool outerPosZ = surroundingBlockTypes[4] == VoxelType_EmptyOuter;
						bool outerNegZ = surroundingBlockTypes[5] == VoxelType_EmptyOuter;

						bool positiveXEmpty = outerPosX || surroundingBlockTypes[0] == 0;
						bool negativeXEmpty = outerNegX || surroundingBlockTypes[1] == 0;
						bool positiveYEmpty = outerPosY || surroundingBlockTypes[2] == 0;
						bool negativeYEmpty = outerNegY || surroundingBlockTypes[3] == 0;
						bool positiveZEmpty = outerPosZ || surroundingBlockTypes[4] == 0;
						bool negativeZEmpty = outerNegZ || surroundingBlockTypes[5] == 0;

						vertPos.y = y;

						// Seeding from the cell position gives each cell the same skin tint on
						// every build; cell (1, 2, 3), for example, always seeds 4846 + 1626 + 765
						// = 7237. This also resets Unity's global Random state.
						Random.InitState(x * 4846 + y * 813 + z * 255);

						bool hasEffect = (blockEffects != null && blockEffects.Length > 0 && blockEffects[blockOffset] != 0);
						Color blockColour;
						// blockTypeInfo is read at block - 1, so block 1 uses entry 0; blocks 0
						// and 255 never reach this line.
						bool isSkin = (hasSkin && (blockTypeInfo[block-1] & BlockTypeInfo_NoSkin) != BlockTypeInfo_NoSkin);
						if( isSkin )
						{
							// One fraction serves all three channels, so the tint moves along the
							// straight line from skinColourMin to skinColourMax. A fraction of
							// 0.25, for example, gives min + 0.25 * (max - min) in each channel.
							float rand = Random.value;
							blockSkinColour.r = Mathf.LerpUnclamped(skinColourMin.r, skinColourMax.r, rand); 
							blockSkinColour.g = Mathf.LerpUnclamped(skinColourMin.g, skinColourMax.g, rand);
							blockSkinColour.b = Mathf.LerpUnclamped(skinColourMin.b, skinColourMax.b, rand);
						}
						// The colour is read at block - 1 but the spec/gloss pair at block. Both
						// come from the palette row and end up as the vertex colour and the second
						// UV set.
						blockColour = VoxelElementManager.ColourPalettes[palette][block - 1];
						Vector2 blockSpecGloss = VoxelElementManager.SpecGlossPalettes[palette][block];

						// Each side has three cases. An outer skin side with texture gets white
						// vertex colour so that the texture shows unchanged, an outer skin side
						// without texture gets the tint, and every other side gets the palette
						// colour.
						if( positiveXEmpty )
						{
							atLeastOneFaceNotHidden = true;
							// The X sides choose their builder by zUp, while the Y and Z sides
							// below choose by zUpTex.
							if( outerPosX && isSkin && textured)
							{
								if( !zUp ) 
								{
									AddLowQualityMeshDataForFaceWithTex(vertPos, BlockMath.Vec3Right, BlockMath.FaceTangentLeft, ColorWhite, blockSpecGloss, secondTexture);
								}
								else 
								{
									// !zUpTex becomes flipPosX, which selects the unmirrored
									// mapping of y on +X when zUpTex is off.
									AddLowQualityMeshDataForFaceWithTexZUp(vertPos, BlockMath.Vec3Right, BlockMath.FaceTangentLeft, ColorWhite, blockSpecGloss, secondTexture, !zUpTex);
								}
							}
							else if( outerPosX && isSkin)
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Right, BlockMath.FaceTangentLeft, blockSkinColour, blockSpecGloss);
							}
							else
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Right, BlockMath.FaceTangentLeft, blockColour, blockSpecGloss);
							}
						}
						if( negativeXEmpty )
						{
							atLeastOneFaceNotHidden = true;
							if( outerNegX && isSkin && textured)
							{
								if( !zUp ) 
								{
									// fix some kind of error whereby I forgot the opposite side of the face should have the inverted tangent
									AddLowQualityMeshDataForFaceWithTex(vertPos, BlockMath.Vec3Left, BlockMath.FaceTangentRight, ColorWhite, blockSpecGloss, secondTexture);
								}
								else
								{
									AddLowQualityMeshDataForFaceWithTexZUp(vertPos, BlockMath.Vec3Left, BlockMath.FaceTangentRight, ColorWhite, blockSpecGloss, secondTexture, false);
								}
							}
							else if( outerNegX && isSkin)
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Left, BlockMath.FaceTangentRight, blockSkinColour, blockSpecGloss);
							}
							else 
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Left, BlockMath.FaceTangentRight, blockColour, blockSpecGloss);
							}
						}
						
						if( positiveYEmpty )
						{
							atLeastOneFaceNotHidden = true;
							if( outerPosY && isSkin && textured)
							{
								if( !zUpTex ) 
								{
									AddLowQualityMeshDataForFaceWithTex(vertPos, BlockMath.Vec3Up, BlockMath.FaceTangentDown, ColorWhite, blockSpecGloss, secondTexture);
								}
								else
								{
									AddLowQualityMeshDataForFaceWithTexZUp(vertPos, BlockMath.Vec3Up, BlockMath.FaceTangentDown, ColorWhite, blockSpecGloss, secondTexture, false);
								}
							}
							else if( outerPosY && isSkin)
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Up, BlockMath.FaceTangentDown, blockSkinColour, blockSpecGloss);
							}
							else 
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Up, BlockMath.FaceTangentDown, blockColour, blockSpecGloss);
							}
						}
						if( negativeYEmpty )
						{
							atLeastOneFaceNotHidden = true;
							if( outerNegY && isSkin && textured)
							{
								if( !zUpTex ) 
								{
									AddLowQualityMeshDataForFaceWithTex(vertPos, BlockMath.Vec3Down, BlockMath.FaceTangentUp, ColorWhite, blockSpecGloss, secondTexture);
								}
								else
								{
									AddLowQualityMeshDataForFaceWithTexZUp(vertPos, BlockMath.Vec3Down, BlockMath.FaceTangentUp, ColorWhite, blockSpecGloss, secondTexture, false);
								}
							}
							else if( outerNegY && isSkin)
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Down, BlockMath.FaceTangentUp, blockSkinColour, blockSpecGloss);
							}
							else 
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Down, BlockMath.FaceTangentUp, blockColour, blockSpecGloss);
							}
						}
						if( positiveZEmpty )
						{
							atLeastOneFaceNotHidden = true;
							if( outerPosZ && isSkin && textured)
							{
								if( !zUpTex ) 
								{
									AddLowQualityMeshDataForFaceWithTex(vertPos, BlockMath.Vec3Forward, BlockMath.FaceTangentBack, ColorWhite, blockSpecGloss, secondTexture);
								}
								else
								{
									AddLowQualityMeshDataForFaceWithTexZUp(vertPos, BlockMath.Vec3Forward, BlockMath.FaceTangentBack, ColorWhite, blockSpecGloss, secondTexture, false);
								}
							}
							else if( outerPosZ && isSkin)
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Forward, BlockMath.FaceTangentBack, blockSkinColour, blockSpecGloss);
							}
							else 
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Forward, BlockMath.FaceTangentBack, blockColour, blockSpecGloss);
							}
						}

						if( negativeZEmpty )
						{
							atLeastOneFaceNotHidden = true;
							if( outerNegZ && isSkin && textured)
							{
								if( !zUpTex ) 
								{
									AddLowQualityMeshDataForFaceWithTex(vertPos, BlockMath.Vec3Back, BlockMath.FaceTangentForward, ColorWhite, blockSpecGloss, secondTexture);
								}
								else
								{
									AddLowQualityMeshDataForFaceWithTexZUp(vertPos, BlockMath.Vec3Back, BlockMath.FaceTangentForward, ColorWhite, blockSpecGloss, secondTexture, false);
								}
							}
							else if( outerNegZ && isSkin)
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Back, BlockMath.FaceTangentForward, blockSkinColour, blockSpecGloss);
							}
							else 
							{
								AddLowQualityMeshDataForFace(vertPos, BlockMath.Vec3Back, BlockMath.FaceTangentForward, blockColour, blockSpecGloss);
							}
						}

						// Flushing only after a whole cell keeps each cell's faces in one mesh
						// and, with the bound described at MaxVerticesPerMesh, keeps the scratch
						// arrays from overflowing.
						if( atLeastOneFaceNotHidden && vertIndex >= MaxVerticesPerMesh)
						{
							AddMesh();
						}
					}

					index++;
				}
			}
		}

		// Flushes the remaining faces; a grid with no visible faces leaves numMeshes at 0.
		if( vertIndex > 0 )
		{
			AddMesh();
		}

		// Slots that existed before and still exist keep their child object and their Mesh, which
		// AddMesh refilled in place, so only the collider is reassigned. Slot 0 was already
		// handled inside AddMesh.
		for( int i = 1; i < Mathf.Min(numMeshes, prevNumMeshes); i++)
		{
			UpdateSubMeshObjectCollider(i);
		}

		// New slots beyond the previous count get a child object, which is created or reused.
		if( prevNumMeshes < numMeshes && numMeshes > 1)
		{
			for( int i = Mathf.Max(1, prevNumMeshes); i < numMeshes; i++)
			{
				AddSubMeshObject(i);
			}
		}
		else if( prevNumMeshes > numMeshes)
		{
			// we want to clear all the data from the previous meshes
			if( numMeshes == 0)
			{
				// With no meshes left, everything including mesh 0 is destroyed; otherwise only
				// the slots from numMeshes upward are destroyed.
				ClearMeshes();
			}
			else
			{
				ClearMeshes(numMeshes);
			}
		}
	}
	
	/// <summary>
	/// Moves the faces gathered in the scratch arrays into mesh slot numMeshes, reusing that slot's
	/// Mesh if it has one, then resets vertIndex and indexIndex for the next mesh. The arrays
	/// handed to the mesh come from the size-class pools and are usually longer than the data. The
	/// extra vertices repeat vertex 0 and the extra indices are 0, which adds only zero-area
	/// triangles at a point the mesh already has.
	/// </summary>
	private void AddMesh()
	{
		currentMesh = meshes[numMeshes];

		if( currentMesh == null )
		{
			currentMesh = new Mesh();
		}
		else
		{
			// before we add new vertices we'll want to clear the mesh out
			currentMesh.Clear(false);
		}

		int numVerts = vertIndex;
		// Chooses a size class that fits. For example, 5000 vertices give 5000 >> 10 = 4, so pool
		// entry 4 with 5 * 1024 = 5120 elements is used.
		int index = numVerts >> 10;

		// Vertices
		Vector3[] vertices = Vector3ArrayCache[index];
		System.Array.Copy(arrayCacheVertices, 0, vertices, 0, numVerts);
		int vertLength = vertices.Length;
		// Padding with vertex 0 places the unused tail at a position the mesh already has, instead
		// of leaving data from an earlier build there.
		for(int i = numVerts; i < vertLength; i++)
		{
			vertices[i] = arrayCacheVertices[0];
		}
		currentMesh.MarkDynamic();
		currentMesh.vertices = vertices;

		// Normals
		System.Array.Copy(arrayCacheNormals, 0, vertices, 0, numVerts);
		// The same array is reused for normals after the positions have been assigned; its tail
		// past numVerts still holds the vertex-0 padding.
		currentMesh.normals = vertices;

		// Colors
		Color[] colors = ColorArrayCache[index];
		System.Array.Copy(arrayCacheColors, 0, colors, 0, numVerts);
		currentMesh.colors = colors;

		// Tangents
		Vector4[] tangents = Vector4ArrayCache[index];
		System.Array.Copy(arrayCacheTangents, 0, tangents, 0, numVerts);
		currentMesh.tangents = tangents;

		// UVs
		Vector2[] uvs = Vector2ArrayCache[index];
		System.Array.Copy(arrayCacheUVs, 0, uvs, 0, numVerts);
		currentMesh.uv = uvs;

		// UV2s
		Vector2[] uv2s = Vector2ArrayCache2[index];
		System.Array.Copy(arrayCacheUV2s, 0, uv2s, 0, numVerts);
		currentMesh.uv2 = uv2s;

		// Index size class. For example, 7500 indices are 2500 triangles, 2500 >> 9 = 4, and entry
		// 4 holds 5 * 512 * 3 = 7680 ints. Every class length is a multiple of 3, so the zero
		// padding forms whole triangles.
		int indicesIndex = indexIndex / 3 >> 9;
		int[] indices = IndexArrayCache[indicesIndex];
		int len = indices.Length;
		System.Array.Copy(arrayCacheIndices, 0, indices, 0, indexIndex);
		for(int i = indexIndex; i < len; i++)
		{
			indices[i] = 0;
		}

		// Assign the triangle indexes to the mesh
		currentMesh.triangles = indices;

		// Mesh 0 belongs to this object. The collider's convex flag is turned off and on again
		// after it is given the refilled Mesh.
		if( numMeshes == 0 )
		{
			thisMeshFilter.sharedMesh = currentMesh;
			if( thisMeshCollider )
			{
				thisMeshCollider.sharedMesh = currentMesh;
				thisMeshCollider.convex = false;
				thisMeshCollider.convex = true;
			}
		}

		// Stored back so that the next build reuses this Mesh.
		meshes[numMeshes] = currentMesh;
		numMeshes++;

		vertIndex = 0;
		indexIndex = 0;
	}

	/// <summary>
	/// Shows mesh slot index on a child GameObject, creating the child with a renderer, a filter
	/// and a convex collider on first use and reusing it otherwise. The material is copied from
	/// this object's renderer each time this runs.
	/// </summary>
	private void AddSubMeshObject(int index)
	{
		GameObject subMeshObject = subMeshObjects[index];
		MeshRenderer meshRenderer;
		MeshFilter meshFilter;
		MeshCollider meshCollider;
		if( subMeshObject == null )
		{
			subMeshObject = new GameObject();
			subMeshObjects[index] = subMeshObject;
			meshRenderer = subMeshObject.AddComponent<MeshRenderer>();
			meshFilter = subMeshObject.AddComponent<MeshFilter>();
			meshCollider = subMeshObject.AddComponent<MeshCollider>();
			// The child sits at this object's origin with no rotation, so its mesh coordinates
			// line up with those of mesh 0.
			subMeshObject.transform.parent = transform;
			subMeshObject.transform.localPosition = JALVIRIOMath.Vector3Zero;
			subMeshObject.transform.localRotation = JALVIRIOMath.QuaternionIdentity;
		}
		else
		{
			meshRenderer = subMeshObject.GetComponent<MeshRenderer>();
			meshFilter = subMeshObject.GetComponent<MeshFilter>();
			meshCollider = subMeshObject.GetComponent<MeshCollider>();
		}

		meshRenderer.sharedMaterial = thisMeshRenderer.sharedMaterial;
		meshFilter.sharedMesh = meshes[index];
		meshCollider.sharedMesh = meshes[index];
		meshCollider.convex = false;
		meshCollider.convex = true;

	}

	/// <summary>
	/// Gives a child's collider its refilled mesh. The child must already exist, which holds for
	/// slots kept from the previous build.
	/// </summary>
	private void UpdateSubMeshObjectCollider(int index)
	{
		GameObject subMeshObject = subMeshObjects[index];
		MeshCollider meshCollider = subMeshObject.GetComponent<MeshCollider>();
		meshCollider.sharedMesh = meshes[index];
		meshCollider.convex = false;
		meshCollider.convex = true;
	}


	// for performance
	public void AddLowQualityMeshDataForFace(Vector3 blockPosition, Vector3 faceNormal, Vector4 faceTangent, Color voxelColour, Vector2 voxelUV2)
	{
		// Appends one flat-coloured quad at position vertIndex in the scratch arrays. It writes
		// the four corners of the cell side given by faceNormal, two triangles (0, 1, 2) and (0,
		// 2, 3), and the same normal, tangent, colour and second UV on all four vertices.
		// faceNormal must be one of the six axis unit vectors.
		int vertIndex0 = vertIndex;
		int vertIndex1 = vertIndex + 1;
		int vertIndex2 = vertIndex + 2;
		int vertIndex3 = vertIndex + 3;

		// A corner at cell coordinate c along an axis lies at offset + c * blockSize. With
		// blockSize 0.04 and xOffset 0, the -X side of cell x = 2 lies at 0.08 and its +X side at
		// 0.12.
		if( faceNormal.x == -1.0f )
		{
			arrayCacheVertices[vertIndex1].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;

			arrayCacheVertices[vertIndex0].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;

			arrayCacheVertices[vertIndex3].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
		}
		else if( faceNormal.x == 1.0f )
		{
			arrayCacheVertices[vertIndex0].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
			
			arrayCacheVertices[vertIndex1].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
		}
		else if( faceNormal.y == -1.0f )
		{
			arrayCacheVertices[vertIndex0].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex1].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
		}
		else if( faceNormal.y == 1.0f )
		{
			arrayCacheVertices[vertIndex1].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex0].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
		}
		else if( faceNormal.z == -1.0f )
		{
			arrayCacheVertices[vertIndex1].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex0].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
					   
			arrayCacheVertices[vertIndex2].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
		}
		else if( faceNormal.z == 1.0f )
		{
			arrayCacheVertices[vertIndex0].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex1].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
		}

		// Alpha is reduced to two levels: anything at or below 0.9 becomes 0, so 0.5 becomes 0
		// while 0.95 stays.
		if( voxelColour.a <= 0.9f)
		{
			voxelColour.a = 0f;
		}
					   
		// Indices count from the start of the current mesh, because vertIndex restarts at 0 after
		// each AddMesh.
		arrayCacheIndices[indexIndex] = vertIndex0;
		arrayCacheIndices[indexIndex + 1] = vertIndex1;
		arrayCacheIndices[indexIndex + 2] = vertIndex2;
		arrayCacheIndices[indexIndex + 3] = vertIndex0;
		arrayCacheIndices[indexIndex + 4] = vertIndex2;
		arrayCacheIndices[indexIndex + 5] = vertIndex3;
					   
		arrayCacheNormals[vertIndex0] = faceNormal;
		arrayCacheNormals[vertIndex1] = faceNormal;
		arrayCacheNormals[vertIndex2] = faceNormal;
		arrayCacheNormals[vertIndex3] = faceNormal;
					   
		arrayCacheTangents[vertIndex0] = faceTangent;
		arrayCacheTangents[vertIndex1] = faceTangent;
		arrayCacheTangents[vertIndex2] = faceTangent;
		arrayCacheTangents[vertIndex3] = faceTangent;
					   
		arrayCacheColors[vertIndex0] = voxelColour;
		arrayCacheColors[vertIndex1] = voxelColour;
		arrayCacheColors[vertIndex2] = voxelColour;
		arrayCacheColors[vertIndex3] = voxelColour;

		arrayCacheUV2s[vertIndex0] = voxelUV2;
		arrayCacheUV2s[vertIndex1] = voxelUV2;
		arrayCacheUV2s[vertIndex2] = voxelUV2;
		arrayCacheUV2s[vertIndex3] = voxelUV2;

		// Four vertices and six indices per quad, so indexIndex is always 1.5 times vertIndex.
		vertIndex += 4;
		indexIndex += 6;
	}

	/// <summary>
	/// Builds the same quad as AddLowQualityMeshDataForFace, plus UVs from the table chosen by
	/// uvType. The cell's span along the two axes that lie in the face, as fractions of the grid
	/// size, is mapped through that side's table row as origin + scale * fraction, and the matching
	/// uvFixes flag exchanges the axes that feed u and v. Alpha is cut to 0 at or below 0.9 on
	/// every side except +Z, where that happens only when separatePosZTex is set.
	/// </summary>
	public void AddLowQualityMeshDataForFaceWithTex(Vector3 blockPosition, Vector3 faceNormal, Vector4 faceTangent, Color voxelColour, Vector2 voxelUV2, bool separatePosZTex)
	{
		int vertIndex0 = vertIndex;
		int vertIndex1 = vertIndex + 1;
		int vertIndex2 = vertIndex + 2;
		int vertIndex3 = vertIndex + 3;

		float minX = 0.0f;
		float minY = 0.0f;
		float minZ = 0.0f;
		float maxX = 0.0f;
		float maxY = 0.0f;
		float maxZ = 0.0f;

		Vector4[] UVCoord = null;

		// Fractions of the whole grid: with width 10, cell x = 3 spans 0.3 to 0.4.
		minX = blockPosition.x * widthRecip; 
		minY = blockPosition.y * heightRecip; 
		minZ = blockPosition.z * depthRecip; 
		maxX = minX + widthRecip;
		maxY = minY + heightRecip; 
		maxZ = minZ + depthRecip; 
		
		// Rows are read per side: 4 for -X, 5 for +X, 0 for -Y, 2 for +Y, 3 for -Z and 1 for +Z.
		switch(uvType) 
		{
			case UVType.CubeMap:
			UVCoord = BasicCubeMapUV;
			break;
			case UVType.HumanHead:
			UVCoord = HumanHeadUV;
			break;
			case UVType.HumanBody:
			UVCoord = HumanBodyUV;
			break;
			case UVType.HumanLeftArm:
			UVCoord = HumanUpperLeftArmUV;
			break;
			case UVType.HumanRightArm:
			UVCoord = HumanUpperRightArmUV;
			break;
			case UVType.HumanLowerLeftArm:
			UVCoord = HumanLowerLeftArmUV;
			break;
			case UVType.HumanLowerRightArm:
			UVCoord = HumanLowerRightArmUV;
			break;
			case UVType.HumanLeftLeg:
			UVCoord = HumanUpperLeftLegUV;
			break;
			case UVType.HumanRightLeg:
			UVCoord = HumanUpperRightLegUV;
			break;
			case UVType.HumanLowerLeftLeg:
			UVCoord = HumanLowerLeftLegUV;
			break;
			case UVType.HumanLowerRightLeg:
			UVCoord = HumanLowerRightLegUV;
			break;
			case UVType.HumanHips:
			UVCoord = HumanHipsUV;
			break;
			default:
			UVCoord = BasicCubeMapUV;
			break;
		}
		
		
		if( faceNormal.x == -1.0f )
		{
			if( voxelColour.a <= 0.9f)
			{
				voxelColour.a = 0f;
			}

			arrayCacheVertices[vertIndex1].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;

			arrayCacheVertices[vertIndex0].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;

			arrayCacheVertices[vertIndex3].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;

			// Worked case without the swap, using BasicCubeMapUV row 4 = (0.875, 0.25, -0.25,
			// 0.25) in a 10-cell grid with cell y = 3 and z = 5. v runs from 0.25 + 0.25 * 0.3 =
			// 0.325 to 0.35, and u runs from 0.875 - 0.25 * 0.5 = 0.75 down to 0.725. With
			// swapNegX set, the same row gives u from y and v from z.
			if( uvFixes.swapNegX )
			{
				minZ = blockPosition.z * depthRecip;
				minY = blockPosition.y * heightRecip;
				maxZ = minZ + depthRecip;
				maxY = minY + heightRecip;

				minZ = UVCoord[4].y + UVCoord[4].w * minZ;
				minY = UVCoord[4].x + UVCoord[4].z * minY;
				maxZ = UVCoord[4].y + UVCoord[4].w * maxZ;
				maxY = UVCoord[4].x + UVCoord[4].z * maxY;

				arrayCacheUVs[vertIndex1].x = maxY;
				arrayCacheUVs[vertIndex1].y = maxZ;
				
				arrayCacheUVs[vertIndex2].x = maxY;
				arrayCacheUVs[vertIndex2].y = minZ;
				
				arrayCacheUVs[vertIndex3].x = minY;
				arrayCacheUVs[vertIndex3].y = minZ;
				
				arrayCacheUVs[vertIndex0].x = minY;
				arrayCacheUVs[vertIndex0].y = maxZ;
			}
			else
			{
				minY = UVCoord[4].y + UVCoord[4].w * minY;
				minZ = UVCoord[4].x + UVCoord[4].z * minZ;
				maxY = UVCoord[4].y + UVCoord[4].w * maxY;
				maxZ = UVCoord[4].x + UVCoord[4].z * maxZ;

				arrayCacheUVs[vertIndex1].x = maxZ;
				arrayCacheUVs[vertIndex1].y = maxY;
				
				arrayCacheUVs[vertIndex0].x = maxZ;
				arrayCacheUVs[vertIndex0].y = minY;
				
				arrayCacheUVs[vertIndex3].x = minZ;
				arrayCacheUVs[vertIndex3].y = minY;
				
				arrayCacheUVs[vertIndex2].x = minZ;
				arrayCacheUVs[vertIndex2].y = maxY;
			}
		}
		else if( faceNormal.x == 1.0f )
		{
			if( voxelColour.a <= 0.9f)
			{
				voxelColour.a = 0f;
			}

			arrayCacheVertices[vertIndex0].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
			
			arrayCacheVertices[vertIndex1].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
			
			if( uvFixes.swapPosX )
			{
				minZ = blockPosition.z * depthRecip;
				minY = blockPosition.y * heightRecip;
				maxZ = minZ + depthRecip;
				maxY = minY + heightRecip;

				minZ = UVCoord[5].y + UVCoord[5].w * minZ;
				minY = UVCoord[5].x + UVCoord[5].z * minY;
				maxZ = UVCoord[5].y + UVCoord[5].w * maxZ;
				maxY = UVCoord[5].x + UVCoord[5].z * maxY;

				arrayCacheUVs[vertIndex0].x = maxY;
				arrayCacheUVs[vertIndex0].y = maxZ;
				
				arrayCacheUVs[vertIndex3].x = maxY;
				arrayCacheUVs[vertIndex3].y = minZ;
				
				arrayCacheUVs[vertIndex2].x = minY;
				arrayCacheUVs[vertIndex2].y = minZ;
				
				arrayCacheUVs[vertIndex1].x = minY;
				arrayCacheUVs[vertIndex1].y = maxZ;
			}
			else
			{
				minY = UVCoord[5].y + UVCoord[5].w * minY;
				minZ = UVCoord[5].x + UVCoord[5].z * minZ;
				maxY = UVCoord[5].y + UVCoord[5].w * maxY;
				maxZ = UVCoord[5].x + UVCoord[5].z * maxZ;

				arrayCacheUVs[vertIndex0].x = maxZ;
				arrayCacheUVs[vertIndex0].y = maxY;
				
				arrayCacheUVs[vertIndex1].x = maxZ;
				arrayCacheUVs[vertIndex1].y = minY;
				
				arrayCacheUVs[vertIndex2].x = minZ;
				arrayCacheUVs[vertIndex2].y = minY;
				
				arrayCacheUVs[vertIndex3].x = minZ;
				arrayCacheUVs[vertIndex3].y = maxY;
			}
		}
		else if( faceNormal.y == -1.0f )
		{
			if( voxelColour.a <= 0.9f)
			{
				voxelColour.a = 0f;
			}

			arrayCacheVertices[vertIndex0].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex1].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
			
			// The -Y and +Y sides normally take u from x and v from z; with the swap flag set, u
			// comes from z and v from x.
			if( uvFixes.swapNegY )
			{
				minX = blockPosition.z * depthRecip;
				minZ = blockPosition.x * widthRecip;
				maxX = minX + depthRecip;
				maxZ = minZ + widthRecip;

				minX = UVCoord[0].x + UVCoord[0].z * minX;
				minZ = UVCoord[0].y + UVCoord[0].w * minZ;
				maxX = UVCoord[0].x + UVCoord[0].z * maxX;
				maxZ = UVCoord[0].y + UVCoord[0].w * maxZ;

				arrayCacheUVs[vertIndex0].x = maxX;
				arrayCacheUVs[vertIndex0].y = maxZ;

				arrayCacheUVs[vertIndex3].x = minX;
				arrayCacheUVs[vertIndex3].y = maxZ;

				arrayCacheUVs[vertIndex2].x = minX;
				arrayCacheUVs[vertIndex2].y = minZ;

				arrayCacheUVs[vertIndex1].x = maxX;
				arrayCacheUVs[vertIndex1].y = minZ;
			}
			else
			{
				minX = UVCoord[0].x + UVCoord[0].z * minX;
				minZ = UVCoord[0].y + UVCoord[0].w * minZ;
				maxX = UVCoord[0].x + UVCoord[0].z * maxX;
				maxZ = UVCoord[0].y + UVCoord[0].w * maxZ;

				arrayCacheUVs[vertIndex0].x = maxX;
				arrayCacheUVs[vertIndex0].y = maxZ;

				arrayCacheUVs[vertIndex1].x = minX;
				arrayCacheUVs[vertIndex1].y = maxZ;

				arrayCacheUVs[vertIndex2].x = minX;
				arrayCacheUVs[vertIndex2].y = minZ;

				arrayCacheUVs[vertIndex3].x = maxX;
				arrayCacheUVs[vertIndex3].y = minZ;
			}
		}
		else if( faceNormal.y == 1.0f )
		{
			if( voxelColour.a <= 0.9f)
			{
				voxelColour.a = 0f;
			}

			arrayCacheVertices[vertIndex1].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex0].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
			
			if( uvFixes.swapPosY )
			{
				minX = blockPosition.z * depthRecip;
				minZ = blockPosition.x * widthRecip;
				maxX = minX + depthRecip;
				maxZ = minZ + widthRecip;

				minX = UVCoord[2].x + UVCoord[2].z * minX;
				minZ = UVCoord[2].y + UVCoord[2].w * minZ;
				maxX = UVCoord[2].x + UVCoord[2].z * maxX;
				maxZ = UVCoord[2].y + UVCoord[2].w * maxZ;

				arrayCacheUVs[vertIndex1].x = maxX;
				arrayCacheUVs[vertIndex1].y = maxZ;

				arrayCacheUVs[vertIndex2].x = minX;
				arrayCacheUVs[vertIndex2].y = maxZ;

				arrayCacheUVs[vertIndex3].x = minX;
				arrayCacheUVs[vertIndex3].y = minZ;

				arrayCacheUVs[vertIndex0].x = maxX;
				arrayCacheUVs[vertIndex0].y = minZ;
			}
			else
			{
				minX = UVCoord[2].x + UVCoord[2].z * minX;
				minZ = UVCoord[2].y + UVCoord[2].w * minZ;
				maxX = UVCoord[2].x + UVCoord[2].z * maxX;
				maxZ = UVCoord[2].y + UVCoord[2].w * maxZ;

				arrayCacheUVs[vertIndex1].x = maxX;
				arrayCacheUVs[vertIndex1].y = maxZ;

				arrayCacheUVs[vertIndex0].x = minX;
				arrayCacheUVs[vertIndex0].y = maxZ;

				arrayCacheUVs[vertIndex3].x = minX;
				arrayCacheUVs[vertIndex3].y = minZ;

				arrayCacheUVs[vertIndex2].x = maxX;
				arrayCacheUVs[vertIndex2].y = minZ;
			}
		}
		else if( faceNormal.z == -1.0f )
		{
			if( voxelColour.a <= 0.9f)
			{
				voxelColour.a = 0f;
			}

			arrayCacheVertices[vertIndex1].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex0].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
			
			// The -Z and +Z sides normally take u from x and v from y; with the swap flag set, u
			// comes from y and v from x.
			if( uvFixes.swapNegZ )
			{
				minX = blockPosition.y * heightRecip;
				minY = blockPosition.x * widthRecip;
				maxX = minX + heightRecip;
				maxY = minY + widthRecip;

				minX = UVCoord[3].x + UVCoord[3].z * minX;
				minY = UVCoord[3].y + UVCoord[3].w * minY;
				maxX = UVCoord[3].x + UVCoord[3].z * maxX;
				maxY = UVCoord[3].y + UVCoord[3].w * maxY;

				arrayCacheUVs[vertIndex1].x = maxX;
				arrayCacheUVs[vertIndex1].y = maxY;

				arrayCacheUVs[vertIndex2].x = minX;
				arrayCacheUVs[vertIndex2].y = maxY;

				arrayCacheUVs[vertIndex3].x = minX;
				arrayCacheUVs[vertIndex3].y = minY;

				arrayCacheUVs[vertIndex0].x = maxX;
				arrayCacheUVs[vertIndex0].y = minY;
			}
			else
			{
				minX = UVCoord[3].x + UVCoord[3].z * minX;
				minY = UVCoord[3].y + UVCoord[3].w * minY;
				maxX = UVCoord[3].x + UVCoord[3].z * maxX;
				maxY = UVCoord[3].y + UVCoord[3].w * maxY;

				arrayCacheUVs[vertIndex1].x = maxX;
				arrayCacheUVs[vertIndex1].y = maxY;

				arrayCacheUVs[vertIndex0].x = minX;
				arrayCacheUVs[vertIndex0].y = maxY;

				arrayCacheUVs[vertIndex3].x = minX;
				arrayCacheUVs[vertIndex3].y = minY;

				arrayCacheUVs[vertIndex2].x = maxX;
				arrayCacheUVs[vertIndex2].y = minY;
			}
		}
		else if( faceNormal.z == 1.0f )
		{
			arrayCacheVertices[vertIndex0].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex1].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
			
			if( uvFixes.swapPosZ )
			{
				minX = blockPosition.y * heightRecip;
				minY = blockPosition.x * widthRecip;
				maxX = minX + heightRecip;
				maxY = minY + widthRecip;

				minX = UVCoord[1].x + UVCoord[1].z * minX;
				minY = UVCoord[1].y + UVCoord[1].w * minY;
				maxX = UVCoord[1].x + UVCoord[1].z * maxX;
				maxY = UVCoord[1].y + UVCoord[1].w * maxY;

				arrayCacheUVs[vertIndex0].x = maxX;
				arrayCacheUVs[vertIndex0].y = maxY;

				arrayCacheUVs[vertIndex3].x = minX;
				arrayCacheUVs[vertIndex3].y = maxY;

				arrayCacheUVs[vertIndex2].x = minX;
				arrayCacheUVs[vertIndex2].y = minY;

				arrayCacheUVs[vertIndex1].x = maxX;
				arrayCacheUVs[vertIndex1].y = minY;
			}
			else
			{
				// separatePosZTex skips the table and uses the raw grid fractions with u mirrored,
				// so x = 0.3..0.4 becomes 0.7..0.6. Alpha above 0.9 becomes 0.4 and anything lower
				// becomes 0.
				if( !separatePosZTex )
				{
					minX = UVCoord[1].x + UVCoord[1].z * minX;
					minY = UVCoord[1].y + UVCoord[1].w * minY;
					maxX = UVCoord[1].x + UVCoord[1].z * maxX;
					maxY = UVCoord[1].y + UVCoord[1].w * maxY;
				}
				else
				{
					// these are just for debugging, don't really care about them for the actual product
					minX = 1.0f - minX;
					maxX = 1.0f - maxX;
					if( voxelColour.a > 0.9f)
					{
						voxelColour.a = 0.4f;
					}else if( voxelColour.a <= 0.9f)
					{
						voxelColour.a = 0f;
					}
				}

				arrayCacheUVs[vertIndex0].x = maxX;
				arrayCacheUVs[vertIndex0].y = maxY;

				arrayCacheUVs[vertIndex1].x = minX;
				arrayCacheUVs[vertIndex1].y = maxY;

				arrayCacheUVs[vertIndex2].x = minX;
				arrayCacheUVs[vertIndex2].y = minY;

				arrayCacheUVs[vertIndex3].x = maxX;
				arrayCacheUVs[vertIndex3].y = minY;
			}
		}
		
		arrayCacheIndices[indexIndex] = vertIndex0;
		arrayCacheIndices[indexIndex + 1] = vertIndex1;
		arrayCacheIndices[indexIndex + 2] = vertIndex2;
		arrayCacheIndices[indexIndex + 3] = vertIndex0;
		arrayCacheIndices[indexIndex + 4] = vertIndex2;
		arrayCacheIndices[indexIndex + 5] = vertIndex3;
					   
		arrayCacheNormals[vertIndex0] = faceNormal;
		arrayCacheNormals[vertIndex1] = faceNormal;
		arrayCacheNormals[vertIndex2] = faceNormal;
		arrayCacheNormals[vertIndex3] = faceNormal;
					   
		arrayCacheTangents[vertIndex0] = faceTangent;
		arrayCacheTangents[vertIndex1] = faceTangent;
		arrayCacheTangents[vertIndex2] = faceTangent;
		arrayCacheTangents[vertIndex3] = faceTangent;
					   
		arrayCacheColors[vertIndex0] = voxelColour;
		arrayCacheColors[vertIndex1] = voxelColour;
		arrayCacheColors[vertIndex2] = voxelColour;
		arrayCacheColors[vertIndex3] = voxelColour;
		
		arrayCacheUV2s[vertIndex0] = voxelUV2;
		arrayCacheUV2s[vertIndex1] = voxelUV2;
		arrayCacheUV2s[vertIndex2] = voxelUV2;
		arrayCacheUV2s[vertIndex3] = voxelUV2;

		vertIndex += 4;
		indexIndex += 6;
	}

	/// <summary>
	/// A variant of AddLowQualityMeshDataForFaceWithTex with a different assignment of table rows
	/// to sides: 4 for -X, 5 for +X, 1 for -Y, 3 for +Y, 0 for -Z and 2 for +Z. Several sides
	/// mirror a fraction t as origin + scale * (1 - t) instead of origin + scale * t. Alpha is cut
	/// at 0.9 on every side except -Y, whose alpha changes only when separatePosZTex is set.
	/// </summary>
	public void AddLowQualityMeshDataForFaceWithTexZUp(Vector3 blockPosition, Vector3 faceNormal, Vector4 faceTangent, Color voxelColour, Vector2 voxelUV2, bool separatePosZTex, bool flipPosX = false)
	{
		int vertIndex0 = vertIndex;
		int vertIndex1 = vertIndex + 1;
		int vertIndex2 = vertIndex + 2;
		int vertIndex3 = vertIndex + 3;

		float minX = 0.0f;
		float minY = 0.0f;
		float minZ = 0.0f;
		float maxX = 0.0f;
		float maxY = 0.0f;
		float maxZ = 0.0f;

		Vector4[] UVCoord = null;

		minX = blockPosition.x * widthRecip; 
		minY = blockPosition.y * heightRecip; 
		minZ = blockPosition.z * depthRecip; 
		maxX = minX + widthRecip;
		maxY = minY + heightRecip; 
		maxZ = minZ + depthRecip; 
		
		switch(uvType) 
		{
			case UVType.CubeMap:
			UVCoord = BasicCubeMapUV;
			break;
			case UVType.HumanHead:
			UVCoord = HumanHeadUV;
			break;
			case UVType.HumanBody:
			UVCoord = HumanBodyUV;
			break;
			case UVType.HumanLeftArm:
			UVCoord = HumanUpperLeftArmUV;
			break;
			case UVType.HumanRightArm:
			UVCoord = HumanUpperRightArmUV;
			break;
			case UVType.HumanLowerLeftArm:
			UVCoord = HumanLowerLeftArmUV;
			break;
			case UVType.HumanLowerRightArm:
			UVCoord = HumanLowerRightArmUV;
			break;
			case UVType.HumanLeftLeg:
			UVCoord = HumanUpperLeftLegUV;
			break;
			case UVType.HumanRightLeg:
			UVCoord = HumanUpperRightLegUV;
			break;
			case UVType.HumanLowerLeftLeg:
			UVCoord = HumanLowerLeftLegUV;
			break;
			case UVType.HumanLowerRightLeg:
			UVCoord = HumanLowerRightLegUV;
			break;
			case UVType.HumanHips:
			UVCoord = HumanHipsUV;
			break;
			default:
			UVCoord = BasicCubeMapUV;
			break;
		}
		
		
		if( faceNormal.x == -1.0f )
		{
			if( voxelColour.a <= 0.9f)
			{
				voxelColour.a = 0f;
			}

			arrayCacheVertices[vertIndex1].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;

			arrayCacheVertices[vertIndex0].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;

			arrayCacheVertices[vertIndex3].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;

			if( uvFixes.swapNegX )
			{
				minZ = blockPosition.z * depthRecip;
				minY = blockPosition.y * heightRecip;
				maxZ = minZ + depthRecip;
				maxY = minY + heightRecip;

				minY = UVCoord[4].y + UVCoord[4].w * minY;
				minZ = UVCoord[4].x + UVCoord[4].z * minZ;
				maxY = UVCoord[4].y + UVCoord[4].w * maxY;
				maxZ = UVCoord[4].x + UVCoord[4].z * maxZ;

				arrayCacheUVs[vertIndex1].x = maxZ;
				arrayCacheUVs[vertIndex1].y = maxY;
				
				arrayCacheUVs[vertIndex2].x = minZ;
				arrayCacheUVs[vertIndex2].y = maxY;
				
				arrayCacheUVs[vertIndex3].x = minZ;
				arrayCacheUVs[vertIndex3].y = minY;
				
				arrayCacheUVs[vertIndex0].x = maxZ;
				arrayCacheUVs[vertIndex0].y = minY;
			}
			else
			{
				// Without the swap, u comes from y mirrored and v from z. origin + scale - scale *
				// t equals origin + scale * (1 - t), so with row 4 of BasicCubeMapUV and y = 0.3
				// the low edge lands at 0.875 - 0.25 * 0.7 = 0.7.
				minZ = UVCoord[4].y + UVCoord[4].w * minZ;
				minY = UVCoord[4].x + UVCoord[4].z + (UVCoord[4].z * -minY);
				maxZ = UVCoord[4].y + UVCoord[4].w * maxZ;
				maxY = UVCoord[4].x + UVCoord[4].z + (UVCoord[4].z * -maxY);

				arrayCacheUVs[vertIndex1].x = maxY;
				arrayCacheUVs[vertIndex1].y = maxZ;
				
				arrayCacheUVs[vertIndex0].x = minY;
				arrayCacheUVs[vertIndex0].y = maxZ;
				
				arrayCacheUVs[vertIndex3].x = minY;
				arrayCacheUVs[vertIndex3].y = minZ;
				
				arrayCacheUVs[vertIndex2].x = maxY;
				arrayCacheUVs[vertIndex2].y = minZ;
			}
		}
		else if( faceNormal.x == 1.0f )
		{
			if( voxelColour.a <= 0.9f)
			{
				voxelColour.a = 0f;
			}

			arrayCacheVertices[vertIndex0].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
			
			arrayCacheVertices[vertIndex1].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
			
			if( uvFixes.swapPosX )
			{
				minZ = blockPosition.z * depthRecip;
				minY = blockPosition.y * heightRecip;
				maxZ = minZ + depthRecip;
				maxY = minY + heightRecip;

				minY = UVCoord[5].y + UVCoord[5].w * minY;
				minZ = UVCoord[5].x + UVCoord[5].z * minZ;
				maxY = UVCoord[5].y + UVCoord[5].w * maxY;
				maxZ = UVCoord[5].x + UVCoord[5].z * maxZ;

				arrayCacheUVs[vertIndex0].x = maxZ;
				arrayCacheUVs[vertIndex0].y = maxY;
				
				arrayCacheUVs[vertIndex3].x = minZ;
				arrayCacheUVs[vertIndex3].y = maxY;
				
				arrayCacheUVs[vertIndex2].x = minZ;
				arrayCacheUVs[vertIndex2].y = minY;
				
				arrayCacheUVs[vertIndex1].x = maxZ;
				arrayCacheUVs[vertIndex1].y = minY;
			}
			else
			{
				// flipPosX true maps y directly, while false mirrors it the same way the -X side
				// does.
				if( flipPosX )
				{
					minZ = UVCoord[5].y + UVCoord[5].w * minZ;
					minY = UVCoord[5].x + UVCoord[5].z * minY;
					maxZ = UVCoord[5].y + UVCoord[5].w * maxZ;
					maxY = UVCoord[5].x + UVCoord[5].z * maxY;
				}
				else
				{
					minZ = UVCoord[5].y + UVCoord[5].w * minZ;
					minY = UVCoord[5].x + UVCoord[5].z + (UVCoord[5].z * -minY);
					maxZ = UVCoord[5].y + UVCoord[5].w * maxZ;
					maxY = UVCoord[5].x + UVCoord[5].z + (UVCoord[5].z * -maxY);
				}
				arrayCacheUVs[vertIndex0].x = maxY;
				arrayCacheUVs[vertIndex0].y = maxZ;
				
				arrayCacheUVs[vertIndex1].x = minY;
				arrayCacheUVs[vertIndex1].y = maxZ;
				
				arrayCacheUVs[vertIndex2].x = minY;
				arrayCacheUVs[vertIndex2].y = minZ;
				
				arrayCacheUVs[vertIndex3].x = maxY;
				arrayCacheUVs[vertIndex3].y = minZ;
			}
		}
		else if( faceNormal.y == -1.0f )
		{
			arrayCacheVertices[vertIndex0].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex1].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;

			// -Y reads row 1 here, with u from x and v from z, or uses the raw mirrored fractions
			// when separatePosZTex is set.
			if( !separatePosZTex )
			{
				minX = UVCoord[1].x + UVCoord[1].z * minX;
				minZ = UVCoord[1].y + UVCoord[1].w * minZ;
				maxX = UVCoord[1].x + UVCoord[1].z * maxX;
				maxZ = UVCoord[1].y + UVCoord[1].w * maxZ;
			}
			else
			{
				minX = 1.0f - minX;
				maxX = 1.0f - maxX;
				if( voxelColour.a > 0.9f)
				{
					voxelColour.a = 0.4f;
				}else if( voxelColour.a <= 0.9f)
				{
					voxelColour.a = 0f;
				}
			}

			arrayCacheUVs[vertIndex0].x = maxX;
			arrayCacheUVs[vertIndex0].y = maxZ;

			arrayCacheUVs[vertIndex1].x = minX;
			arrayCacheUVs[vertIndex1].y = maxZ;

			arrayCacheUVs[vertIndex2].x = minX;
			arrayCacheUVs[vertIndex2].y = minZ;

			arrayCacheUVs[vertIndex3].x = maxX;
			arrayCacheUVs[vertIndex3].y = minZ;
		}
		else if( faceNormal.y == 1.0f )
		{
			if( voxelColour.a <= 0.9f)
			{
				voxelColour.a = 0f;
			}

			arrayCacheVertices[vertIndex1].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex0].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
			
			// +Y reads row 3 without mirroring, with u from x and v from z.
			minX = UVCoord[3].x + UVCoord[3].z * minX;
			minZ = UVCoord[3].y + UVCoord[3].w * minZ;
			maxX = UVCoord[3].x + UVCoord[3].z * maxX;
			maxZ = UVCoord[3].y + UVCoord[3].w * maxZ;

			arrayCacheUVs[vertIndex1].x = maxX;
			arrayCacheUVs[vertIndex1].y = maxZ;

			arrayCacheUVs[vertIndex0].x = minX;
			arrayCacheUVs[vertIndex0].y = maxZ;

			arrayCacheUVs[vertIndex3].x = minX;
			arrayCacheUVs[vertIndex3].y = minZ;

			arrayCacheUVs[vertIndex2].x = maxX;
			arrayCacheUVs[vertIndex2].y = minZ;
		}
		else if( faceNormal.z == -1.0f )
		{
			if( voxelColour.a <= 0.9f)
			{
				voxelColour.a = 0f;
			}

			arrayCacheVertices[vertIndex1].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex0].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + blockPosition.z * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + blockPosition.z * blockSize;
			
			// -Z mirrors both axes: u = origin + scale * (1 - x fraction), and v is computed the
			// same way from y.
			minX = UVCoord[0].x + UVCoord[0].z + (UVCoord[0].z * -minX);
			minY = UVCoord[0].y + UVCoord[0].w + (UVCoord[0].w * -minY);
			maxX = UVCoord[0].x + UVCoord[0].z + (UVCoord[0].z * -maxX);
			maxY = UVCoord[0].y + UVCoord[0].w + (UVCoord[0].w * -maxY);

			arrayCacheUVs[vertIndex0].x = minX;
			arrayCacheUVs[vertIndex0].y = maxY;

			arrayCacheUVs[vertIndex1].x = maxX;
			arrayCacheUVs[vertIndex1].y = maxY;

			arrayCacheUVs[vertIndex2].x = maxX;
			arrayCacheUVs[vertIndex2].y = minY;
			
			arrayCacheUVs[vertIndex3].x = minX;
			arrayCacheUVs[vertIndex3].y = minY;
		}
		else if( faceNormal.z == 1.0f )
		{
			if( voxelColour.a <= 0.9f)
			{
				voxelColour.a = 0f;
			}

			arrayCacheVertices[vertIndex0].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex0].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex1].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex1].y = yOffset + (blockPosition.y + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex1].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex2].x = xOffset + blockPosition.x * blockSize;
			arrayCacheVertices[vertIndex2].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex2].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
						   
			arrayCacheVertices[vertIndex3].x = xOffset + (blockPosition.x + 1.0f) * blockSize;
			arrayCacheVertices[vertIndex3].y = yOffset + blockPosition.y * blockSize;
			arrayCacheVertices[vertIndex3].z = zOffset + (blockPosition.z + 1.0f) * blockSize;
			
			// +Z reads row 2 without mirroring, with u from x and v from y.
			minX = UVCoord[2].x + UVCoord[2].z * minX;
			minY = UVCoord[2].y + UVCoord[2].w * minY;
			maxX = UVCoord[2].x + UVCoord[2].z * maxX;
			maxY = UVCoord[2].y + UVCoord[2].w * maxY;

			arrayCacheUVs[vertIndex1].x = minX;
			arrayCacheUVs[vertIndex1].y = maxY;

			arrayCacheUVs[vertIndex0].x = maxX;
			arrayCacheUVs[vertIndex0].y = maxY;

			arrayCacheUVs[vertIndex3].x = maxX;
			arrayCacheUVs[vertIndex3].y = minY;

			arrayCacheUVs[vertIndex2].x = minX;
			arrayCacheUVs[vertIndex2].y = minY;
		}
		
		arrayCacheIndices[indexIndex] = vertIndex0;
		arrayCacheIndices[indexIndex + 1] = vertIndex1;
		arrayCacheIndices[indexIndex + 2] = vertIndex2;
		arrayCacheIndices[indexIndex + 3] = vertIndex0;
		arrayCacheIndices[indexIndex + 4] = vertIndex2;
		arrayCacheIndices[indexIndex + 5] = vertIndex3;
					   
		arrayCacheNormals[vertIndex0] = faceNormal;
		arrayCacheNormals[vertIndex1] = faceNormal;
		arrayCacheNormals[vertIndex2] = faceNormal;
		arrayCacheNormals[vertIndex3] = faceNormal;
					   
		arrayCacheTangents[vertIndex0] = faceTangent;
		arrayCacheTangents[vertIndex1] = faceTangent;
		arrayCacheTangents[vertIndex2] = faceTangent;
		arrayCacheTangents[vertIndex3] = faceTangent;
					   
		arrayCacheColors[vertIndex0] = voxelColour;
		arrayCacheColors[vertIndex1] = voxelColour;
		arrayCacheColors[vertIndex2] = voxelColour;
		arrayCacheColors[vertIndex3] = voxelColour;
		
		arrayCacheUV2s[vertIndex0] = voxelUV2;
		arrayCacheUV2s[vertIndex1] = voxelUV2;
		arrayCacheUV2s[vertIndex2] = voxelUV2;
		arrayCacheUV2s[vertIndex3] = voxelUV2;

		vertIndex += 4;
		indexIndex += 6;
	}

	// maybe just edit the block directly
	private void GetSurroundingBlockTypes(ref ushort[] blockArray, int x, int y, int z)
	{
		// Fills blockArray with the six neighbours of cell (x, y, z) in the order +X, -X, +Y, -Y,
		// +Z, -Z. Any side on the grid boundary reports VoxelType_EmptyOuter, so faces there count
		// as outer even where no 255 cell exists. heightTimesDepth must be current.
		int index = x * heightTimesDepth + y * depth + z;
		if( x == width - 1)
		{
			blockArray[0] = VoxelType_EmptyOuter;
		}
		else
		{
			// Neighbour strides are heightTimesDepth for x, depth for y and 1 for z; with height
			// 10 and depth 10, the +X neighbour of index 347 is 447.
			blockArray[0] = blocks[index + heightTimesDepth];
		}

		if( x == 0 )
		{
			blockArray[1] = VoxelType_EmptyOuter;
		}
		else
		{
			blockArray[1] = blocks[index - heightTimesDepth];
		}
		
		if( y == height - 1)
		{
			blockArray[2] = VoxelType_EmptyOuter;
		}
		else
		{
			blockArray[2] = blocks[index + depth];
		}

		if( y == 0 )
		{
			blockArray[3] = VoxelType_EmptyOuter;
		}
		else
		{
			blockArray[3] = blocks[index - depth];
		}
		
		if( z == depth - 1)
		{
			blockArray[4] = VoxelType_EmptyOuter;
		}
		else
		{
			blockArray[4] = blocks[index + 1];
		}

		if( z == 0 )
		{
			blockArray[5] = VoxelType_EmptyOuter;
		}
		else
		{
			blockArray[5] = blocks[index - 1];
		}
	}

	/// <summary>
	/// Performs the same lookups as the overload above, with the caller supplying index, which must
	/// equal x * heightTimesDepth + y * depth + z.
	/// </summary>
	private void GetSurroundingBlockTypes(int index, ref ushort[] blockArray, int x, int y, int z)
	{
		if( x == width - 1)
		{
			blockArray[0] = VoxelType_EmptyOuter;
		}
		else
		{
			blockArray[0] = blocks[index + heightTimesDepth];
		}

		if( x == 0 )
		{
			blockArray[1] = VoxelType_EmptyOuter;
		}
		else
		{
			blockArray[1] = blocks[index - heightTimesDepth];
		}
		
		if( y == height - 1)
		{
			blockArray[2] = VoxelType_EmptyOuter;
		}
		else
		{
			blockArray[2] = blocks[index + depth];
		}

		if( y == 0 )
		{
			blockArray[3] = VoxelType_EmptyOuter;
		}
		else
		{
			blockArray[3] = blocks[index - depth];
		}
		
		if( z == depth - 1)
		{
			blockArray[4] = VoxelType_EmptyOuter;
		}
		else
		{
			blockArray[4] = blocks[index + 1];
		}

		if( z == 0 )
		{
			blockArray[5] = VoxelType_EmptyOuter;
		}
		else
		{
			blockArray[5] = blocks[index - 1];
		}
	}

	/// <summary>
	/// When the object is selected in the editor, draws a yellow cube of one cell's size at the
	/// centre of each base block, in this object's local space.
	/// </summary>
	private void OnDrawGizmosSelected() 
	{
		Gizmos.matrix = transform.localToWorldMatrix;

		Gizmos.color = Color.cyan;
		Vector3 pos = new Vector3();
		Vector3 cubeDims = new Vector3(blockSize, blockSize, blockSize);

		Gizmos.color = Color.yellow;
		// Each flat index is turned back into x, y and z; with height 10 and depth 10, 347 gives x
		// = 3, y = 47 / 10 = 4 and z = 7. heightTimesDepth is set only by Init or CreateMeshes, so
		// when base blocks exist, one of them must have run first or the integer division fails.
		for( int i = 0; i < baseBlocks.Length; i++)
        {
            // we gots to guess the x y z position of the blocks
            int x = (int)(baseBlocks[i] / heightTimesDepth);
            int y = (int)((baseBlocks[i] - x * heightTimesDepth) / depth);
            int z = baseBlocks[i] - x * heightTimesDepth - y * depth;

			pos.x = (x + 0.5f) * blockSize + xOffset;
			pos.y = (y + 0.5f) * blockSize + yOffset;
			pos.z = (z + 0.5f) * blockSize + zOffset;

			Gizmos.DrawCube(pos, cubeDims);
		}

		Gizmos.color = Color.white;
		// Resets the gizmo colour and matrix so that later gizmo drawing is not drawn in this
		// object's space.
		Gizmos.matrix = Matrix4x4.identity;
	}

	/// <summary>
	/// Allocates the shared pools: 64 size classes of vertex-attribute arrays from 1024 to 65,536
	/// elements, 256 classes of index arrays from 1536 to 393,216 ints, and the 60,000-vertex and
	/// 120,000-index scratch arrays. A full mesh of 59,992 vertices and 89,988 indices uses class
	/// 58 of both. Calling this again replaces every pool; Init calls it only while
	/// GlobalsInitialised is false.
	/// </summary>
	public static void InitGlobals()
	{
		GlobalsInitialised = true;
		Vector2ArrayCache = new Vector2[64][];
		Vector2ArrayCache2 = new Vector2[64][];
		Vector3ArrayCache = new Vector3[64][];
		Vector4ArrayCache = new Vector4[64][];
		ColorArrayCache = new Color[64][];
		IndexArrayCache = new int[256][];
		for( int i = 0; i < 64; i++)
		{
			int arrSize = ((i + 1) << 10);
			Vector2ArrayCache[i] = new Vector2[arrSize];
			Vector2ArrayCache2[i] = new Vector2[arrSize];
			Vector3ArrayCache[i] = new Vector3[arrSize];
			Vector4ArrayCache[i] = new Vector4[arrSize];
			ColorArrayCache[i] = new Color[arrSize];
		}
		for( int i = 0; i < 256; i++)
		{
			int arrSize = ((i + 1) << 9) * 3;
			IndexArrayCache[i] = new int[arrSize];
		}

		arrayCacheUVs = new Vector2[CachedVertexArraysLength];
		arrayCacheUV2s = new Vector2[CachedVertexArraysLength];
		arrayCacheVertices = new Vector3[CachedVertexArraysLength];
		arrayCacheNormals = new Vector3[CachedVertexArraysLength];
		arrayCacheTangents = new Vector4[CachedVertexArraysLength];
		arrayCacheColors = new Color[CachedVertexArraysLength];
		arrayCacheIndices = new int[CachedIndexArraysLength];
	}

	#region SubClasses

	/// <summary>
	/// One link from this element to another. other is the linked element and otherIsParent marks
	/// the link to the parent. otherIsTransformChild marks a linked child that Clone moves under
	/// the clone's transform. The objects in connectionReliantGameObjects are destroyed when the
	/// link is removed.
	/// </summary>
	[System.Serializable]
	public class Connection
	{
		public VoxelElement other;
		public bool otherIsParent;
		public bool otherIsTransformChild;

		public GameObject [] connectionReliantGameObjects;
	}

	/// <summary>
	/// A growable list of flat block indices, pooled by BuildChunkList through BlockGroupsCache.
	/// Init must run before adding: it allocates blocks on first use and resets numBlocks, and
	/// entries past numBlocks are leftovers.
	/// </summary>
	public class BlockChunk
	{
		public const int MaxBlocksInObject = 1848;
		public int[] blocks;
		public int numBlocks;
		public List<int> connections = new List<int>(4);

		public void Init()
		{
			if( blocks == null )
			{
				blocks = new int[MaxBlocksInObject];
			}
			numBlocks = 0;
			connections.Clear();
		}

		public void BlocksAdd(int add)
		{
			// Grows by 1848 entries when full, for example from 1848 to 3696.
			if( numBlocks == blocks.Length )
			{
				System.Array.Resize(ref blocks, blocks.Length + MaxBlocksInObject);
			}
			blocks[numBlocks] = add;
			numBlocks++;
		}

		public void BlocksAddRange(int[] addBlocks, int addAmount)
		{
			// Grows to the exact size needed plus 1848 whenever the result would reach or pass the
			// current length; Array.Copy then appends after the current entries.
			if( numBlocks + addAmount >= blocks.Length )
			{
				System.Array.Resize(ref blocks, numBlocks + addAmount + MaxBlocksInObject);
			}
			System.Array.Copy(addBlocks, 0, blocks, numBlocks, addAmount);
			numBlocks += addAmount;
		}
	}

	/// <summary>
	/// Per-side flags read by the textured face builders. Each swap flag makes that side take u
	/// from the axis it would normally use for v, and v from the axis it would use for u.
	/// </summary>
	[System.Serializable]
	public struct UVFixes
	{
		public bool swapNegX;
		public bool swapPosX;
		public bool swapNegY;
		public bool swapPosY;
		public bool swapNegZ;
		public bool swapPosZ;
		public bool flipPosX;
	}

	/// <summary>
	/// Stored in uvType; the textured builders switch on it once per face to choose a UV table.
	/// </summary>
	public enum UVType
	{
		CubeMap,
		HumanHead,
		HumanBody,
		HumanLeftArm,	// small hack, these are actually only the UPPER arm/leg uvs
		HumanRightArm,
		HumanLowerLeftArm,
		HumanLowerRightArm,
		HumanLeftLeg,
		HumanRightLeg,
		HumanLowerLeftLeg,
		HumanLowerRightLeg,
		HumanHips,
	}

	#endregion
}
