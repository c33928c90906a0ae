/*
 * Represents a destructible object as a 3D grid of byte voxel types, with one effect byte per
 * voxel. It rebuilds a renderable, collidable mesh from the grid's exposed faces and breaks the
 * object apart when blocks are removed. Damage arrives through WeaponHit, BloodCollide, the slice
 * methods and DoExplodeIntoChunks. Block writes go through SetBlock or SetBlocks and effect writes
 * through SetBlockEffect(s); all of them set Recreate, which queues the object. The static
 * LateUpdateVoxelObjects then runs DoLateUpdate, which splits off detached chunks as new
 * VoxelObjects, rebuilds the mesh and exchanges block data over TNet. Every mesh build overwrites
 * the same static scratch and pooled arrays.
 */
using TNet;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Collections;
using System;
/// <summary>
/// ExecuteInEditMode makes OnEnable, OnDisable and the gizmo drawing run in the editor as well.
/// OnEnable checks Application.isPlaying before destroying the TNObject, and DoLateUpdate only runs
/// chunk checks in play mode.
/// </summary>
[ExecuteInEditMode]
public class VoxelObject : MonoBehaviour {
    const string ShaderMainTexture = "_MainTex";
    const string ShaderDetailTexture= "_DetailAlbedoMap";
    const char VC_Skin = 'S';
    const char VC_Flesh = 'F';
    const char VC_Bone = 'B';
    const char VC_Brain = 'P';
    const char VC_Hair = 'H';
    const char VC_Empty = 'E';
    /// <summary>
    /// Squared-distance tolerance used by CreateFromMesh: a vertex within 0.1 units of a
    /// bounding-box corner counts as that corner. WeaponHit also uses it as the lifetime of its
    /// debug lines.
    /// </summary>
    const float Ep = 0.01f;
    /// <summary>
    /// Grid-to-noise step for DoExplodeIntoChunks. It is multiplied by sizeModifier, so with the
    /// default of 1, neighbouring blocks sample the Voronoi noise 0.3 units apart.
    /// </summary>
    const float VoronoiSize = 0.3f;
    /// <summary>
    /// Each ID pairs a send with the method carrying the matching RFC attribute. 85, 86 and 87 are
    /// sent through NetObjectManager.GetTNObject(), with this object's uid as the first argument.
    /// 84, 88 and 89 go through this object's own tnObject.
    /// </summary>
    const byte RFC_SeparateExtraObjects = 84;
    const byte RFC_VoxelObjectSync = 85;
    const byte RFC_VoxelObjectSyncNewChunks = 86;
    const byte RFC_VoxelObjectHostSync = 87;
    const byte RFC_VoxelObjectDoChunks = 88;
    const byte RFC_Shock = 89;
    /// <summary>
    /// Delay between a change to a bounce-back object and the refill of all its blocks in
    /// DoLateUpdate. With the default, a hit at Time.time 10.0 is refilled at 10.2.
    /// </summary>
    public float bounceBackTime = 0.2f;
    /// <summary>
    /// Cap on how many blocks a bounce-back object may be missing. SetBlock drops further removals
    /// once numBlocks - numActiveBlocks reaches this value.
    /// </summary>
    public int bounceBackMaxMissingBlocksAtOnce = 10;
    /// <summary>
    /// When set, the object restores itself after damage instead of breaking apart. It stays in the
    /// recreate queue, skips chunk checks, ignores SetBlockEffect(s) and DoExplodeIntoChunks, and
    /// refills every block with nonHumanVoxelType.
    /// </summary>
    public bool bounceBack = false;
    /// <summary>
    /// Pending-refill flag and the time at which it fires. DoLateUpdate sets both on the first
    /// rebuild after a change and clears the flag when the refill happens.
    /// </summary>
    bool doBounceBack = false;
    float bounceBackAtTime = 0f;
    /// <summary>
    /// Removal cost per voxel type, indexed by the VoxelType_ constants: skin and flesh 1, bone 4,
    /// brain 0.4, hair 0.05, boxing bag 0.03. DoDamageToBlocks subtracts the matching
    /// VoxelEffectSubtractStrengths entry and compares the result with the weapon's remaining
    /// HitForce.
    /// </summary>
    public static float[] VoxelStrengths = new float[] { 0f, 1f, 1f, 4f, 0.4f, 0.05f, 100f, 0.03f };
    /// <summary>
    /// How much an existing effect weakens a block, indexed by the VoxelEffect_ constants. Blood
    /// subtracts nothing; bruise, blood-and-bruise and burn subtract 0.5 each, so a bruised flesh
    /// block costs 1 - 0.5 = 0.5 to remove.
    /// </summary>
    public static float[] VoxelEffectSubtractStrengths = new float[] { 0f, 0f, 0.5f, 0.5f, 0.5f };
    /// <summary>
    /// When set, CreateFromMesh reads this object's MeshFilter mesh (or baseMesh) for bounds,
    /// offsets and face corner UVs. The flag is cleared when no MeshFilter exists.
    /// </summary>
    public bool useParentsMesh = true;
    /// <summary>
    /// When set, CreateFromMesh only captures the corner UVs. It leaves the offsets, centerOffset
    /// and the box collider as they were.
    /// </summary>
    public bool onlyUseParentMeshUVs = false;
    /// <summary>
    /// Source mesh for bounds and corner UVs. When it is null, AddLowQualityMeshDataForFace falls
    /// back to planar UVs computed from each block's grid position.
    /// </summary>
    public Mesh baseMesh;
    /// <summary>
    /// Puts the object on LayerManager.VoxelOnlyLayer in Init instead of the animating or plain
    /// voxel layer.
    /// </summary>
    public bool voxelCollisionOnly = false;
    /// <summary>
    /// Grid size in blocks. Blocks are stored flat with z varying fastest: index = x * height *
    /// depth + y * depth + z.
    /// </summary>
    public int width = 20;
    public int depth = 20;
    public int height = 20;
    /// <summary>
    /// Midpoint of the base mesh bounds in local space, set by CreateFromMesh. It backs
    /// CenterPosition and the box collider centre.
    /// </summary>
    Vector3 centerOffset = new Vector3();
    /// <summary>
    /// Edge length of one block in local units. CreateFromMesh overwrites it with the mesh's z
    /// extent divided by depth when called with a non-positive desired size.
    /// </summary>
    public float blockSize = 0.1f;
    /// <summary>
    /// Squared length of the half-block diagonal, set in PrepareVoxelObject. For blockSize 0.1 it
    /// is 3 * 0.05² = 0.0075. WeaponHit adds it to the squared damage radius in triangle mode.
    /// </summary>
    float halfBlockSizeSqr = 0.1f;
    /// <summary>
    /// Half a block per axis. BlocksNearTriangles adds it to a block's minimum corner to get the
    /// block centre.
    /// </summary>
    Vector3 halfBlock;
    /// <summary>
    /// World-independent size of the grid along each axis (count times blockSize), recomputed by
    /// SetupBlockArray.
    /// </summary>
    public float xLength = 1f;
    public float yLength = 1f;
    public float zLength = 1f;
    public Bodypart bodyPart;
    /// <summary>
    /// Remembers that a body part was ever assigned, so IsDead can tell a destroyed body part apart
    /// from an object that never had one.
    /// </summary>
    public bool hadBodyPart = false;
    /// <summary>
    /// Selects how InitBlocks fills the grid and picks base blocks. LimbZUpCapTop, LimbXUpCapTop
    /// and any value without its own case fall to the default, which fills every block with skin.
    /// </summary>
    public enum InternalStructure { Head, LimbZUp, LimbYUp, LimbZUpCapTop, LimbXUpCapTop, Body, Hips, FleshOnly, SkinOnly, Afro, NonHuman, BodyBigMan, BodyMuscles, BigBeard }
    public InternalStructure internalStructure = InternalStructure.NonHuman;
    /// <summary>
    /// Type written to every block for NonHuman structures and on each bounce-back refill. The
    /// default 7 is VoxelType_BoxingBag.
    /// </summary>
    public byte nonHumanVoxelType = 7;
    /// <summary>
    /// Index into CommonVoxelTypeMeshes, or -1 for a private mesh. It must stay below
    /// MaxCommonVoxelTypeMeshes (11). RunCreateMesh sets it to -1 permanently once the object loses
    /// a block or gains an effect.
    /// </summary>
    public int commonVoxelType = -1;
    /// <summary>
    /// Global switch read by OnEnable. While it is true, newly enabled VoxelObjects skip Init
    /// unless CreatingFromRagdoll is also set. Init and SplitChunkIntoNewObject raise it while
    /// creating child objects, so those can be configured before they are initialised.
    /// </summary>
    public static bool InEnemyCreator = false;
    /// <summary>
    /// Both flags are only consulted inside OnEnable's InEnemyCreator branch. CopyFromExistingMesh
    /// is also read in PrepareVoxelObject to copy the MeshFilter's mesh instead of starting empty.
    /// </summary>
    public static bool CreatingFromRagdoll = false;
    public static bool GlobalsInitialised = false;
    public static bool CopyFromExistingMesh = false;
    /// <summary>
    /// Write cursors into the static arrayCache* arrays. CreateMesh resets them, and
    /// AddLowQualityMeshDataForFace advances them by 4 vertices and 6 indices per face. Being
    /// static, they are shared by every instance.
    /// </summary>
    static int vertIndex = 0;
    static int indexIndex = 0;
    /// <summary>
    /// 1 / depth, set in SetupBlockArray.
    /// </summary>
    [NonSerialized]
    public float depthRecip;
    /// <summary>
    /// Scratch vector reused by the planar UV code in AddLowQualityMeshDataForFace.
    /// </summary>
    static Vector3 tempVec2 = new Vector3();
    /// <summary>
    /// 1 / width, 1 / height and 1 / depth, set in SetupBlockArray. Multiplying a block coordinate
    /// by one of these gives its fraction along the grid; for example, z = 3 with depth 10 gives
    /// 0.3.
    /// </summary>
    public float uvModX;
    public float uvModY;
    public float uvModZ;
    /// <summary>
    /// Per-face UV offset and scale, used only when there is no baseMesh. Indices are 0 = -x, 1 =
    /// +x, 2 = -y, 3 = +y, 4 = -z, 5 = +z. The scale is applied before the offset.
    /// </summary>
    public Vector2[] uvOffsets = new Vector2[6];
    public Vector2[] uvMultipliers = new Vector2[] {
        new Vector2(1f, 1f),
        new Vector2(1f, 1f),
        new Vector2(1f, 1f),
        new Vector2(1f, 1f),
        new Vector2(1f, 1f),
        new Vector2(1f, 1f)
    };
    /// <summary>
    /// Base colour per voxel type, indexed by the VoxelType_ constants. GetAppropriateBlockColour
    /// reads the skin and flesh entries. The Color32 entries carry alpha 0 and types 0 and 1 carry
    /// alpha 1, which matters because textured faces keep only alphas above 0.9.
    /// </summary>
    public static Color[] blockColours = new Color[] {
        new Color(0f, 0f, 0f, 1f),
        new Color(1f, 1f, 1f, 1f),
        new Color32(60, 16, 0, 0),
        new Color32(255, 251, 238, 0),
        new Color32(170, 52, 80, 0),
        new Color32(8, 5, 5, 0),
        new Color32(0, 0, 0, 0),
        new Color32(214, 35, 33, 0)
    };

    /// <summary>
    /// Range that GetBlockColour lerps across with a random value per block. The skin entries are
    /// equal in both tables, so skin colour never varies.
    /// </summary>
    public static Color[] blockColoursMin = new Color[] {
        new Color(0f, 0f, 0f, 1f),
        new Color(1f, 1f, 1f, 1f),
        new Color32(110, 16, 0, 0),
        new Color32(255, 251, 238, 0),
        new Color32(170, 52, 80, 0),
        new Color32(3, 2, 2, 0),
        new Color32(0, 0, 0, 0),
        new Color32(214, 35, 33, 0)
    };

    public static Color[] blockColoursMax = new Color[] {
        new Color(0f, 0f, 0f, 1f),
        new Color(1f, 1f, 1f, 1f),
        new Color32(130, 16, 0, 0),
        new Color32(255, 251, 238, 0),
        new Color32(184, 61, 91, 0),
        new Color32(8, 7, 7, 0),       
        new Color32(0, 0, 0, 0),
        new Color32(214, 35, 33, 0)
    };

    /// <summary>
    /// Per-type pair written unchanged into the uv2 channel of every vertex of a face. CreateMesh
    /// chooses the entry through GetBlockSpecGloss, or takes it from effectSpecGloss when the block
    /// has an effect.
    /// </summary>
    public static Vector2[] blockSpecGloss = new Vector2[] {
        new Vector2(0f, 0f),
        new Vector2(0.05f, 0.0001f),
        new Vector2(0.2f, 0.7f),
        new Vector2(0.2f, 0f),
        new Vector2(0.2f, 0.4f),
        new Vector2(0.05f, 0.1f),
        new Vector2(0f, 0f),
        new Vector2(0.01f, 0.01f)
    };
    /// <summary>
    /// Colour range and uv2 pair that replace the per-type values while the static OverrideColour
    /// is set.
    /// </summary>
    public static Color superHotColourMin = new Color(0.8f, 0f, 0f, 1f);
    public static Color superHotColourMax = new Color(1f, 0f, 0f, 1f);
    public static Vector2 superHotSpecGloss = new Vector2(0.1f, 0.95f);
    static Color OverrideColourMin = superHotColourMin;
    static Color OverrideColourMax = superHotColourMax;
    static Vector2 OverrideSpecGloss = superHotSpecGloss;

    /// <summary>
    /// How strongly an effect colour replaces the block colour. It is indexed by voxel type, not by
    /// effect: 0.9 for most types, 0.2 for hair and 0 for the boxing bag, so effects never show on
    /// the boxing bag.
    /// </summary>
    public static float[] effectBlendAmount = new float[] { 0.9f, 0.9f, 0.9f, 0.9f, 0.9f, 0.2f, 0.9f, 0f };

    /// <summary>
    /// Colour range per effect, indexed by the VoxelEffect_ constants. Alpha is 0 throughout, but
    /// CreateMesh replaces it with the block colour's alpha.
    /// </summary>
    public static Color[] effectColoursMin = new Color[] {
        new Color(0f, 0f, 0f, 0f),
        new Color(1f, 0f, 0f, 0f),
        new Color(0.15f, 0f, 0.1f, 0f),
        new Color(0.85f, 0f, 0.05f, 0f),
        new Color(0.4f, 0.3f, 0.3f, 0f)
    };

    public static Color[] effectColoursMax = new Color[] {
        new Color(0f, 0f, 0f, 0f),
        new Color(1f, 0f, 0f, 0f),
        new Color(0.5f, 0.1f, 0.4f, 0f),
        new Color(1f, 0.1f, 0.3f, 0f),
        new Color(0.5f, 0.4f, 0.4f, 0f)
    };

    /// <summary>
    /// uv2 pair per effect. It is used instead of the block type's pair whenever a block has a
    /// non-zero effect.
    /// </summary>
    public static Vector2[] effectSpecGloss = new Vector2[] {
        new Vector2(0f, 0f),
        new Vector2(0.2f, 0.87f),
        new Vector2(0.15f, 0.05f),
        new Vector2(0.19f, 0.8f),
        new Vector2(0.15f, 0.05f)
    };

    /// <summary>
    /// Voxel type values stored in blocks. 0 means empty everywhere in this class (face emission,
    /// active counts, chunk grouping), and the values index VoxelStrengths and the colour tables.
    /// </summary>
    public const int VoxelType_Empty = 0;
    public const int VoxelType_Skin = 1;
    public const int VoxelType_Flesh = 2;
    public const int VoxelType_Bone = 3;
    public const int VoxelType_Brain = 4;
    public const int VoxelType_Hair = 5;
    public const int VoxelType_BlackTest = 6;
    public const int VoxelType_BoxingBag = 7;
    const int NumBlockTypes = 8;
    
    //uses the following:
    //0 = no effect (reserved for future use)
    //1 = blood
    //2 = bruises
    //3 = blood & bruises
    public const int VoxelEffect_None = 0;
    public const int VoxelEffect_Blood = 1;
    public const int VoxelEffect_Bruise = 2;
    public const int VoxelEffect_BloodBruise = 3;
    public const int VoxelEffect_Burn = 4;
    const int NumEffectTypes = 5;

    /// <summary>
    /// Capacity of the static scratch arrays. 60000 vertices is 15000 faces at 4 vertices each, and
    /// 120000 indices is 20000 faces at 6 each, so the vertex arrays set the limit on faces per
    /// object.
    /// </summary>
    const int CachedVertexArraysLength = 60000;
    const int CachedIndexArraysLength = 120000;
    /// <summary>
    /// Pooled output arrays grouped into size buckets, so that rebuilding a mesh assigns an
    /// existing array instead of allocating a new one. Bucket i of each vertex cache holds (i + 1)
    /// * 1024 entries.
    /// </summary>
    public static Vector2[][] Vector2ArrayCache;
    public static Vector2[][] Vector2ArrayCache2;
    public static Vector3[][] Vector3ArrayCache;
    public static Vector4[][] Vector4ArrayCache;
    public static Color[][] ColorArrayCache;
    public static int[][] IndexArrayCache;
    /// <summary>
    /// Scratch arrays that AddLowQualityMeshDataForFace fills face by face. CreateMesh copies the
    /// used prefix into the pooled arrays.
    /// </summary>
    public static Vector2[] arrayCacheUVs;
    public static Vector2[] arrayCacheUV2s;
    public static Vector3[] arrayCacheVertices;
    public static Vector3[] arrayCacheNormals;
    public static Vector4[] arrayCacheTangents;
    public static Color[] arrayCacheColors;
    public static int[] arrayCacheIndices;

    /// <summary>
    /// Allocates the shared pools once; OnEnable calls it while GlobalsInitialised is false. It
    /// also looks up the shader property IDs that PrepareVoxelObjectForMesh writes. Vertex buckets
    /// run from 1024 to 65536 entries in 1024 steps, and index bucket i holds room for (i + 1) *
    /// 512 triangles. BlockGroupsCache is seeded with 50 chunks so chunk checks rarely allocate.
    /// </summary>
    public static void InitGlobals() {
        GlobalsInitialised = true;
        _GlossinessID = Shader.PropertyToID(_Glossiness);
        _SpecColorID = Shader.PropertyToID(_SpecColor);
        Vector2ArrayCache = new Vector2[64][];
        Vector2ArrayCache2 = new Vector2[64][];
        Vector3ArrayCache = new Vector3[64][];
        Vector4ArrayCache = new Vector4[64][];
        ColorArrayCache = new Color[64][];
        IndexArrayCache = new int[256][];
        for (int i = 0; i < 64; i++) {
            // For example, i = 2 gives 3 << 10 = 3072 entries, the bucket CreateMesh picks for
            // 2048 to 3071 vertices.
            int length = (i + 1) << 10;
            Vector2ArrayCache[i] = new Vector2[length];
            Vector2ArrayCache2[i] = new Vector2[length];
            Vector3ArrayCache[i] = new Vector3[length];
            Vector4ArrayCache[i] = new Vector4[length];
            ColorArrayCache[i] = new Color[length];
        }
        for (int i = 0; i < 256; i++) {
            // For example, i = 2 gives 1536 triangles, which is 4608 ints.
            int length = (i + 1) << 9;
            IndexArrayCache[i] = new int[length * 3];
        }
        arrayCacheUVs = new Vector2[CachedVertexArraysLength];
        arrayCacheUV2s = new Vector2[CachedVertexArraysLength];
        arrayCacheVertices = new Vector3[CachedVertexArraysLength];
        arrayCacheNormals = new Vector3[CachedVertexArraysLength];
        arrayCacheTangents = new Vector4[CachedVertexArraysLength];
        arrayCacheColors = new Color[CachedVertexArraysLength];
        arrayCacheIndices = new int[CachedIndexArraysLength];
        // Each pooled chunk gets its full-capacity index array up front, so Init on a reused chunk
        // never allocates.
        for (int i = 0; i < 50; i++) {
            var newBlockChunk = new BlockChunk();
            newBlockChunk.blocks = new int[BlockChunk.MaxBlocksInObject];            
            BlockGroupsCache.Enqueue(newBlockChunk);
        }
    }
    /// <summary>
    /// One shared mesh per commonVoxelType, so intact, effect-free objects of the same type can all
    /// render a single mesh. CommonVoxelTypeMeshesCreated records which entries have already been
    /// built.
    /// </summary>
    public static Mesh[] CommonVoxelTypeMeshes = new Mesh[MaxCommonVoxelTypeMeshes];
    public static bool[] CommonVoxelTypeMeshesCreated = new bool[MaxCommonVoxelTypeMeshes];
    const int MaxCommonVoxelTypeMeshes = 11;
    const string _Glossiness = "_Glossiness";
    const string _SpecColor = "_SpecColor";
    
    /// <summary>
    /// World position of the middle of the base mesh's bounding box. It is used as the default
    /// explosion centre and as the origin of blood effects.
    /// </summary>
    public Vector3 CenterPosition { get { 
        return transform.TransformPoint(centerOffset); 
    } }
    /// <summary>
    /// True when a body part existed and has since been destroyed (Unity's null test treats
    /// destroyed objects as null), or when the body part's enemy is dead. False for objects that
    /// never had a body part.
    /// </summary>
    public bool IsDead {
        get { return ((!bodyPart && hadBodyPart) || (bodyPart && bodyPart.enemy && bodyPart.enemy.isDead)); }
    }
    /// <summary>
    /// Marks the mesh for rebuilding and records that blocks changed since Init. The object is
    /// queued on the first call, and afterwards only when set to true on a non-bounce-back object;
    /// bounce-back objects stay queued from OnEnable instead. Because the setter sets
    /// blocksChangedSinceInit, callers that must keep that flag clear, such as Init, reset it
    /// afterwards.
    /// </summary>
    public bool Recreate {
        set {
            if (firstRecreate || (!bounceBack && value)) {
                RecreateVoxelObject(this);
                firstRecreate = false;
            }
            recreate = value;
            blocksChangedSinceInit = true;
        }
    }
    /// <summary>
    /// While InEnemyCreator is set, nothing happens unless CreatingFromRagdoll is also set, in
    /// which case the object is rebuilt from its mesh without Init. Otherwise OnEnable records the
    /// ragdoll parent, queues bounce-back objects, removes the TNObject in single-player play, and
    /// runs Init.
    /// </summary>
    private void OnEnable() {
        if (!GlobalsInitialised) {
            InitGlobals();
        }
        if (InEnemyCreator) {
            if (CreatingFromRagdoll) {
                originalVoxelObject = false;
                // When copying an existing mesh, the object must own its mesh. Clearing voxelMesh
                // and commonVoxelType makes PrepareVoxelObject create a private one instead of the
                // shared entry.
                if (CopyFromExistingMesh) {
                    if (voxelMesh) {
                        voxelMesh = null;
                    }
                    commonVoxelType = -1;
                }
                Recreate = true;
                PrepareVoxelObject(0f);
                thisMeshFilter = GetComponent<MeshFilter>();
                thisMeshRenderer = GetComponent<MeshRenderer>();
                thisBoxCollider = GetComponent<BoxCollider>();
                thisRigidbody = GetComponent<Rigidbody>();
                thisMeshCollider = GetComponent<MeshCollider>();
            }
        } else {
            // BodyBigMan and BodyMuscles treat every skin face as textured, including faces
            // exposed inside the grid (see forceAttempt2 in CreateMesh).
            skinIsAlwaysTex = internalStructure == InternalStructure.BodyBigMan || internalStructure == InternalStructure.BodyMuscles;
            ragdollParent = transform.parent;
            ragdollParentLocalPos = transform.localPosition;
            // Added without a Contains check. Because LateUpdateVoxelObjects keeps bounce-back
            // objects after every pass, they stay queued for their whole lifetime.
            if (bounceBack) {
                VoxelObjectsToRecreate.Add(this);
            }
            if (Application.isPlaying) {
                if (NetworkManager.IsSinglePlayer && tnObject) {
                    Destroy(tnObject);
                }
            }
            Init(true);
        }
    }
    /// <summary>
    /// Full initialisation: picks the physics layer, sets up renderer and collider, reads the mesh,
    /// sizes the block arrays, adds a rigidbody, fills blocks from internalStructure and spawns
    /// extra objects. It returns at once on a disabled component. It ends by requesting a rebuild
    /// while leaving blocksChangedSinceInit false, so CheckForDisconnectedChunks does not send a
    /// plain sync until a real change happens.
    /// </summary>
    private void Init(bool createdRigidbody = true) {
        if (!enabled) { return; }
        // Set once and never cleared, so a body part destroyed later still counts as having
        // existed.
        if (!hadBodyPart) {
            hadBodyPart = bodyPart != null;
        }
        DynamicOptimiser.IgnoreFrame = true;
        // Priority order: voxelCollisionOnly first, then the animating layer for body parts,
        // otherwise the plain voxel object layer.
        gameObject.layer = voxelCollisionOnly ? LayerManager.VoxelOnlyLayer : (bodyPart ? LayerManager.VoxelObjectAnimatingLayer : LayerManager.VoxelObjectLayer);
        PrepareVoxelObjectForMesh();
        PrepareVoxelObject(0f);
        // The ragdoll is only found through an enemy. Without one, Sever does nothing and returns
        // null.
        ragdoll = (bodyPart && bodyPart.enemy) ? bodyPart.enemy.GetComponent<Ragdoll>() : null;
        if (createdRigidbody) {
            thisRigidbody = GetComponent<Rigidbody>();
            if (thisRigidbody == null) {
                thisRigidbody = gameObject.AddComponent<Rigidbody>();
            }
            // Continuous detection, plus FreezeAll while lockToParent is set.
            // DisconnectAndAddPhysics later clears lockToParent, and AddPhysics removes the
            // constraints.
            thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            if (lockToParent) {
                thisRigidbody.constraints = RigidbodyConstraints.FreezeAll;
            }
        }
        if (initBlocks) {
            InitBlocks();
        }
        if (extraObjects != null) {
            // Raising InEnemyCreator makes the OnEnable of each instantiated VoxelObject skip its
            // own Init. That lets the extra object be parented and positioned first and then
            // initialised explicitly below.
            InEnemyCreator = true;
            int extraObjectsCount = extraObjects.Count;
            extraObjectInstances = new List<GameObject>(extraObjectsCount);
            // Saved IDs are handed out in order across all extra objects and their child
            // TNObjects. The order of extraObjects and of each ChildTNObjects list therefore
            // decides which saved uid each network object receives. Once the saved list runs out,
            // objects are registered through NetObjectManager.AddAdditionalNetObject instead.
            int existingExtraNetObjectsSearchIndex = 0;
            int existingExtraNetObjectLength = 0;
            ChildTNObjects savedChildTNObjects = null;
            if (bodyPart && bodyPart.enemy) {
                savedChildTNObjects = bodyPart.enemy.GetComponent<ChildTNObjects>();
                if (savedChildTNObjects) {
                    existingExtraNetObjectLength = savedChildTNObjects.sceneStoredAdditionalNetObjectIDs.Length;
                }
            }
            for (int i = 0; i < extraObjectsCount; i++) {
                var extraEnemyObject = extraObjects[i].extraEnemyObject;
                GameObject newEO = Instantiate(extraEnemyObject.prefab);
                TNObject eoTNO = newEO.GetComponent<TNObject>();
                // Only network objects without a uid (0) are given one; objects whose prefab
                // already carries an ID keep it.
                if (eoTNO && eoTNO.uid == 0) {
                    if (existingExtraNetObjectsSearchIndex < existingExtraNetObjectLength) {
                        eoTNO.uid = (uint)savedChildTNObjects.sceneStoredAdditionalNetObjectIDs[existingExtraNetObjectsSearchIndex];
                        existingExtraNetObjectsSearchIndex++;
                        eoTNO.Register();
                    } else {
                        NetObjectManager.AddAdditionalNetObject(eoTNO);
                    }                    
                }
                var childTNObjects = newEO.GetComponent<ChildTNObjects>();
                if (childTNObjects) {
                    int btnoCount = childTNObjects.numChildTNObjects;                    
                    for (int j = 0; j < btnoCount; j++) {
                        var childTNO = childTNObjects.childTNObjects[j];
                        if (childTNO != null && childTNO.uid == 0) {
                            if (existingExtraNetObjectsSearchIndex < existingExtraNetObjectLength) {
                                childTNO.uid = (uint)savedChildTNObjects.sceneStoredAdditionalNetObjectIDs[existingExtraNetObjectsSearchIndex];
                                existingExtraNetObjectsSearchIndex++;
                                childTNO.Register();
                            } else {
                                NetObjectManager.AddAdditionalNetObject(childTNO);
                            }                            
                        }
                    }
                }
                // Parented with its world position kept, then the local position and rotation are
                // overwritten from the extra object's settings, so the prefab's own placement is
                // discarded.
                Transform mainTransform = newEO.transform;
                mainTransform.SetParent(transform, true);

                mainTransform.localPosition = extraEnemyObject.localPosition;
                mainTransform.localRotation = Quaternion.Euler(extraEnemyObject.localRotation);
                
                if (extraEnemyObject.isVoxelObject) {
                    //extra object is broken up later on
                    var eoVO = newEO.GetComponent<VoxelObject>();
                    // The voxel extra is attached back to this object through its first
                    // ConnectedTransform, so the prefab needs at least one. The connection's
                    // baseBlocks become a fresh copy of the extra's own baseBlocks, not a shared
                    // reference.
                    eoVO.Init(true);
                    //reconnect the extra object                    
                    eoVO.connectedTransforms[0].connectedTransform = transform;
                    eoVO.connectedTransforms[0].Setup();

                    int bbCount = eoVO.baseBlocks.Length;
                    eoVO.connectedTransforms[0].baseBlocks = new int[bbCount];
                    for (int j = 0; j < bbCount; j++) {
                        eoVO.connectedTransforms[0].baseBlocks[j] = eoVO.baseBlocks[j];
                    }

                    // The extra loses its rigidbody so it moves with this object. Its collider is
                    // then disabled and re-enabled.
                    Destroy(eoVO.thisRigidbody);

                    Collider eoC = eoVO.GetComponent<Collider>();
                    if (eoC) {
                        eoC.enabled = false;
                        eoC.enabled = true;
                    }

                    extraObjectInstances.Add(newEO);
                } else {
                    // Non-voxel extras have all child colliders switched off unless allowCollision
                    // is set. DoSeparateExtraObjects turns them back on for removeOnHit extras.
                    if (!extraEnemyObject.allowCollision) {
                        Collider[] eoColl = newEO.GetComponentsInChildren<Collider>();
                        int eoCollLength = eoColl.Length;
                        for (int j = 0; j < eoCollLength; j++) {
                            eoColl[j].enabled = false;
                        }
                    }

                    //prepare extra non voxel object                    
                    Rigidbody[] eoR = newEO.GetComponentsInChildren<Rigidbody>();
                    // Rigidbodies become kinematic and, in multiplayer, their sync components
                    // inactive. DoSeparateExtraObjects reverses both when the extra is knocked
                    // off.
                    int eoRLength = eoR.Length;
                    for (int j = 0; j < eoRLength; j++) {
                        eoR[j].isKinematic = true;
                        if (NetworkManager.IsMultiplayer) {
                            var eoJALVIRIOSync = eoR[j].GetComponent<JALVIRIOSyncRigidbody>();
                            if (eoJALVIRIOSync) {
                                eoJALVIRIOSync.isActive = false;
                            }
                        }
                    }
                    // extraObjectInstances gets exactly one entry per extraObjects entry, in the
                    // same order. DoSeparateExtraObjects relies on this when it pairs the two
                    // lists by index.
                    extraObjectInstances.Add(newEO);
                }
            }
            InEnemyCreator = false;
        }
        // The order matters: the Recreate setter sets blocksChangedSinceInit, so it is cleared
        // again on the next line.
        Recreate = true;
        blocksChangedSinceInit = false;
        numBlocksChanged = true;
    }
    /// <summary>
    /// Reads the base mesh and derives the half-block sizes. It then sizes the block arrays,
    /// allocating new ones only when blocks is null or empty, so serialized data survives. Finally
    /// it picks the mesh to build into: the shared CommonVoxelTypeMeshes entry for a common type
    /// (created on first use), or a new private mesh. A non-positive desiredVoxelSize makes
    /// CreateFromMesh derive blockSize from the mesh.
    /// </summary>
    public void PrepareVoxelObject(float desiredVoxelSize) {
        CreateFromMesh(desiredVoxelSize);
        halfBlock = new Vector3(blockSize * 0.5f, blockSize * 0.5f, blockSize * 0.5f);
        halfBlockSizeSqr = halfBlock.sqrMagnitude;
        SetupBlockArray(blocks == null || blocks.Length == 0);
        if (commonVoxelType >= 0) {
            voxelMesh = CommonVoxelTypeMeshes[commonVoxelType];
            if (voxelMesh == null) {
                voxelMesh = new Mesh();
                CommonVoxelTypeMeshes[commonVoxelType] = voxelMesh;
                meshIsCommon = true;
            }
        } else {
            voxelMesh = new Mesh();
            meshIsCommon = false;
        }  
        thisMeshFilter = GetComponent<MeshFilter>();
        // With CopyFromExistingMesh, the mesh already on the MeshFilter is copied into voxelMesh,
        // so the object shows its previous geometry before its first rebuild.
        if (CopyFromExistingMesh && thisMeshFilter.sharedMesh) {
            thisMeshCollider = GetComponent<MeshCollider>();
            CopyVoxelMesh(thisMeshFilter.sharedMesh, voxelMesh);
        }
    }
    /// <summary>
    /// Set once a mesh has been handed to the filter. A common-type object uses it to assign the
    /// shared mesh only once.
    /// </summary>
    bool hasAssignedMesh = false;
    [HideInInspector]
    public bool meshIsCommon = false;
    public float xOffset = 0f;
    public float yOffset = 0f;
    public float zOffset = 0f;
    public int numActiveBlocks = 0;
    public bool effectsApplied = false;

    /// <summary>
    /// height * depth, the stride of one x step in the flat arrays. For a 10 x 10 x 10 grid it is
    /// 100, so block (3, 4, 5) sits at index 3*100 + 4*10 + 5 = 345.
    /// </summary>
    public int heightTimesDepth = 0;
    public float heightTimesDepthRecip = 0;
    public int numBlocks = 0;

    /// <summary>
    /// One byte per block: its voxel type (0 = empty) and its VoxelEffect_ value. Both arrays have
    /// numBlocks entries. SetBlocks and SetBlockEffects replace them by reference rather than
    /// copying.
    /// </summary>
    public byte[] blocks;
    public byte[] blockEffects;
    /// <summary>
    /// When set, SeparateChunks splits off any connected group that lacks an attach point, even
    /// when the object still forms a single group.
    /// </summary>
    public bool requiresAttachPoint = false;
    Mesh voxelMesh;
    public Mesh VoxelMesh {
        get {
            return voxelMesh;
        }
        set {
            voxelMesh = value;
        }
    }
    MeshFilter thisMeshFilter;
    MeshRenderer thisMeshRenderer;
    public Material ObjectMaterial {
        get {
            return thisMeshRenderer.sharedMaterial;
        }
    }
    Rigidbody thisRigidbody;
    public MeshCollider thisMeshCollider;
    public BoxCollider thisBoxCollider;
    public ConnectedTransform[] connectedTransforms;
    uint[] newObjectIDsForClient;
    TNObject tnObjectValue;
    /// <summary>
    /// Lazily cached. The component is looked up again whenever the cached reference is null or
    /// destroyed, because Unity's == null test covers destroyed components.
    /// </summary>
    public TNObject tnObject {
        get {
            if (tnObjectValue == null) {
                tnObjectValue = GetComponent<TNObject>();
            }
            return tnObjectValue;
        }
    }

    /// <summary>
    /// Ensures a MeshFilter and MeshRenderer exist and picks the collider. An object missing at
    /// most 6 blocks (numActiveBlocks &gt;= numBlocks - 6) keeps a BoxCollider; anything more
    /// damaged gets a convex MeshCollider. For example, with 1000 blocks, 994 active keeps the box
    /// and 993 switches to the mesh collider. Glossiness and specular colour are written to the
    /// shared material, so every renderer using it sees them; the property IDs come from
    /// InitGlobals.
    /// </summary>
    public void PrepareVoxelObjectForMesh() {
        thisMeshFilter = GetComponent<MeshFilter>();
        if (!thisMeshFilter) {
            thisMeshFilter = gameObject.AddComponent<MeshFilter>();
        }
        thisMeshRenderer = GetComponent<MeshRenderer>();
        if (!thisMeshRenderer) {
            thisMeshRenderer = gameObject.AddComponent<MeshRenderer>();
        }
        bool allBlocksActive = numActiveBlocks >= numBlocks - 6;
        thisBoxCollider = GetComponent<BoxCollider>();
        if (!allBlocksActive && thisBoxCollider) {
            Destroy(thisBoxCollider);
        } else if (allBlocksActive && !thisBoxCollider) {
            thisBoxCollider = gameObject.AddComponent<BoxCollider>();
        }
        thisMeshCollider = GetComponent<MeshCollider>();
        if (allBlocksActive && thisMeshCollider) {
            Destroy(thisMeshCollider);
        } else if (!allBlocksActive && !thisMeshCollider) {
            thisMeshCollider = gameObject.AddComponent<MeshCollider>();
        }
        if (!allBlocksActive) {
            thisMeshCollider.convex = true;
        }
        if (useParentsMesh) {
            if (bodyPart == null) {
                bodyPart = transform.GetComponent<Bodypart>();
            }
            if (thisMeshRenderer.sharedMaterial == null) {
                Debug.LogError("thisMeshRenderer.sharedMaterial is null " + name);
            }
        }
        thisMeshRenderer.sharedMaterial.SetFloat(_GlossinessID, 1f);
        thisMeshRenderer.sharedMaterial.SetColor(_SpecColorID, Color.white);
    }
    bool firstRecreate = true;
    public bool recreate = false;
    public bool numBlocksChanged = false;
    bool blocksChangedSinceInit = false;
    bool clientChangedBlocksThisFrame = false;
    static int _GlossinessID = 0;
    static int _SpecColorID = 0;

    /// <summary>
    /// Destroys the mesh only when meshIsCommon is false. A shared CommonVoxelTypeMeshes entry
    /// flagged as common is left for the other objects using it.
    /// </summary>
    void OnDisable() {
        if (voxelMesh != null) {
            bool cached = !meshIsCommon;
            if (cached) {
                DestroyImmediate(voxelMesh);
            }
        }
    }

    public bool hasDetailTexture = false;
    public bool stuck = false;
    public bool skinIsAlwaysTex = false;
    public bool hasSeparatedExtraObjects = false;

    /// <summary>
    /// Extra prefabs spawned by Init. extraObjectInstances holds the spawned objects at matching
    /// indices.
    /// </summary>
    public List<Enemy.ExtraObject> extraObjects;

    public List<GameObject> extraObjectInstances;
    public List<GameObject> extraVoxelObjectInstances;
    /// <summary>
    /// Colliders this object ignores. Sever nulls the entry of a collider whose transform is cut
    /// off.
    /// </summary>
    public Transform[] ignoreColliders;

    /// <summary>
    /// Queue processed by LateUpdateVoxelObjects. The Alt list collects the objects that must stay
    /// queued, so the main list can be rebuilt after the pass instead of changed while it is being
    /// iterated.
    /// </summary>
    static List<VoxelObject> VoxelObjectsToRecreate = new List<VoxelObject>();
    static List<VoxelObject> VoxelObjectsToRecreateAlt = new List<VoxelObject>();

    /// <summary>
    /// Adds the object only once. The Contains check is a linear search over the queue.
    /// </summary>
    public static void RecreateVoxelObject(VoxelObject vo) {
        if (!VoxelObjectsToRecreate.Contains(vo)) {
            VoxelObjectsToRecreate.Add(vo);
        }
    }
    /// <summary>
    /// Runs DoLateUpdate for every queued object, then keeps only those that still need work:
    /// bounce-back objects always, others only if their recreate flag is set again by the time the
    /// check runs. voICount is read once, so a pass covers only the objects queued before it
    /// started. Sends during the pass happen with NetworkManager.ForceReliableBuffering set, and in
    /// multiplayer a blank packet goes to the other peers at the end.
    /// </summary>
    public static void LateUpdateVoxelObjects() {
        NetworkManager.ForceReliableBuffering = true;
        int countAlt = 0;
        int voICount = VoxelObjectsToRecreate.Count;
        for (int i = 0; i < voICount; i++) {
            VoxelObject vO = VoxelObjectsToRecreate[i];
            if (vO != null) {
                vO.DoLateUpdate();
                if (vO.bounceBack || vO.recreate) {
                    countAlt++;
                    VoxelObjectsToRecreateAlt.Add(vO);
                }
            }
        }
        VoxelObjectsToRecreate.Clear();
        for (int i = 0; i < countAlt; i++) {
            VoxelObjectsToRecreate.Add(VoxelObjectsToRecreateAlt[i]);
        }
        VoxelObjectsToRecreateAlt.Clear();
        NetworkManager.ForceReliableBuffering = false;
        if (NetworkManager.IsMultiplayer) {
            NetworkManager.Instance.SendBlankPacket(true, NetworkManager.SendTarget.Others);
        }
    }

    /// <summary>
    /// True for objects that no longer belong to a living networked enemy: no TNObject, no body
    /// part or enemy, a dead enemy, or a dynamically created network object. DoLateUpdate lets
    /// clients run chunk checks on these, as the host does for everything.
    /// </summary>
    private bool IsMPSeveredOrDeadElement() {
        return (tnObject == null || bodyPart == null || bodyPart.enemy == null || bodyPart.enemy.isDead || NetObjectManager.IsDynamic(tnObject.uid));
    }

    /// <summary>
    /// Per-frame work for a queued object. A due bounce-back refill fires first. When recreate is
    /// set, a bounce-back object schedules its refill. An emptied object hides its renderer,
    /// colliders and joint-bone renderers and disables itself. Otherwise eligible peers check for
    /// detached chunks, the mesh is rebuilt, and a client that damaged a live object reports its
    /// blocks to the host. recreate and numBlocksChanged are cleared at the end, after any SetBlock
    /// calls made by the chunk check.
    /// </summary>
    public void DoLateUpdate() {
        if (bounceBack && doBounceBack && bounceBackAtTime < Time.time) {
            doBounceBack = false;
            // Each SetBlock here sets recreate, so the refilled grid is rebuilt on the next pass.
            // The object is still in the queue because bounceBack keeps it there.
            for (int i = 0; i < blocks.Length; i++) {
                SetBlock(i, nonHumanVoxelType);
            }
        }
        if (recreate) {
            if (bounceBack && !doBounceBack) {
                // For example, with the default bounceBackTime, a change seen at Time.time 5.0
                // schedules the refill for 5.2. Later changes before then do not push it back,
                // because doBounceBack is already set.
                bounceBackAtTime = Time.time + bounceBackTime;
                doBounceBack = true;
            }
            if (numActiveBlocks == 0) {
                if (thisMeshCollider) {
                    thisMeshCollider.enabled = false;
                }
                if (thisMeshRenderer) {
                    thisMeshRenderer.enabled = false;
                }
                if (thisBoxCollider) {
                    thisBoxCollider.enabled = false;
                }
                int ctLength = connectedTransforms.Length;
                for (int i = 0; i < ctLength; i++) {
                    if (connectedTransforms[i].jointBoneRenderer) {
                        connectedTransforms[i].jointBoneRenderer.enabled = false;
                    }
                }
                // Disabling the component also stops CreateMesh and Init, which both return early
                // while enabled is false.
                enabled = false;
            } else {                
                if (NetworkManager.IsSinglePlayerOrHost || IsMPSeveredOrDeadElement()) {
                    // Chunk checks run only after a real block change, never for bounce-back
                    // objects, and only in play mode. Both branches make the same call.
                    if (numBlocksChanged && !bounceBack && Application.isPlaying) {
                        if (NetworkManager.IsSinglePlayerOrHost) {
                            //blocks changed on host so let's check for chunks
                            CheckForDisconnectedChunks(false);//causes all clients to recreate
                        } else {
                            CheckForDisconnectedChunks(false);
                        }
                    }
                }
                RunCreateMesh();
                // clientChangedBlocksThisFrame is set by DoDamageToBlocks on clients. The report
                // goes out only for non-dynamic objects that are either additional predefined
                // network objects or parts of a living enemy.
                if (clientChangedBlocksThisFrame && NetworkManager.IsMultiplayerAndNotHost) {
                    if (tnObject && !NetObjectManager.IsDynamic(tnObject.uid)) {
                        if (NetObjectManager.IsAdditionalPredefined(tnObject.uid) || (bodyPart != null && bodyPart.enemy != null && !bodyPart.enemy.isDead)) {
                            // The whole blocks array is LZ4-compressed into NetObjectManager's
                            // shared buffer and sent to the host alone as RFC_VoxelObjectHostSync.
                            // The host applies only removals (see HostReceiveVoxelObjectChange).
                            // The flag is cleared only when this branch runs.
                            if (LZ4.compressBuffer(blocks, ref NetObjectManager.NewBlocksCompressed, 6, true)) {
                                if (tnObject) {
                                    NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, NetObjectManager.GetTNObject(), RFC_VoxelObjectHostSync, tnObject.uid, NetObjectManager.NewBlocksCompressed);
                                }
                            } else {
                                Debug.LogError("Failed to compress blocks for HostReceiveVoxelObjectChange");
                            }  
                            clientChangedBlocksThisFrame = false;
                        }
                    }
                }
            }

            recreate = false;
            numBlocksChanged = false;
        }
    }
    /// <summary>
    /// Applies block data sent by the host. SetBlocks keeps the array by reference and may destroy
    /// this object when it has no connected transforms and at most 2 blocks remain. A null effects
    /// array leaves the current effects unchanged.
    /// </summary>
    public void ClientSyncBlocks(byte[] newBlocks, byte[] newBlockEffects) {
        SetBlocks(newBlocks);
        if (newBlockEffects != null) {
            SetBlockEffects(newBlockEffects);
        }
        clientChangedBlocksThisFrame = false;
    }
    /// <summary>
    /// Applies host block data and repeats the chunk split locally. The host's new object IDs are
    /// loaded into NetObjectManager before CheckForDisconnectedChunks runs and cleared afterwards,
    /// so the IDs are available there while the split creates new objects.
    /// </summary>
    public void ClientSyncNewChunks(byte[] newBlocks, byte[] newBlockEffects, uint[] newIDs) {
        SetBlocks(newBlocks);
        if (newBlockEffects != null) {
            SetBlockEffects(newBlockEffects);
        }

        NetObjectManager.ClearNewObjects();
        NetObjectManager.SetNewIDs(newIDs);
        CheckForDisconnectedChunks(false);

        NetObjectManager.ClearNewObjects();
        clientChangedBlocksThisFrame = false;
    }
    /// <summary>
    /// Host side of a client's block report. It walks the received array and removes every block
    /// that the client has empty but the host still holds, using SetBlock so counts, rebuild and
    /// chunk checks follow. Blocks the client has and the host lacks are not restored. The received
    /// array must not be longer than blocks.
    /// </summary>
    public void HostReceiveVoxelObjectChange(byte[] newBlocks, byte[] newBlockEffects) {
        //got new voxel object data
        int newBlocksLength = newBlocks.Length;
        for (int i = 0; i < newBlocksLength; i++) {
            if (newBlocks[i] == 0 && blocks[i] != 0) {
                SetBlock(i, 0);
            }
        }
    }


    /// <summary>
    /// Disables the mesh collider for one physics step and re-enables it on the next.
    /// </summary>
    private IEnumerator RecalculateCOG() {
        yield return new WaitForFixedUpdate();
        thisMeshCollider.enabled = false;
        yield return new WaitForFixedUpdate();
        thisMeshCollider.enabled = true;
    }

    /// <summary>
    /// When the object is selected, draws each base block as a yellow cube in local space. Indices
    /// are decoded into x, y, z the same way InitBlocks does.
    /// </summary>
    void OnDrawGizmosSelected() {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.cyan;
        Vector3 blockDrawPosition = new Vector3();
        Vector3 blockSizeV3 = new Vector3(blockSize, blockSize, blockSize);
        Gizmos.color = Color.yellow;
        for (int i = 0; i < baseBlocks.Length; i++) {
            int x = (int)(baseBlocks[i] / (float)(heightTimesDepth));
            int y = (int)((baseBlocks[i] - ((float)x * (float)heightTimesDepth)) / depth);
            int z = baseBlocks[i] - (x * heightTimesDepth) - (y * depth);

            blockDrawPosition.x = ((float)x + 0.5f) * blockSize + xOffset;
            blockDrawPosition.y = ((float)y + 0.5f) * blockSize + yOffset;
            blockDrawPosition.z = ((float)z + 0.5f) * blockSize + zOffset;
            Gizmos.DrawCube(blockDrawPosition, blockSizeV3);
        }
        Gizmos.color = Color.white;
        Gizmos.matrix = Matrix4x4.identity;
    }
    /// <summary>
    /// Flat indices of the blocks that anchor this object to its connections. Chunk grouping counts
    /// which groups contain them, and DoDamageToBlocks protects them in superficial and
    /// unbreakable-bone modes. InitBlocks replaces the array, except for NonHuman and BigBeard,
    /// which keep the serialized value.
    /// </summary>
    public int[] baseBlocks = new int[1];
    /// <summary>
    /// Init calls InitBlocks only while this is set. SplitChunkIntoNewObject clears it on the
    /// object it splits from.
    /// </summary>
    public bool initBlocks = true;
    public bool isConnected = true;
    
    /// <summary>
    /// Per-block layout strings, read by InitBlocks at the flat block index, one character per
    /// block. InitBlocks maps S to skin, F to flesh, B to bone, P to brain, H to hair and E to
    /// empty. A string must be at least numBlocks long for the structure that uses it.
    /// </summary>
    const string headStructure = @"SSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFFFFFFFFSSFFBBBBFFSSFFBBBBBFSSFFBBBBBFSSFFBBBBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFBBBBBBFSSFBBBBBBFSSBBPPPPBBSSBBPPPPBBSSBBPPPPBBSSBBPPPPBBSSFBBBBBBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSBFBBFBBFSSFBPPPPBFSSBPPPPPPBSSBPPPPPPBSSBPPPPPPBSSBPPPPPPBSSFBPPPPBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSBFBBBBBFSSFBPPPPBFSSBPPPPPPBSBBPPPPPPBSBBPPPPPPBSSBPPPPPPBSSFBPPPPBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSBFBBBBBFSSFBPPPPBFSSBPPPPPPBSBBPPPPPPBSBBPPPPPPBSSBPPPPPPBSSFBPPPPBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSBFBBFBBFSSFBPPPPBFSSBPPPPPPBSSBPPPPPPBSSBPPPPPPBSSBPPPPPPBSSFBPPPPBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSFBBBBBBFSSFBBBBBBFSSBBPPPPBBSSBBPPPPBBSSBBPPPPBBSSBBPPPPBBSSFBBBBBBFSSFFBBBBFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFFFFFFFFSSFFBBBBFFSSFFBBBBBFSSFFBBBBBFSSFFBBBBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSS";
    const string bodyStructure = @"SSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFSSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSS";
    private static string bodyBigManStructure = "EEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFSSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSSEEEEESSSSS";
    private static string bodyMusclesStructure = "EEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFSSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSBBBBBBBBBBBBBBBBBBBBSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFFFFFFFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSFFFFFFFFSSFBFBFBFFSSFBFBFBFFSSFFFFFFFFSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSSEEEESSSSSS";
    const string hipsStructure=@"SSSSSSSSSSSSSSSBBSSBSSSSSSSBBSSBSSSSSSSSBSSBSSSSSSSSBBSBBSSSSSSSBBSBBSSSSSSSBSSBSSSSSSSBBSSBSSSSSSSBBSSBSSSSSSSSSSSSSSSS";
    private static string afroStructure = "EEEEEEEEEEEEEEEEEEEEEEEEEEEHHEEEEEEEEEHHHHHEEEEEEHHHHHHEEEEEEHHHHHHHHHEEEHHHHHHHHHHEEEHHHHHHHHHEEEEHHHHHHHEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEHHHEEEEEEEEEHHHEEHHEEEEHHHHHHHEEEEEHHHHHHHEEEEEHHHHHHHHHHEEHHHHHHHHHHHEHHHHHHHHHHHEHHHHHHHHHHHEEHHHHHHHHHEEEEEEEEEEEEEEHHHHEEEEEEEEHHHHEEEEEEEEHHHHEEHHHEEHHHHHHHHHEEEHHHHHHHHHHHEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEEHHHHHHHHEEEHEEEEEEEEEEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHEEEEEEEEEEEHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEEEHHEEEEEEEEHEHHEEEEEEEEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEHHHHEEEEEEEEHHHHEEEEEEEEHHHHEEHHHEEHHHHHHHHHEEEHHHHHHHHHHHEHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHEHHHHHHHHHHEEEHHHHHHHHEEEEEEEEEEEEEEEEHHHEEEEEEEEEHHHEEHHEEEEHHHHHHHEEEEEHHHHHHHEEEEEHHHHHHHHHHEEHHHHHHHHHHHEHHHHHHHHHHHEHHHHHHHHHHHEEHHHHHHHHHEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEEHHEEEEEEEEEHHHHHEEEEEEHHHHHHEEEEEEHHHHHHHHHEEEHHHHHHHHHHEEEHHHHHHHHHEEEEHHHHHHHEEEEEEEEEEEEEEEEEEEEEEEEEE";
    const string bigBeardStructure=@"EEEEEEEEEEEEEEEEHEHHEHEEEEEEEEHEEHEEHHEHHEEHEEHEEEEHEEHEEHHEHHEHHHEHHEHEHEEHHEHHEHHEHHHHHHEHHEEEHEEHHEHHEHHEHHHHHHEHHEEEHEEHHEHHEHHHHHHHHHEHHEEEHEEHHEHHEHHHHHHHHHEHHEEEHEEHHEHHEHHEHHHHHHEHHEEEHEEHHEHHEHHEHHHHHHEHHEEEEEEHEEHEEHHEHHEHHHEHHEHEEEEEEEHEEHEEHHEHHEEHEEHEEEEEEEEEEEEEEEEEHEHHEHEE";
    /// <summary>
    /// Fills every block from internalStructure and rebuilds numActiveBlocks and baseBlocks.
    /// Indices are walked from last to first and decoded into x, y, z; with height and depth 10, i
    /// = 345 gives x = 3, y = 4, z = 5. Characters with no matching branch leave the block as it
    /// was for Head, Body and Hips, but empty it for BodyBigMan, BodyMuscles, Afro and BigBeard.
    /// </summary>
    public void InitBlocks() {
        List<int> baseBlocksArray = new List<int>(8);
        numActiveBlocks = 0;
        for (int i = blocks.Length - 1; i >= 0; i--) {
            int x = (int)(i / (float)(heightTimesDepth));
            int y = (int)((i - ((float)x * (float)heightTimesDepth)) / depth);
            int z = i - (x * heightTimesDepth) - (y * depth);
            switch (internalStructure) {
                case InternalStructure.Head:                
                    hasDetailTexture = true;
                    if (headStructure[i] == 'S') {
                        blocks[i] = VoxelType_Skin;
                    }else if (headStructure[i] == 'F') {
                        blocks[i] = VoxelType_Flesh;
                    }else if (headStructure[i] == 'B') {
                        blocks[i] = VoxelType_Bone;
                        // Only bone on the grid boundary (any coordinate at 0 or at its maximum)
                        // becomes a base block, so the anchors sit where the part meets its
                        // neighbours.
                        if (x == 0 || x == width - 1 || y == 0 || y == height - 1 || z == 0 || z == depth - 1) {
                            baseBlocksArray.Add(i);
                        }
                    }else if (headStructure[i] == 'P') {
                        blocks[i] = VoxelType_Brain;
                    }
                break;
            case InternalStructure.LimbZUp:
                // The shell on the four sides perpendicular to x and y is skin and the core is
                // bone. Core bone at z = 0 or z = depth - 1 becomes a base block, giving each end
                // of the limb its own anchors.
                if (x == 0 || x == width - 1 || y == 0 || y == height - 1) {
                    blocks[i] = VoxelType_Skin;
                }else {
                    blocks[i] = VoxelType_Bone;
                    if (z == 0 || z == depth - 1) {
                        baseBlocksArray.Add(i);
                    }
                }
                break;
            case InternalStructure.LimbYUp:
                // Same as LimbZUp with y as the long axis: the shell lies on the x and z sides,
                // and the anchors are the core bone at y = 0 and y = height - 1.
                if (x == 0 || x == width - 1 || z == 0 || z == depth - 1) {
                    blocks[i] = VoxelType_Skin;
                } else {
                    blocks[i] = VoxelType_Bone;
                    if (y == 0 || y == height - 1) {
                        baseBlocksArray.Add(i);
                    }
                }
                break;
            case InternalStructure.Body:
                if (bodyStructure[i] == 'S') {
                    blocks[i] = VoxelType_Skin;
                }else if (bodyStructure[i] == 'F') {
                    blocks[i] = VoxelType_Flesh;
                }else if (bodyStructure[i] == 'B') {
                    blocks[i] = VoxelType_Bone;
                    if (x == 0 || x == width - 1 || y == 0 || y == height - 1 || z == 0 || z == depth - 1) {
                        baseBlocksArray.Add(i);
                    }
                }
                //boxing ribs
                if (z == depth - 1 && y == 3) {
                    if (x == 0 || x == width - 1) {
                        baseBlocksArray.Add(i);
                    }
                }
                break;
            case InternalStructure.BodyBigMan:
                if (bodyBigManStructure[i] == 'S') {
                    blocks[i] = VoxelType_Skin;
                } else if (bodyBigManStructure[i] == 'F') {
                    blocks[i] = VoxelType_Flesh;
                } else if (bodyBigManStructure[i] == 'B') {
                    blocks[i] = VoxelType_Bone;
                    if (x == 0 || x == width - 1 || y == 0 || y == height - 1 || z == 0 || z == depth - 1) {
                        baseBlocksArray.Add(i);
                    }
                } else {
                    blocks[i] = VoxelType_Empty;
                }
                //boxing ribs
                if (z == depth - 1 && y == 3) {
                    if (x == 0 || x == width - 1) {
                        baseBlocksArray.Add(i);
                    }
                }
                break;
            case InternalStructure.BodyMuscles:
                if (bodyMusclesStructure[i] == 'S') {
                    blocks[i] = VoxelType_Skin;
                } else if (bodyMusclesStructure[i] == 'F') {
                    blocks[i] = VoxelType_Flesh;
                } else if (bodyMusclesStructure[i] == 'B') {
                    blocks[i] = VoxelType_Bone;
                    if (x == 0 || x == width - 1 || y == 0 || y == height - 1 || z == 0 || z == depth - 1) {
                        baseBlocksArray.Add(i);
                    }
                } else {
                    blocks[i] = VoxelType_Empty;
                }
                //boxing ribs
                if (z == depth - 1 && y == 3) {
                    if (x == 0 || x == width - 1) {
                        baseBlocksArray.Add(i);
                    }
                }
                break;
            case InternalStructure.FleshOnly:
                blocks[i] = VoxelType_Flesh;
                break;
            case InternalStructure.SkinOnly:
                blocks[i] = VoxelType_Skin;
                break;
            case InternalStructure.Hips:
                if (hipsStructure[i] == 'S') {
                    blocks[i] = VoxelType_Skin;
                }
                else if (hipsStructure[i] == 'F') {
                    blocks[i] = VoxelType_Flesh;
                }
                else if (hipsStructure[i] == 'B') {
                    blocks[i] = VoxelType_Bone;
                }
                break;

            case InternalStructure.Afro:
                if (afroStructure[i] == 'H') {
                    blocks[i] = VoxelType_Hair;
                }
                else {
                    blocks[i] = VoxelType_Empty;
                }
                break;
            case InternalStructure.BigBeard:
                if (bigBeardStructure[i] == 'H') {
                    blocks[i] = VoxelType_Hair;
                }
                else {
                    blocks[i] = VoxelType_Empty;
                }
                break;
            case InternalStructure.NonHuman:
                blocks[i] = nonHumanVoxelType;
                break;
            default:
                blocks[i] = VoxelType_Skin;
                break;
            }
            // Counted after the switch, so every structure, including the ones that only overwrite
            // some characters, ends with an exact active count.
            if (blocks[i] != 0) {
                numActiveBlocks++;
            }
        }

        // Hips and Afro add fixed base block indices on top of anything found above. For Afro,
        // eight runs of eight consecutive indices start at 470, and each run starts 132 after the
        // previous one (8 + 124): 470..477, 602..609, and so on.
        if (internalStructure == InternalStructure.Hips) {
            baseBlocksArray.Add(102);
            baseBlocksArray.Add(18);
            baseBlocksArray.Add(68);
            baseBlocksArray.Add(56);
        }else if (internalStructure == InternalStructure.Afro) {
            int currentIndex = 470;
            for (int i = 0; i < 8; i++) {
                for (int j = 0; j < 8; j++) {
                    baseBlocksArray.Add(currentIndex);
                    currentIndex++;
                }
                currentIndex += 124;
            }
        }
        // NonHuman and BigBeard never collect base blocks above, so their serialized baseBlocks
        // are kept.
        if (internalStructure != InternalStructure.NonHuman && internalStructure != InternalStructure.BigBeard) {
            baseBlocks = baseBlocksArray.ToArray();
        }

        // InitBlocks writes blocks directly rather than through SetBlock, so it neither requests a
        // rebuild nor marks a change; the caller sets Recreate.
        blocksChangedSinceInit = false;
    }
    /// <summary>
    /// Pins the body part in place: knocks its enemy down if it is not already down, raises the
    /// enemy's stuck count once for this object, and makes the rigidbody kinematic. It needs
    /// bodyPart and its enemy to be set.
    /// </summary>
    public void Stick() {
        if (!stuck) {
            if (!bodyPart.enemy.IsKnockedDown) {
                bodyPart.enemy.Knockdown(new Vector3(), new Vector3(), false);
            }
            bodyPart.enemy.numStuckBodyparts++;            
            stuck = true;
            if (thisRigidbody) {
                thisRigidbody.isKinematic = true;
            }
        }
    }
    /// <summary>
    /// Reverses Stick. The stuck flag ensures the enemy's count is decremented only once per
    /// earlier increment.
    /// </summary>
    public void UnStick() {
        if (stuck) {
            bodyPart.enemy.numStuckBodyparts--;
            stuck = false;
            if (thisRigidbody) {
                thisRigidbody.isKinematic = false;
            }
        }
    }
    /// <summary>
    /// Only disables renderers; nothing is destroyed. For each connection it hides the connected
    /// transform's renderer when that transform is not itself a VoxelObject (also notifying its
    /// RendererParent), and the joint bone's renderer under the same condition.
    /// </summary>
    void DestroyAllAttachedRenderers() {
        int ctLength = connectedTransforms.Length;
        for (int i = 0; i < ctLength; i++) {
            var cT = connectedTransforms[i];
            if (!cT.connectedTransformVoxelObject && cT.connectedTransformRenderer) {
                cT.connectedTransformRenderer.enabled = false;
                if (cT.connectedTransformRendererRendererParent) {
                    cT.connectedTransformRendererRendererParent.HideChild();
                }
            }
            if (!cT.jointBoneVoxelObject && cT.jointBoneRenderer) {
                cT.jointBoneRenderer.enabled = false;
            }
        }
    }
    
    /// <summary>
    /// Derives grid placement and texture lookup from the base mesh. It takes the mesh's
    /// axis-aligned bounds, then captures, for each of the six box faces, the UVs at the face's
    /// lowest corner (Min) and its diagonal corner (Max). AddLowQualityMeshDataForFace later
    /// interpolates between those two corners. Nothing happens when useParentsMesh is false or no
    /// mesh is found.
    /// </summary>
    public void CreateFromMesh(float desiredVoxelSize) {
        if (!useParentsMesh) {
            return;
        }

        if (!baseMesh) {
            // This local shadows the thisMeshFilter field, so the field is not assigned here.
            var thisMeshFilter = transform.GetComponent<MeshFilter>();
            if (thisMeshFilter) {
                baseMesh = thisMeshFilter.sharedMesh;
            } else {
                useParentsMesh = false;
            }
        }
        if (!baseMesh) {
            return;
        }
        
        Vector3[] baseMeshVertices = baseMesh.vertices;
        Vector3[] baseMeshNormals = baseMesh.normals;
        Vector2[] baseMeshUVs = baseMesh.uv;
        int baseMeshVerticesLength = baseMeshVertices.Length;
        // Start at opposite infinities so the first vertex sets both the min and the max on every
        // axis.
        Vector3 baseMeshMin = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        Vector3 baseMeshMax = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
        for (int i = 0; i < baseMeshVerticesLength; i++) {
            Vector3 bmv = baseMeshVertices[i];
            if (bmv.x <= baseMeshMin.x) {
                baseMeshMin.x = bmv.x;
            }
            if (bmv.x >= baseMeshMax.x) {
                baseMeshMax.x = bmv.x;
            }
            if (bmv.y <= baseMeshMin.y) {
                baseMeshMin.y = bmv.y;
            }
            if (bmv.y >= baseMeshMax.y) {
                baseMeshMax.y = bmv.y;
            }
            if (bmv.z <= baseMeshMin.z) {
                baseMeshMin.z = bmv.z;
            }
            if (bmv.z >= baseMeshMax.z) {
                baseMeshMax.z = bmv.z;
            }
        }
        Vector3 baseMeshMinXYZ = new Vector3(baseMeshMin.x, baseMeshMin.y, baseMeshMin.z);
        Vector3 baseMeshMinXMaxYZ = new Vector3(baseMeshMin.x, baseMeshMax.y, baseMeshMax.z);
        Vector3 baseMeshMaxXMinYZ = new Vector3(baseMeshMax.x, baseMeshMin.y, baseMeshMin.z);
        Vector3 baseMeshMaxXYZ = new Vector3(baseMeshMax.x, baseMeshMax.y, baseMeshMax.z);
        Vector3 baseMeshMaxXMinY_MaxZ = new Vector3(baseMeshMax.x, baseMeshMin.y, baseMeshMax.z);
        Vector3 baseMeshMinX_MaxY_MinZ = new Vector3(baseMeshMin.x, baseMeshMax.y, baseMeshMin.z);
        Vector3 baseMeshMax_X_Y_MinZ = new Vector3(baseMeshMax.x, baseMeshMax.y, baseMeshMin.z);
        Vector3 baseMeshMinXY_MaxZ = new Vector3(baseMeshMin.x, baseMeshMin.y, baseMeshMax.z);
        // A vertex fills at most one slot because of the else-if chain. It matches a corner when
        // it lies within 0.1 units of that corner (squared distance under Ep) and its normalised
        // normal points beyond ±0.9 along the face axis. Slots with no matching vertex keep their
        // previous value, which is (0, 0) on a fresh object.
        for (int i = 0; i < baseMeshVerticesLength; i++) {
            Vector3 bmv = baseMeshVertices[i];
            Vector3 bmn = baseMeshNormals[i].normalized;
            Vector2 uv = baseMeshUVs[i];
            if (Vector3.SqrMagnitude(bmv - baseMeshMinXYZ) < Ep && bmn.x < -0.9f) {
                baseMeshUVFaceXNegMin = uv;
            } else if (Vector3.SqrMagnitude(bmv - baseMeshMinXMaxYZ) < Ep && bmn.x < -0.9f) {
                baseMeshUVFaceXNegMax = uv;
            } else if (Vector3.SqrMagnitude(bmv - baseMeshMaxXMinYZ) < Ep && bmn.x > 0.9f) {
                baseMeshUVFaceXPosMin = uv;
            } else if (Vector3.SqrMagnitude(bmv - baseMeshMaxXYZ) < Ep && bmn.x > 0.9f) {
                baseMeshUVFaceXPosMax = uv;
            } else if (Vector3.SqrMagnitude(bmv - baseMeshMinXYZ) < Ep && bmn.y < -0.9f) {
                baseMeshUVFaceYNegMin = uv;
            } else if (Vector3.SqrMagnitude(bmv - baseMeshMaxXMinY_MaxZ) < Ep && bmn.y < -0.9f) {
                baseMeshUVFaceYNegMax = uv;
            } else if (Vector3.SqrMagnitude(bmv - baseMeshMinX_MaxY_MinZ) < Ep && bmn.y > 0.9f) {
                baseMeshUVFaceYPosMin = uv;
            } else if (Vector3.SqrMagnitude(bmv - baseMeshMaxXYZ) < Ep && bmn.y > 0.9f) {
                baseMeshUVFaceYPosMax = uv;
            } else if (Vector3.SqrMagnitude(bmv - baseMeshMinXYZ) < Ep && bmn.z < -0.9f) {
                baseMeshUVFaceZNegMin = uv;
            } else if (Vector3.SqrMagnitude(bmv - baseMeshMax_X_Y_MinZ) < Ep && bmn.z < -0.9f) {
                baseMeshUVFaceZNegMax = uv;
            } else if (Vector3.SqrMagnitude(bmv - baseMeshMinXY_MaxZ) < Ep && bmn.z > 0.9f) {
                baseMeshUVFaceZPosMin = uv;
            } else if (Vector3.SqrMagnitude(bmv - baseMeshMaxXYZ) < Ep && bmn.z > 0.9f) {
                baseMeshUVFaceZPosMax = uv;
            }
        }    

        // Each messWith flag rearranges one face's two captured corners, exchanging u and v
        // components between them; AddLowQualityMeshDataForFace has a matching branch per flag.
        // For example, PosZ with Min (0, 0.2) and Max (0.5, 0.9) becomes Min (0.9, 0) and Max
        // (0.2, 0.5).
        if (messWithPosZUV) {
            float newXMin = baseMeshUVFaceZPosMax.y;
            float newYMin = baseMeshUVFaceZPosMin.y;
            float newXMax = baseMeshUVFaceZPosMin.x;
            float newYMax = baseMeshUVFaceZPosMax.x;
            baseMeshUVFaceZPosMin.x = newXMin;
            baseMeshUVFaceZPosMin.y = newXMax;
            baseMeshUVFaceZPosMax.x = newYMin;
            baseMeshUVFaceZPosMax.y = newYMax;
        }
        if (messWithNegZUV) {
            float newXMin = baseMeshUVFaceZNegMin.y;
            float newYMin = baseMeshUVFaceZNegMax.y;
            float newXMax = baseMeshUVFaceZNegMax.x;
            float newYMax = baseMeshUVFaceZNegMin.x;
            baseMeshUVFaceZNegMin.x = newXMin;
            baseMeshUVFaceZNegMin.y = newXMax;
            baseMeshUVFaceZNegMax.x = newYMin;
            baseMeshUVFaceZNegMax.y = newYMax;
        }
        if (messWithPosYUV) {
            float newXMin = baseMeshUVFaceYPosMin.y;
            float newXMax = baseMeshUVFaceYPosMax.y;
            float newYMax = baseMeshUVFaceYPosMax.x;
            float newYMin = baseMeshUVFaceYPosMin.x;
            baseMeshUVFaceYPosMin.x = newXMin;
            baseMeshUVFaceYPosMin.y = newYMax;
            baseMeshUVFaceYPosMax.x = newXMax;
            baseMeshUVFaceYPosMax.y = newYMin;
        }
        if (messWithNegYUV) {
            float newXMin = baseMeshUVFaceYNegMax.y;
            float newYMin = baseMeshUVFaceYNegMin.y;
            float newYMax = baseMeshUVFaceYNegMin.x;
            float newXMax = baseMeshUVFaceYNegMax.x;
            baseMeshUVFaceYNegMin.x = newXMin;
            baseMeshUVFaceYNegMin.y = newYMax;
            baseMeshUVFaceYNegMax.x = newYMin;
            baseMeshUVFaceYNegMax.y = newXMax;
        }
        if (messWithPosXUV) {
            float newXMax = baseMeshUVFaceXPosMax.y;
            float newXMin = baseMeshUVFaceXPosMin.y;
            float newYMin = baseMeshUVFaceXPosMin.x;
            float newYMax = baseMeshUVFaceXPosMax.x;
            baseMeshUVFaceXPosMin.x = newXMax;
            baseMeshUVFaceXPosMin.y = newYMin;
            baseMeshUVFaceXPosMax.x = newXMin;
            baseMeshUVFaceXPosMax.y = newYMax;
        }
        if (messWithNegXUV) {
            float newXMin = baseMeshUVFaceXNegMin.y;
            float newXMax = baseMeshUVFaceXNegMax.y;
            float newYMax = baseMeshUVFaceXNegMax.x;
            float newYMin = baseMeshUVFaceXNegMin.x;
            baseMeshUVFaceXNegMin.x = newXMin;
            baseMeshUVFaceXNegMin.y = newYMax;
            baseMeshUVFaceXNegMax.x = newXMax;
            baseMeshUVFaceXNegMax.y = newYMin;
        }
        
        // Only a non-positive desired size changes blockSize here. For a mesh spanning z from -0.5
        // to 0.5 with depth 10, blockSize becomes 1 / 10 = 0.1.
        if (desiredVoxelSize <= 0f) {
            blockSize = Mathf.Abs(baseMeshMax.z - baseMeshMin.z) / depth;
        }
        // The grid origin is placed at the mesh's minimum corner, so block (0, 0, 0) starts
        // exactly where the mesh starts.
        if (!onlyUseParentMeshUVs) {
            xOffset = baseMeshMin.x;
            yOffset = baseMeshMin.y;
            zOffset = baseMeshMin.z;
            centerOffset = Vector3.Lerp(baseMeshMin, baseMeshMax, 0.5f);
        }
        // The box collider is fitted to the mesh bounds, which the intact grid is meant to fill.
        if (thisBoxCollider && !onlyUseParentMeshUVs) {
            thisBoxCollider.center = centerOffset;
            thisBoxCollider.size = new Vector3(baseMeshMax.x - baseMeshMin.x, baseMeshMax.y - baseMeshMin.y, baseMeshMax.z - baseMeshMin.z);
        }
    }
    /// <summary>
    /// Splits the remaining blocks into face-connected groups, hands them to SeparateChunks, and on
    /// a host with a live networked object sends the result to clients. Grouping is one pass in
    /// index order. Each solid block looks only at its -x, -y and -z neighbours, which were visited
    /// earlier, joins their group, and merges every other group those neighbours belong to into the
    /// first one. Each group also records which of the baseBlocks it contains.
    /// </summary>
    public void CheckForDisconnectedChunks(bool noSync = false) {        
        // Single player and clients never send from here. A host clears NetObjectManager's
        // new-object list so the split below records only the objects it creates.
        if (NetworkManager.IsSinglePlayer || NetworkManager.IsMultiplayerAndNotHost) {            
            //SINGLE PLAYER or some kind of client, don't bother with networking
            noSync = true;
        } else if (NetworkManager.IsMultiplayerAndHost) {
            //since we're HOST do:
            NetObjectManager.ClearNewObjects();
        }

        if (!noSync) {
            // && binds tighter than ||, so sync is skipped when there is no TNObject, when the
            // object is a dynamic network object, or when it is not an additional predefined
            // object and has no living enemy.
            if (tnObject == null || !NetObjectManager.IsAdditionalPredefined(tnObject.uid) && (bodyPart == null || bodyPart.enemy == null || bodyPart.enemy.isDead) || NetObjectManager.IsDynamic(tnObject.uid)) {
                noSync = true;
            }
        }
        
        int numBlockGroups = 0;
        
        blockGroups.Clear();        
        int baseBlocksLength = baseBlocks.Length;
        int numBaseBlocksFound = 0;//must find at least 2
        int numGroupsWithBaseBlocks = 0;//must find at least 2 with blocks in main group

        // foundBlockGroup flags, for each existing group, whether it touches the current block. It
        // is reallocated whenever the group count changes.
        bool[] foundBlockGroup = new bool[numBlockGroups];
        for (int x = 0; x < width; x++) {
            // The x, y and z checks keep a block on the low edge of an axis from matching the
            // index one step back, which belongs to a different row.
            bool xCheck = x > 0;
            for (int y = 0; y < height; y++) {
                bool yCheck = y > 0;
                for (int z = 0; z < depth; z++) {
                    bool zCheck = z > 0;
                    int blockIndex = x * heightTimesDepth + y * depth + z;
                    if (blocks[blockIndex] == 0) { continue; }
                    for (int i = 0; i < numBlockGroups; i++) {
                        foundBlockGroup[i] = false;
                    }
                    int blockMinusOneIndexX = blockIndex - heightTimesDepth;
                    int blockMinusOneIndexY = blockIndex - depth;
                    int blockMinusOneIndexZ = blockIndex - 1;
                    int blocksMinusOneFound = 0;
                    // Linear scan: every block of every group is compared with the three earlier
                    // neighbours, and the scan of a group stops at its first match.
                    for (int i = 0; i < numBlockGroups; i++) {
                        BlockChunk bG = blockGroups[i];
                        int[] bGBlocksArray = bG.blocks;
                        int bGCount = bG.numBlocks;
                        for (int j = 0; j < bGCount; j++) {
                            int checkBlock = bGBlocksArray[j];
                            if ((xCheck && checkBlock == blockMinusOneIndexX) || (yCheck && checkBlock == blockMinusOneIndexY) || (zCheck && checkBlock == blockMinusOneIndexZ)) {
                                foundBlockGroup[i] = true;
                                blocksMinusOneFound++;
                                break;
                            }	
                        }
                    }
                    // Example with groups 0, 1 and 2 and neighbours in 0 and 2: i = 0 makes 0 the
                    // target, i = 1 is skipped, and i = 2 merges group 2 into 0 and removes it.
                    // tempSearchIndex tracks the shifted position after each RemoveAt. The target
                    // always has the lowest index, so removals never shift it.
                    int groupIndex = -1;
                    int firstGroupFoundIndex = numBlockGroups;
                    if (blocksMinusOneFound > 0) {
                        //combine them into one
                        int tempSearchIndex = 0;
                        for (int i = 0; i < firstGroupFoundIndex; i++) {
                            if (foundBlockGroup[i]) {
                                int otherGroupIndex = tempSearchIndex;
                                if (groupIndex < 0) {
                                    groupIndex = otherGroupIndex;
                                } else {
                                    //combined all the blocks into one
                                    //groupIndex is the final subsuming subgroup
                                    //otherGroupIndex is subgrup who's info is being transfered into the final subgroup
                                    BlockChunk bigBlockGroup = blockGroups[groupIndex];
                                    BlockChunk smallBlockGroup = blockGroups[otherGroupIndex];
                                    bigBlockGroup.BlocksAddRange(smallBlockGroup.blocks, smallBlockGroup.numBlocks);
                                    bigBlockGroup.baseBlocks.AddRange(smallBlockGroup.baseBlocks);
                                    // The absorbed group goes back to BlockGroupsCache for reuse
                                    // by later checks.
                                    BlockGroupsCache.Enqueue(blockGroups[otherGroupIndex]);
                                    blockGroups.RemoveAt(otherGroupIndex);
                                    numBlockGroups--;
                                    tempSearchIndex--;
                                }
                            }
                            tempSearchIndex++;
                        }
                    }
                    // None of the earlier neighbours is solid, so the block starts a new group,
                    // reusing a pooled chunk when one is available.
                    if (groupIndex < 0) {
                        //none of the neighbours are blocks
                        groupIndex = numBlockGroups;
                        BlockChunk newBlockChunk = null;
                        if (BlockGroupsCache.Count == 0) {//BlockGroupsCache shouldn't become 0 other than first frame
                            newBlockChunk = new BlockChunk();
                        } else {
                            newBlockChunk = BlockGroupsCache.Dequeue();                            
                        }
                        newBlockChunk.Init();
                        blockGroups.Add(newBlockChunk);
                        numBlockGroups++;
                    }
                    if (firstGroupFoundIndex != numBlockGroups) {
                        foundBlockGroup = new bool[numBlockGroups];
                    }
                    BlockChunk blockGroup = blockGroups[groupIndex];
                    blockGroup.BlocksAdd(blockIndex);
                    // A group is counted in numGroupsWithBaseBlocks when it receives its first
                    // base block. numBaseBlocksFound counts every base block found.
                    for (int bBB = 0; bBB < baseBlocksLength; bBB++) {
                        if (baseBlocks[bBB] == blockIndex) {
                            if (blockGroup.baseBlocks.Count == 0) {
                                numGroupsWithBaseBlocks++;
                            }
                            numBaseBlocksFound++;

                            blockGroup.baseBlocks.Add(blockIndex);
                            break;
                        }
                    }                    
                }
            }
        }
        // Zeroed so that AddPhysics on chunks split off here applies no explosion impulse.
        // keepChance 0 means every unconnected group is split off and every unheld connection is
        // cut.
        ExplosionForceMin = 0f;
        ExplosionForceMax = 0f;
        float keepChance = 0f;

        SeparateChunks(numBlockGroups, numBaseBlocksFound, numGroupsWithBaseBlocks, keepChance);       
        // When the split created new network objects, the blocks and the new IDs go to all other
        // peers as RFC_VoxelObjectSyncNewChunks. Otherwise a plain RFC_VoxelObjectSync is sent,
        // but only if blocks changed both in this update and since Init.
        if (!noSync) {
            if (NetObjectManager.NumNewObjects > 0) {
                if (LZ4.compressBuffer(blocks, ref NetObjectManager.NewBlocksCompressed, 6, true)) {
                    NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, NetObjectManager.GetTNObject(), RFC_VoxelObjectSyncNewChunks, tnObject.uid, NetObjectManager.NewBlocksCompressed, NetObjectManager.GetNewObjectIDs());
                } else {
                    Debug.LogError("Failed to compress blocks for VoxelObjectSyncNewChunks");
                }
            } else {
                if (numBlocksChanged && blocksChangedSinceInit) {
                    if (LZ4.compressBuffer(blocks, ref NetObjectManager.NewBlocksCompressed, 6, true)) {
                        NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, NetObjectManager.GetTNObject(), RFC_VoxelObjectSync, tnObject.uid, NetObjectManager.NewBlocksCompressed);
                    } else {
                        Debug.LogError("Failed to compress blocks for VoxelObjectSync");
                    }
                }
            }
        }        
    }
    /// <summary>
    /// These values reach new chunks implicitly: AddPhysics reads ExplosionForceMin/Max,
    /// ExplosionPosition, ExplosionRadius and ExplosionUpwardsModifier when a chunk is split off.
    /// DoExplodeIntoChunks sets them for the span of its split and zeroes the forces afterwards,
    /// and raises ChunksHaveGetNoParent for the same span.
    /// </summary>
    public static bool ChunksHaveGetNoParent = false;
    public static float ExplosionForceMin = 0f;
    public static float ExplosionForceMax = 0f;
    public static Vector3 ExplosionPosition = new Vector3();
    public static float ExplosionRadius = 2f;
    public static float ExplosionUpwardsModifier = 0f;

    /// <summary>
    /// Sends the explosion to the other peers through this object's TNObject, when it has one, and
    /// then performs it locally, so every peer breaks the object with the same arguments.
    /// </summary>
    public void ExplodeIntoChunks(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f) {
        if (tnObject) {
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, RFC_VoxelObjectDoChunks, forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount);
        }
        DoExplodeIntoChunks(forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount);
    }
    /// <summary>
    /// Breaks the whole object into pieces regardless of connectivity. Each solid block is keyed by
    /// a Voronoi noise value sampled at the object's world position plus its grid coordinates times
    /// voronoiSize; blocks with equal values form one group. The groups go through SeparateChunks
    /// with keepAmount, the rest is regrouped by CheckForDisconnectedChunks without syncing, and
    /// the object is unparented. Bounce-back objects are left untouched.
    /// </summary>
    [RFC(RFC_VoxelObjectDoChunks)]
    public void DoExplodeIntoChunks(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f) { 
        if (bounceBack) { return; }//bounceBack means we're waiting to get the actual blocks back
        int numBlockGroups = 0;
        
        blockGroups.Clear();
        int baseBlocksLength = baseBlocks.Length;
        int numBaseBlocksFound = 0;//must find at least 2
        int numGroupsWithBaseBlocks = 0;//must find at least 2 with blocks in main group

        voronoiGroups.Clear();      
        // For example, sizeModifier 2 gives 0.6, so neighbouring blocks sample points twice as far
        // apart in noise space and more of them land in different cells.
        float voronoiSize = sizeModifier * VoronoiSize;
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                for (int z = 0; z < depth; z++) {
                    int blockIndex = x * heightTimesDepth + y * depth + z;
                    if (blocks[blockIndex] == 0) { continue; }

                    //find the voronoiGroup for this block
                    Vector3 position = transform.position;
                    double noiseValue;
                    // With keepSkeleton or keepBrain, every bone (3) or brain (4) block gets the
                    // same key 2.0, so all kept blocks end up in one shared group.
                    if ((keepSkeleton && blocks[blockIndex] == 3) || (keepBrain && blocks[blockIndex] == 4)) {
                        noiseValue = 2.0;
                    } else {
                        noiseValue = voronoi.GetValue((position.x + x * voronoiSize), (position.y + y * voronoiSize), (position.z + z * voronoiSize));
                    }
                    int groupIndex;

                    BlockChunk blockGroup = null;
                    // Groups are keyed by the exact double returned, so only identical noise
                    // values share a group.
                    if (!voronoiGroups.TryGetValue(noiseValue, out groupIndex)) {
                        //this is a new groupIndex
                        groupIndex = numBlockGroups;
                        voronoiGroups[noiseValue] = groupIndex;
                        if (BlockGroupsCache.Count == 0) {//BlockGroupsCache shouldn't become 0 other than first frame
                            blockGroup = new BlockChunk();
                        } else {
                            blockGroup = BlockGroupsCache.Dequeue();
                        }
                        blockGroup.Init();
                        blockGroups.Add(blockGroup);
                        numBlockGroups++;
                    } else {
                        //this groupIndex already exists
                        blockGroup = blockGroups[groupIndex];
                    }

                    blockGroup.BlocksAdd(blockIndex);
                    for (int bBB = 0; bBB < baseBlocksLength; bBB++) {
                        if (baseBlocks[bBB] == blockIndex) {
                            if (blockGroup.baseBlocks.Count == 0) {
                                numGroupsWithBaseBlocks++;
                            }
                            numBaseBlocksFound++;

                            blockGroup.baseBlocks.Add(blockIndex);
                            break;
                        }
                    }                    
                }
            }
        }

        ExplosionForceMin = forceMin;
        ExplosionForceMax = forceMax;
        // A zero vector is treated as "no centre given" and replaced by CenterPosition.
        if (explosionCenter.x == 0f && explosionCenter.y == 0f && explosionCenter.z == 0f) {
            ExplosionPosition = CenterPosition;
        } else {
            ExplosionPosition = explosionCenter;
        }

        ChunksHaveGetNoParent = true;
        // Raging adds a directional blood burst pointing away from the explosion centre on top of
        // the regular one.
        if (bodyPart) {
            if (EntityManager.MainPlayer.raging) {
                EntityManager.BloodExplosionEffectDirectional(CenterPosition, (CenterPosition - explosionCenter).normalized, bodyPart.isHead);
                EntityManager.BloodExplosionEffect(CenterPosition, bodyPart.isHead);                
            } else {
                EntityManager.BloodExplosionEffect(CenterPosition, bodyPart.isHead);
            }
        }
        // keepAmount is passed as keepChance: when it is positive, groups holding base blocks stay
        // on this object and no leftover connection is cut.
        SeparateChunks(numBlockGroups, numBaseBlocksFound, numGroupsWithBaseBlocks, keepAmount);

        CheckForDisconnectedChunks(true);
        transform.parent = null;//to counter chunks sticking to parent
        ChunksHaveGetNoParent = false;

        ExplosionForceMin = 0f;
        ExplosionForceMax = 0f;

        // Remaining pieces move to the layer used for free chunks.
        gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
    }
    /// <summary>
    /// Decides what happens to each block group. Groups are first linked to the ConnectedTransforms
    /// whose base blocks they contain; for heads and bodies, groups sharing one connection's base
    /// blocks are merged. Each group is then kept, split off without connections, or, when it lacks
    /// an attach point, split off together with its connections, which are severed from the
    /// ragdoll. Finally, connections that no group still holds are severed as well.
    /// </summary>
    void SeparateChunks(int numBlockGroups, int numBaseBlocksFound, int numGroupsWithBaseBlocks, float keepChance = 0f) {
        int ctLength = connectedTransforms != null ? connectedTransforms.Length : 0;
        // The merging path needs more than one base block and more than one group containing base
        // blocks. Otherwise every connection is only recorded on the groups that hold its base
        // blocks.
        if (numBaseBlocksFound > 1 && numGroupsWithBaseBlocks > 1) {
            //MULTIPLE BASE BLOCKS
            if (internalStructure == InternalStructure.Head || internalStructure == InternalStructure.Body || internalStructure == InternalStructure.BodyBigMan || internalStructure == InternalStructure.BodyMuscles) {
                for (int i = 0; i < ctLength; i++) {
                    ConnectedTransform connectedT = connectedTransforms[i];
                    if (connectedT.disconnected) {
                        continue;
                    }
                    // firstGroupWithBase is the first group found holding any of this connection's
                    // base blocks. Later matches in other groups are copied into it and flagged
                    // deleteMe, and the connection index is recorded only on that first group.
                    int firstGroupWithBase = -1;
                    int baseBlocksLengthInC = connectedT.baseBlocks.Length;
                    for (int bI = 0; bI < baseBlocksLengthInC; bI++) {
                        int baseBlockIndex = connectedT.baseBlocks[bI];
                        for (int j = 0; j < numBlockGroups; j++) {
                            BlockChunk bG = blockGroups[j];
                            if (bG.deleteMe) { continue; }
                            int baseBlocksCount = bG.baseBlocks.Count;
                            for (int bb = 0; bb < baseBlocksCount; bb++) {
                                if (baseBlockIndex == bG.baseBlocks[bb]) {
                                    int otherJ = j;
                                    BlockChunk otherBG = blockGroups[otherJ];
                                    if (firstGroupWithBase >= 0 && firstGroupWithBase != j) {
                                        //need to merge
                                        BlockChunk firstBG = blockGroups[firstGroupWithBase];
                                        firstBG.BlocksAddRange(otherBG.blocks, otherBG.numBlocks);
                                        firstBG.baseBlocks.AddRange(otherBG.baseBlocks);
                                        otherBG.deleteMe = true;
                                        otherJ = firstGroupWithBase;
                                        otherBG = blockGroups[otherJ];
                                    } else {
                                        firstGroupWithBase = otherJ;
                                        if (otherBG.connections.IndexOf(i) < 0) {
                                            otherBG.connections.Add(i);
                                        }
                                    }
                                    otherBG.hasAttachPoint = otherBG.hasAttachPoint || connectedT.isAttachPoint;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Flagged groups are removed after the loop. i is stepped back after each RemoveAt
                // so the group that slides into its place is not skipped.
                for (int i = 0; i < numBlockGroups; i++) {
                    if (blockGroups[i].deleteMe) {
                        BlockGroupsCache.Enqueue(blockGroups[i]);
                        blockGroups.RemoveAt(i);
                        numBlockGroups--;
                        i--;
                    }
                }
            } else {
                //for this to work there should not be any WithinBlockGroup connections
                for (int i = 0; i < ctLength; i++) {
                    ConnectedTransform connectedT = connectedTransforms[i];
                    if (connectedT.disconnected) {
                        continue;
                    }
                    int baseBlocksLengthInC = connectedT.baseBlocks.Length;
                    for (int bI = 0; bI < baseBlocksLengthInC; bI++) {
                        int baseBlockIndex = connectedT.baseBlocks[bI];
                        for (int j = 0; j < numBlockGroups; j++) {
                            BlockChunk bG = blockGroups[j];
                            int baseBlocksCount = bG.baseBlocks.Count;
                            for (int bb = 0; bb < baseBlocksCount; bb++) {
                                if (baseBlockIndex == bG.baseBlocks[bb]) {
                                    int otherJ = j;
                                    BlockChunk otherBG = blockGroups[otherJ];
                                    //deal with one bock attached to more than one block
                                    if (otherBG.connections.IndexOf(i) < 0) {
                                        otherBG.connections.Add(i);
                                    }
                                    otherBG.hasAttachPoint = otherBG.hasAttachPoint || connectedT.isAttachPoint;
                                    break;
                                }
                            }
                        }
                    }
                }
            }   
        } else {
            //SINGLE BASE BLOCK
            //need each of these because connections won't work otherwise
            for (int i = 0; i < ctLength; i++) {
                ConnectedTransform connectedT = connectedTransforms[i];
                if (connectedT.disconnected) {
                    continue;
                }
                int baseBlocksLengthInC = connectedT.baseBlocks.Length;
                for (int bI = 0; bI < baseBlocksLengthInC; bI++) {
                    int baseBlockIndex = connectedT.baseBlocks[bI];
                    for (int j = 0; j < numBlockGroups; j++) {
                        BlockChunk bG = blockGroups[j];
                        int baseBlocksCount = bG.baseBlocks.Count;
                        for (int bb = 0; bb < baseBlocksCount; bb++) {
                            if (baseBlockIndex == bG.baseBlocks[bb]) {
                                int otherJ = j;
                                BlockChunk otherBG = blockGroups[otherJ];
                                //deal with one bock attached to more than one block
                                if (otherBG.connections.IndexOf(i) < 0) {
                                    otherBG.connections.Add(i);
                                }
                                otherBG.hasAttachPoint = otherBG.hasAttachPoint || connectedT.isAttachPoint;
                                break;
                            }
                        }
                    }
                }
            }   
        }


        // keepConnection[i] ends true when any surviving group lists connection i. The last loop
        // cuts the rest.
        bool[] keepConnection = new bool[ctLength];
        for (int bG = 0; bG < numBlockGroups; bG++) {
            BlockChunk blockGroup = blockGroups[bG];
            // With a positive keepChance, anchored groups are skipped entirely: they neither keep
            // connections nor get split.
            if (keepChance > 0f && blockGroup.baseBlocks.Count > 0) { continue; }

            int connectionsCount = blockGroup.connections.Count;
            for (int j = 0; j < connectionsCount; j++) {
                keepConnection[blockGroup.connections[j]] = true;
            }
            // The object is one group with no connection while it does have connections, so the
            // whole object is severed as one new object and this one is destroyed. bodyPart must
            // be set on this path.
            if (connectionsCount == 0 && numBlockGroups == 1 && ctLength > 0) {
                //entire object is going to be destroyed
                if (bodyPart.dieOnSever && bodyPart.enemy) {
                    bodyPart.enemy.Kill();
                }
                bodyPart.Severing();
                SplitChunkIntoNewObject(blockGroup.blocks, blockGroup.numBlocks, null, false);
                bodyPart.fartZ = true;
                Destroy(gameObject);
            }else if (connectionsCount == 0 && numBlockGroups > 1) {
                //if there's no connections then just remove the blocks at once
                SplitChunkIntoNewObject(blockGroup.blocks, blockGroup.numBlocks, null, false);
                for (int i = 0; i < blockGroup.numBlocks; i++) {
                    SetBlock(blockGroup.blocks[i], 0);
                }
            } else if (requiresAttachPoint || numBlockGroups > 1) {
                if (!blockGroup.hasAttachPoint) {
                    Transform newObjectTransform = SplitChunkIntoNewObject(blockGroup.blocks, blockGroup.numBlocks, null, true);
                    
                    for (int i = 0; i < connectionsCount; i++) {
                        ConnectedTransform connectedT = connectedTransforms[blockGroup.connections[i]];
                        if (connectedT.disconnected) {
                            continue;
                        }
                        // The severed ragdoll part's joint is re-pointed at the new chunk's
                        // rigidbody, so that part stays jointed to the chunk it came off with.
                        Rigidbody newRag = Sever(connectedT);
                        bodyPart.fartC = true;

                        if (newRag) {
                            Joint eJ = newRag.GetComponent<Joint>();
                            if (eJ) {
                                eJ.connectedBody = newObjectTransform.GetComponent<Rigidbody>();
                            }
                        }

                        if (bodyPart.dieOnSever && bodyPart.enemy) {
                            bodyPart.enemy.Kill();
                        }
                        // ConnectedTransform is a struct, so connectedT is a copy. The chained
                        // assignment writes the flag to both the copy and the array element.
                        connectedT.disconnected = connectedTransforms[blockGroup.connections[i]].disconnected = true;
                        if (connectedT.jointBone) {
                            connectedT.jointBone.GetComponent<MeshRenderer>().enabled = false;
                        }
                    }
                    for (int i = 0; i < blockGroup.numBlocks; i++) {
                        SetBlock(blockGroup.blocks[i], 0);
                    }
                }
            }
            // Every group is returned to the cache here, whether it was kept, split or skipped.
            // The static blockGroups list still references it until the next Clear.
            BlockGroupsCache.Enqueue(blockGroups[bG]);
        }
        for (int i = 0; i < ctLength; i++) {
            ConnectedTransform connectedT = connectedTransforms[i];
            if (connectedT.disconnected) { continue; }//rem disconnected is set for above chunks in above loop
            // A connection that no remaining group holds is cut. It is severed from the ragdoll
            // only when it is not an attach point: its joint is destroyed so the part falls free,
            // and its body part is severed and may kill the enemy.
            if (!keepConnection[i] && keepChance <= 0f) {
                connectedT.disconnected = connectedTransforms[i].disconnected = true;
                if (connectedT.jointBone) {
                    connectedT.jointBone.GetComponent<MeshRenderer>().enabled = false;
                }
                if (!connectedT.isAttachPoint) {
                    Rigidbody newRag = Sever(connectedT);
                    if (newRag) {
                        Joint cTJoint = newRag.GetComponent<Joint>();
                        if (cTJoint) {
                            Destroy(newRag.GetComponent<Joint>());
                        }
                        Bodypart cTBodypart = newRag.GetComponent<Bodypart>();
                        if (cTBodypart) {
                            if (cTBodypart.dieOnSever && cTBodypart.enemy) {
                                cTBodypart.enemy.Kill();
                            }
                            cTBodypart.Severing();
                            cTBodypart.fartD = true;
                        }
                    }
                }
            }
        }
        // An object emptied by the split requests a rebuild, so DoLateUpdate sees numActiveBlocks
        // == 0 and disables it.
        if (enabled && numActiveBlocks == 0) {
            Recreate = true;
        }
    }
    /// <summary>
    /// Cuts the ragdoll at a connection's transform and returns the rigidbody that
    /// SeverRagdollFromPoint gives back, or null when there is no ragdoll or no transform. The
    /// connection arrives by value, so setting disconnected here does not reach
    /// connectedTransforms; callers set it themselves.
    /// </summary>
    Rigidbody Sever(ConnectedTransform connectedTransform) {
        Rigidbody newRigidbody = null;
        if (ragdoll && connectedTransform.connectedTransform) {            
            // The cut part's collider is removed from ignoreColliders by nulling its slot; the
            // array keeps its length.
            if (ignoreColliders != null) {
                Collider cT = connectedTransform.connectedTransform.GetComponent<Collider>();
                int iCLength = ignoreColliders.Length;
                for (int i = 0; i < iCLength; i++) {
                    if (ignoreColliders[i] == cT) {
                        ignoreColliders[i] = null;
                        break;
                    }
                }
            }
            // A weapon anywhere under the cut transform makes the enemy drop it.
            if (connectedTransform.connectedTransform.GetComponentInChildren<Weapon>()) {
                bodyPart.enemy.DropWeapon();
            }
            // The pose is saved before SeverRagdollFromPoint and written back afterwards, so the
            // cut part keeps its current position and rotation.
            Vector3 connectPos = connectedTransform.connectedTransform.position;
            Quaternion connectRot = connectedTransform.connectedTransform.rotation;
            newRigidbody = ragdoll.SeverRagdollFromPoint(connectedTransform.connectedTransform);
            connectedTransform.disconnected = true;
            if (connectedTransform.jointBone) {
                connectedTransform.jointBone.GetComponent<MeshRenderer>().enabled = false;
            }
            connectedTransform.connectedTransform.position = connectPos;
            connectedTransform.connectedTransform.rotation = connectRot;
        }
        return newRigidbody;
    }

    /// <summary>
    /// Converts grid coordinates to world space at the block's minimum corner. xOffset, yOffset and
    /// zOffset are not added.
    /// </summary>
    public Vector3 BlockToWorldPosition(int x, int y, int z) {
        return transform.TransformPoint(x * blockSize, y * blockSize, z * blockSize);
    }
    /// <summary>
    /// Writes one block and keeps numActiveBlocks in step, so repeated writes never change the
    /// count. Every accepted write requests a rebuild and sets numBlocksChanged, which triggers a
    /// chunk check. On bounce-back objects, removals are dropped once
    /// bounceBackMaxMissingBlocksAtOnce blocks are missing; with the default 10, a removal is
    /// accepted at 9 missing and refused at 10.
    /// </summary>
    public void SetBlock(int x, int y, int z, byte blockType) {
        if (blockType != 0 || !bounceBack || (bounceBackMaxMissingBlocksAtOnce > (numBlocks - numActiveBlocks))) {
            int index = (x * heightTimesDepth) + (y * depth) + z;
            if (blockType == 0 && blocks[index] != 0) {
                numActiveBlocks--;
            } else if (blockType != 0 && blocks[index] == 0) {
                numActiveBlocks++;
            }
            blocks[index] = blockType;
            Recreate = true;
            numBlocksChanged = true;
        }
    }
    /// <summary>
    /// Same as the coordinate overload but takes the flat index directly. No range check is made,
    /// so the index must be below numBlocks.
    /// </summary>
    public void SetBlock(int index, byte blockType) {
        if (blockType != 0 || !bounceBack || (bounceBackMaxMissingBlocksAtOnce > (numBlocks - numActiveBlocks))) {
            if (blockType == 0 && blocks[index] != 0) {
                numActiveBlocks--;
            } else if (blockType != 0 && blocks[index] == 0) {
                numActiveBlocks++;
            }
            blocks[index] = blockType;
            Recreate = true;
            numBlocksChanged = true;
        }
    }
    /// <summary>
    /// Replaces the block array with the given one (kept by reference) and recounts the active
    /// blocks. An object with no connected transforms and at most 2 solid blocks is unparented and
    /// destroyed instead, and false tells callers to skip further setup. Otherwise it requests a
    /// rebuild and a chunk check and returns true.
    /// </summary>
    public bool SetBlocks(byte[] blocks) {
        this.blocks = blocks;
        numActiveBlocks = 0;
        int blocksLength = this.blocks.Length;
        for (int i = 0; i < blocksLength; i++) {
            if (this.blocks[i] != 0) {
                numActiveBlocks++;
            }
        }
        if (connectedTransforms == null || connectedTransforms.Length == 0) {
            if (numActiveBlocks <= 2) {
                transform.parent = null;
                Destroy(gameObject);
                return false;
            }
        }
        Recreate = true;
        numBlocksChanged = true;
        return true;
    }
    /// <summary>
    /// Ignored on bounce-back objects. Once effectsApplied is set, RunCreateMesh stops using a
    /// shared common mesh for this object.
    /// </summary>
    public void SetBlockEffect(int index, byte blockEffect) {
        if (!bounceBack) {
            blockEffects[index] = blockEffect;
            effectsApplied = true;
            Recreate = true;
        }
    }
    public void SetBlockEffects(byte[] blockEffects) {
        if (!bounceBack) {
            this.blockEffects = blockEffects;
            effectsApplied = true;
            Recreate = true;
        }
    }
    /// <summary>
    /// Derives strides, reciprocals, the total block count, axis lengths and UV scale factors from
    /// width, height, depth and blockSize. With recreateBlocksArray it allocates new, empty blocks
    /// and blockEffects arrays; otherwise it keeps blocks and only allocates blockEffects when
    /// missing. For example, 8 x 10 x 12 gives heightTimesDepth 120, numBlocks 960 and uvModZ 1/12.
    /// </summary>
    public void SetupBlockArray(bool recreateBlocksArray) {
        heightTimesDepth = depth * height;
        heightTimesDepthRecip = 1f / (float)heightTimesDepth;
        depthRecip = 1f / (float)depth;
        numBlocks = width * heightTimesDepth;
        xLength = width * blockSize;
        yLength = height * blockSize;
        zLength = depth * blockSize;

        uvModX = 1f / (float)width;
        uvModY = 1f / (float)height;
        uvModZ = 1f / (float)depth;
        if (recreateBlocksArray) {
            int blocksLength = width * heightTimesDepth;
            blocks = new byte[blocksLength];
            blockEffects = new byte[blocksLength];
        } else {
            if (blockEffects == null || blockEffects.Length == 0) {
                int blocksLength = width * heightTimesDepth;
                blockEffects = new byte[blocksLength];
            }
        }
    }

    /// <summary>
    /// Scratch neighbour buffer for IsBlockTouchingAir. CreateMesh uses its own local buffer.
    /// </summary>
    ushort[] surroundingBlocks = new ushort[6];

    /// <summary>
    /// Fills the six neighbour types in the order +x, -x, +y, -y, +z, -z. A neighbour outside the
    /// grid reads as 0, so the grid boundary counts as air. CreateMesh depends on this order when
    /// choosing which faces to emit.
    /// </summary>
    private void GetSurroundingBlockTypes(ref ushort[] blockArray, int x, int y, int z) {
        int index = (x * heightTimesDepth) + (y * depth) + z;

        if (x == width-1) {
            blockArray[0] = 0;
        }else {
            blockArray[0] = blocks[index + heightTimesDepth];
        }

        if (x == 0) {
            blockArray[1] = 0;
        } else {
            blockArray[1] = blocks[index - heightTimesDepth];
        }

        if (y == height-1) {
            blockArray[2] = 0;
        } else {
            blockArray[2] = blocks[index + depth];
        }

        if (y == 0) {
            blockArray[3] = 0;
        } else {
            blockArray[3] = blocks[index - depth];
        }

        if (z == depth-1) {
            blockArray[4] = 0;
        } else {
            blockArray[4] = blocks[index + 1];
        }

        if (z == 0) {
            blockArray[5] = 0;
        } else {
            blockArray[5] = blocks[index - 1];
        }
    }
    /// <summary>
    /// Same as the overload above, with the flat index already computed by the caller.
    /// </summary>
    private void GetSurroundingBlockTypes(int index, ref ushort[] blockArray, int x, int y, int z) {
        if (x == width - 1) {
            blockArray[0] = 0;
        } else {
            blockArray[0] = blocks[index + heightTimesDepth];
        }
        if (x == 0) {
            blockArray[1] = 0;
        } else {
            blockArray[1] = blocks[index - heightTimesDepth];
        }
        if (y == height - 1) {
            blockArray[2] = 0;
        } else {
            blockArray[2] = blocks[index + depth];
        }
        if (y == 0) {
            blockArray[3] = 0;
        } else {
            blockArray[3] = blocks[index - depth];
        }
        if (z == depth - 1) {
            blockArray[4] = 0;
        } else {
            blockArray[4] = blocks[index + 1];
        }
        if (z == 0) {
            blockArray[5] = 0;
        } else {
            blockArray[5] = blocks[index - 1];
        }
    }

    /// <summary>
    /// Marks blood on exposed blocks near the segment from fromPoint to point, extended by radius
    /// at both ends and converted to local space. BlocksNearLine already skips bloody blocks. A
    /// bruised block becomes blood-and-bruise; any other effect, including none or burn, becomes
    /// blood.
    /// </summary>
    public void BloodCollide(Vector3 point, Vector3 fromPoint, float radius) {

        Vector3 diff = (point - fromPoint).normalized;
        Vector3 bPoint = transform.InverseTransformPoint(point + diff * radius);
        Vector3 aPoint = transform.InverseTransformPoint(fromPoint - diff * radius);
        int numHitBlocks = 0;
        int[] hitBlocks = BlocksNearLine(aPoint, bPoint, radius, true, out numHitBlocks);
        for (int i = 0; i < numHitBlocks; i++) {
            if (IsBlockTouchingAir(hitBlocks[i])) {
                if (blockEffects[hitBlocks[i]] != VoxelEffect_BloodBruise && blockEffects[hitBlocks[i]] != VoxelEffect_Blood) {
                    if (blockEffects[hitBlocks[i]] == VoxelEffect_Bruise) {
                        SetBlockEffect(hitBlocks[i], VoxelEffect_BloodBruise);
                    } else {
                        SetBlockEffect(hitBlocks[i], VoxelEffect_Blood);
                    }
                }
            }
        }
    }
    /// <summary>
    /// True when any of the six neighbours is empty or outside the grid. A grid thinner than 3
    /// blocks on any axis has no interior, so every block counts as touching air.
    /// </summary>
    private bool IsBlockTouchingAir(int blockIndex) {
        if (width <= 2 || height <= 2 || depth <= 2) {
            return true;
        }
        int x = (int)(blockIndex / (float)(heightTimesDepth));
        int y = (int)((blockIndex - ((float)x * (float)heightTimesDepth)) / depth);
        int z = blockIndex - (x * heightTimesDepth) - (y * depth);        
        GetSurroundingBlockTypes(blockIndex, ref surroundingBlocks, x, y, z);
        for (int i = 0; i < 6; i++) {
            if (surroundingBlocks[i] == 0) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Returns a random colour in the type's min–max range, or in the super-hot range while
    /// OverrideColour is set. It draws from UnityEngine.Random, so CreateMesh seeds the generator
    /// per block first to get the same colour on every rebuild.
    /// </summary>
    public static Color GetBlockColour(byte blockType) {
        float colourRV = UnityEngine.Random.value;
        Color newBlockColour;
        if (!OverrideColour) {            
            newBlockColour = Color.LerpUnclamped(blockColoursMin[blockType], blockColoursMax[blockType], colourRV);
        } else {
            newBlockColour = Color.LerpUnclamped(superHotColourMin, superHotColourMax, colourRV);
        }
        return newBlockColour;
    }
    static bool OverrideColour = false;
    static bool OverrideToNotSkin = false;
    static bool OverrideToNotFlesh = false;
    static bool OverrideBlockType = false;
    static byte OverrideToBlockType = VoxelType_Brain;
    /// <summary>
    /// Replaces the colour with the plain skin or flesh base colour when forced; skin wins if both
    /// flags are set. While OverrideColour is on, the colour passes through unchanged.
    /// </summary>
    public static Color GetAppropriateBlockColour(Color blockColour, bool forceFlesh, bool forceSkin) {
        Color newBlockColour;
        if (!OverrideColour) {
            if (forceSkin) {
                newBlockColour = blockColours[VoxelType_Skin];
            } else if (forceFlesh) {
                newBlockColour = blockColours[VoxelType_Flesh];
            } else {
                newBlockColour = blockColour;
            }
        } else {
            newBlockColour = blockColour;
        }
        return newBlockColour;
    }
    /// <summary>
    /// Same selection as GetAppropriateBlockColour, but for the uv2 pair. The super-hot pair
    /// replaces everything while OverrideColour is on.
    /// </summary>
    public static Vector2 GetBlockSpecGloss(byte blockType, bool forceFlesh, bool forceSkin) {
        Vector2 newSpecGloss;
        if (!OverrideColour) {
            if (forceSkin) {
                newSpecGloss = blockSpecGloss[VoxelType_Skin];
            } else if (forceFlesh) {
                newSpecGloss = blockSpecGloss[VoxelType_Flesh];
            } else {
                newSpecGloss = blockSpecGloss[blockType];
            }
        } else {
            newSpecGloss = superHotSpecGloss;
        }
        return newSpecGloss;
    }
    /// <summary>
    /// Chooses the mesh to build into before calling CreateMesh. A common-type object uses the
    /// shared mesh only while all blocks are present, no effects were applied and forceNonCommon is
    /// false: the first such object builds it and later ones just assign it. Losing any of these
    /// conditions switches the object permanently to a new private mesh with commonVoxelType -1.
    /// </summary>
    public void RunCreateMesh(bool forceNonCommon = false) {
        if (commonVoxelType >= 0) {
            bool useCommon = !forceNonCommon && !effectsApplied && numActiveBlocks == numBlocks;
            if (useCommon && (!CommonVoxelTypeMeshesCreated[commonVoxelType])) {
                meshIsCommon = true;
                CreateMesh();
                CommonVoxelTypeMeshesCreated[commonVoxelType] = true;
            } else if (useCommon && !hasAssignedMesh) {
                hasAssignedMesh = true;
                thisMeshFilter.sharedMesh = voxelMesh;
                if (thisMeshCollider) {
                    thisMeshCollider.sharedMesh = voxelMesh;
                    thisMeshCollider.convex = false;
                    thisMeshCollider.convex = true;
                }
                meshIsCommon = true;
            } else if (!useCommon) {
                commonVoxelType = -1;
                voxelMesh = new Mesh();
                meshIsCommon = false;
                CreateMesh();
            }
        }else {
            // An object without a common type that still holds the shared mesh is given a new
            // private one first, so the build below does not overwrite the shared entry.
            if (meshIsCommon) {
                commonVoxelType = -1;
                meshIsCommon = false;
                voxelMesh = new Mesh();
                thisMeshFilter.sharedMesh = voxelMesh;
                if (thisMeshCollider) {
                    thisMeshCollider.sharedMesh = voxelMesh;
                    thisMeshCollider.convex = false;
                    thisMeshCollider.convex = true;
                }
            }
            CreateMesh();
        }
    }
    /// <summary>
    /// Rebuilds the mesh from scratch. For each solid block it emits a quad on every side whose
    /// neighbour is empty or outside the grid, writing into the static scratch arrays. It then
    /// copies the used part into pooled arrays and assigns them to the mesh, filter and collider.
    /// It switches to a convex MeshCollider once more than 6 blocks are missing, and does nothing
    /// while the component is disabled.
    /// </summary>
    public void CreateMesh() {
        if (!enabled) { return; }
        bool allBlocksActive = numActiveBlocks >= numBlocks - 6;
        if (!thisMeshCollider && !allBlocksActive) {
            if (!thisMeshCollider) {
                thisMeshCollider = gameObject.AddComponent<MeshCollider>();
            }
            thisMeshCollider.convex = true;
            Destroy(thisBoxCollider);
        }

        Vector3 pos = Vector3.zero;
        bool solid = false;
        byte blockType = 0;
        bool cubeCorners = false;
        ushort[] surrounding = new ushort[6];
        vertIndex = 0;
        indexIndex = 0;

        int currentIndex = 0;
        // The loop order (x, then z, then y) differs from the storage order. It only affects the
        // order in which faces are written, not which faces appear.
        for (int x = 0; x < width; x++) {
            for (int z = 0; z < depth; z++) {
                pos.x = x;
                pos.y = 0;
                pos.z = z;
                for (int y = 0; y < height; y++) {
                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    blockType = blocks[index];
                    // The static OverrideBlockType makes every block render as
                    // OverrideToBlockType. Solidity still comes from that value, so empty blocks
                    // are drawn too.
                    if (OverrideBlockType) {
                        blockType = OverrideToBlockType;
                    }
                    GetSurroundingBlockTypes(ref surrounding, x, y, z);
                    solid = blockType != 0;
                    if (solid) {
                        bool faceLeft = surrounding[0] == 0;
                        bool faceRight = surrounding[1] == 0;
                        bool faceUp = surrounding[2] == 0;
                        bool faceDown = surrounding[3] == 0;
                        bool facePos = surrounding[4] == 0;
                        bool faceNeg = surrounding[5] == 0;
                        pos.y = y;
                        // Seeding by position makes block colours the same on every rebuild. Block
                        // (1, 2, 3) always uses seed 4846 + 1626 + 765 = 7237.
                        UnityEngine.Random.InitState(x * 4846 + y * 813 + z * 255);
                        bool hasEffect = blockEffects != null && blockEffects.Length > 0 && blockEffects[index] != 0;

                        byte effectIndex = 0;
                        Color voxelColour;
                        // An effect colour is drawn from its effect range, blended over the block
                        // colour by effectBlendAmount for the block type, and given the block
                        // colour's alpha. Blood on skin, for example, shows 90% of the drawn
                        // effect colour.
                        if (hasEffect) {                            
                            float colourRV = UnityEngine.Random.value;
                            effectIndex = blockEffects[index];
                            voxelColour = Color.LerpUnclamped(effectColoursMin[effectIndex], effectColoursMax[effectIndex], UnityEngine.Random.value);
                            Color blockColour = GetBlockColour(blockType);
                            voxelColour = Color.LerpUnclamped(blockColour, voxelColour, effectBlendAmount[blockType]);
                            voxelColour.a = blockColour.a;
                        } else {
                            voxelColour = GetBlockColour(blockType);
                        }

                        // forceSkin is true for skin blocks and forceHair for bone blocks. The
                        // static OverrideToNotSkin and OverrideToNotFlesh flags disable them.
                        bool isHair = blockType == VoxelType_Hair;
                        bool forceSkin = !OverrideToNotSkin && blockType == VoxelType_Skin;
                        bool forceHair = !OverrideToNotFlesh && blockType == VoxelType_Bone;
                        // The six face blocks below share one rule set. faceOutside means the face
                        // lies on the grid boundary. A skin face inside the grid is coloured as
                        // flesh (forceAttempt1). A boundary bone face is coloured and textured as
                        // skin (forceAttempt2) unless another of its sides is also exposed
                        // (hairForced). skinIsAlwaysTex makes every skin face textured. Hair keeps
                        // its colour and gets no UVs, and effects override the colour choice.
                        Vector3 hitFaceNormal = BlockMath.Vec3Right;
                        bool faceOutside = false;
                        //for right
                        if (faceLeft) {
                            faceOutside = x == width-1;
                            hitFaceNormal = BlockMath.Vec3Right;
                            cubeCorners = true;
                            if (!isHair) {
                                // Example: a bone block at x = width - 1 whose +x side is open and
                                // whose other five neighbours are solid gets hairForced false.
                                // forceAttempt2 is then true, so the face is drawn as textured
                                // skin.
                                bool hairForced = faceOutside && (surrounding[1] == 0 || surrounding[2] == 0 || surrounding[3] == 0 || surrounding[4] == 0 || surrounding[5] == 0);
                                bool forceAttempt1 = forceSkin && (!faceOutside);
                                bool forceAttempt2 = !hairForced && forceHair && faceOutside || forceSkin && skinIsAlwaysTex;
                                Color appropriateBlockColour = hasEffect ? voxelColour : GetAppropriateBlockColour(voxelColour, forceAttempt1, forceAttempt2);
                                Vector2 blockSpecGloss = hasEffect ? effectSpecGloss[effectIndex] : GetBlockSpecGloss(blockType, forceAttempt1, forceAttempt2);
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, appropriateBlockColour, blockSpecGloss, blockType == VoxelType_Skin || forceAttempt2);
                            } else {
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, voxelColour, blockSpecGloss[VoxelType_Hair], false);
                            }
                        }
                        //for left
                        if (faceRight) {
                            faceOutside = x == 0;
                            hitFaceNormal = BlockMath.Vec3Left;
                            cubeCorners = true;
                            if (!isHair) {
                                bool hairForced = faceOutside && (surrounding[0] == 0 || surrounding[2] == 0 || surrounding[3] == 0 || surrounding[4] == 0 || surrounding[5] == 0);
                                bool forceAttempt1 = forceSkin && (!faceOutside);
                                bool forceAttempt2 = !hairForced && forceHair && faceOutside || forceSkin && skinIsAlwaysTex;
                                Color appropriateBlockColour = hasEffect ? voxelColour : GetAppropriateBlockColour(voxelColour, forceAttempt1, forceAttempt2);
                                Vector2 blockSpecGloss = hasEffect ? effectSpecGloss[effectIndex] : GetBlockSpecGloss(blockType, forceAttempt1, forceAttempt2);
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, appropriateBlockColour, blockSpecGloss, blockType == VoxelType_Skin || forceAttempt2);
                            }else {
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, voxelColour, blockSpecGloss[VoxelType_Hair], false);
                            }
                        }
                        //for up
                        if (faceUp) {
                            faceOutside = y == height-1;
                            hitFaceNormal = BlockMath.Vec3Up;
                            cubeCorners = true;
                            if (!isHair) {
                                bool hairForced = faceOutside && (surrounding[0] == 0 || surrounding[1] == 0 || surrounding[3] == 0 || surrounding[4] == 0 || surrounding[5] == 0);
                                bool forceAttempt1 = forceSkin && (!faceOutside);
                                bool forceAttempt2 = !hairForced && forceHair && faceOutside || forceSkin && skinIsAlwaysTex;
                                Color appropriateBlockColour = hasEffect ? voxelColour : GetAppropriateBlockColour(voxelColour, forceAttempt1, forceAttempt2);
                                Vector2 blockSpecGloss = hasEffect ? effectSpecGloss[effectIndex] : GetBlockSpecGloss(blockType, forceAttempt1, forceAttempt2);
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, appropriateBlockColour, blockSpecGloss, blockType == VoxelType_Skin || forceAttempt2);
                            }else {
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, voxelColour, blockSpecGloss[VoxelType_Hair], false);
                            }
                        }
                        //for down
                        if (faceDown) {
                            faceOutside = y == 0;
                            hitFaceNormal = BlockMath.Vec3Down;
                            cubeCorners = true;
                            if (!isHair) {
                                bool hairForced = faceOutside && (surrounding[0] == 0 || surrounding[1] == 0 || surrounding[2] == 0 || surrounding[4] == 0 || surrounding[5] == 0);
                                bool forceAttempt1 = forceSkin && (!faceOutside);
                                bool forceAttempt2 = !hairForced && forceHair && faceOutside || forceSkin && skinIsAlwaysTex;
                                Color appropriateBlockColour = hasEffect ? voxelColour : GetAppropriateBlockColour(voxelColour, forceAttempt1, forceAttempt2);
                                Vector2 blockSpecGloss = hasEffect ? effectSpecGloss[effectIndex] : GetBlockSpecGloss(blockType, forceAttempt1, forceAttempt2);
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, appropriateBlockColour, blockSpecGloss, blockType == VoxelType_Skin || forceAttempt2);
                            }else {
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, voxelColour, blockSpecGloss[VoxelType_Hair], false);
                            }
                        }
                        //for forward
                        if (facePos) {
                            faceOutside = z == depth-1;
                            hitFaceNormal = BlockMath.Vec3Forward;
                            cubeCorners = true;
                            if (!isHair) {
                                bool hairForced = faceOutside && (surrounding[0] == 0 || surrounding[1] == 0 || surrounding[2] == 0 || surrounding[3] == 0 || surrounding[5] == 0);
                                bool forceAttempt1 = forceSkin && (!faceOutside);
                                bool forceAttempt2 = !hairForced && forceHair && faceOutside || forceSkin && skinIsAlwaysTex;
                                Color appropriateBlockColour = hasEffect ? voxelColour : GetAppropriateBlockColour(voxelColour, forceAttempt1, forceAttempt2);
                                Vector2 blockSpecGloss = hasEffect ? effectSpecGloss[effectIndex] : GetBlockSpecGloss(blockType, forceAttempt1, forceAttempt2);
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, appropriateBlockColour, blockSpecGloss, blockType == VoxelType_Skin || forceAttempt2);
                            }else {
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, voxelColour, blockSpecGloss[VoxelType_Hair], false);
                            }
                        }
                        //for back
                        if (faceNeg) {
                            faceOutside = z == 0;
                            hitFaceNormal = BlockMath.Vec3Back;
                            cubeCorners = true;
                            if (!isHair) {
                                bool hairForced = faceOutside && (surrounding[0] == 0 || surrounding[1] == 0 || surrounding[2] == 0 || surrounding[3] == 0 || surrounding[4] == 0);
                                bool forceAttempt1 = forceSkin && (!faceOutside);
                                bool forceAttempt2 = !hairForced && forceHair && faceOutside || forceSkin && skinIsAlwaysTex;
                                Color appropriateBlockColour = hasEffect ? voxelColour : GetAppropriateBlockColour(voxelColour, forceAttempt1, forceAttempt2);
                                Vector2 blockSpecGloss = hasEffect ? effectSpecGloss[effectIndex] : GetBlockSpecGloss(blockType, forceAttempt1, forceAttempt2);
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, appropriateBlockColour, blockSpecGloss, blockType == VoxelType_Skin || forceAttempt2);
                            }else {
                                AddLowQualityMeshDataForFace(pos, hitFaceNormal, voxelColour, blockSpecGloss[VoxelType_Hair], false);
                            }
                        }
                    }

                    currentIndex++;
                }
            }
        }
        hasAssignedMesh = true;
        // Pooled arrays are chosen by size, so the mesh receives an array of fixed length per
        // bucket. For example, 2500 vertices gives 2500 >> 10 = 2, the 3072-entry bucket, whose
        // tail 2500..3071 is filled with the first vertex.
        if (cubeCorners && voxelMesh != null) {
            int localVertIndex = vertIndex;
            voxelMesh.Clear(false);//false means keep the arrays
            int vIndex = localVertIndex >> 10;
            Vector3[] cachedVertices = Vector3ArrayCache[vIndex];
            Array.Copy(arrayCacheVertices, 0, cachedVertices, 0, localVertIndex);
            int cachedVerticesLength = cachedVertices.Length;
            for (int i = localVertIndex; i < cachedVerticesLength; i++) {
                cachedVertices[i] = arrayCacheVertices[0];
            }
            voxelMesh.MarkDynamic();
            voxelMesh.vertices = cachedVertices;

            // The same pooled Vector3 array is refilled with normals once it has been assigned as
            // vertices.
            Array.Copy(arrayCacheNormals, 0, cachedVertices, 0, localVertIndex);
            voxelMesh.normals = cachedVertices;

            Color[] cachedColors = ColorArrayCache[vIndex];
            Array.Copy(arrayCacheColors, 0, cachedColors, 0, localVertIndex);
            voxelMesh.colors = cachedColors;

            Vector4[] cachedTangents = Vector4ArrayCache[vIndex];
            Array.Copy(arrayCacheTangents, 0, cachedTangents, 0, localVertIndex);
            voxelMesh.tangents = cachedTangents;
            
            Vector2[] cachedUVs = Vector2ArrayCache[vIndex];
            Array.Copy(arrayCacheUVs, 0, cachedUVs, 0, localVertIndex);
            voxelMesh.uv = cachedUVs;
            
            Vector2[] cachedUV2s = Vector2ArrayCache2[vIndex];
            Array.Copy(arrayCacheUV2s, 0, cachedUV2s, 0, localVertIndex);
            voxelMesh.uv2 = cachedUV2s;
            // The index bucket follows the triangle count. 3750 indices is 1250 triangles, and
            // 1250 >> 9 = 2 selects the 4608-int bucket. Indices past indexIndex are zeroed,
            // giving degenerate triangles on vertex 0.
            int iIndex = (indexIndex / 3) >> 9;
            int[] cachedIndices = IndexArrayCache[iIndex];
            int cachedIndicesLength = cachedIndices.Length;
            Array.Copy(arrayCacheIndices, 0, cachedIndices, 0, indexIndex);

            for (int i = indexIndex; i < cachedIndicesLength; i++) {
                cachedIndices[i] = 0;
            }
            voxelMesh.triangles = cachedIndices;

            // The convex flag is cleared and set again after each mesh swap, here and wherever
            // sharedMesh is assigned to the collider.
            thisMeshFilter.sharedMesh = voxelMesh;
            if (thisMeshCollider) {
                thisMeshCollider.sharedMesh = voxelMesh;
                thisMeshCollider.convex = false;
                thisMeshCollider.convex = true;
            }
        } else {
            // No face was emitted, so the mesh is cleared and the empty mesh is reassigned.
            voxelMesh.Clear();

            thisMeshFilter.sharedMesh = voxelMesh;
            if (thisMeshCollider) {
                thisMeshCollider.sharedMesh = voxelMesh;
                thisMeshCollider.convex = false;
                thisMeshCollider.convex = true;
            }
        }
    }
    /// <summary>
    /// Appends one quad for a block face at the vertIndex/indexIndex cursors: four corners at
    /// offset + (coordinate or coordinate + 1) * blockSize, triangles (0, 1, 2) and (0, 2, 3),
    /// per-face tangents, and the same normal, colour and uv2 on all four vertices. UVs are planar
    /// over the grid without a baseMesh, or interpolated between the face's captured corner UVs.
    /// When doUVs is false, the UV slots of these vertices are not written.
    /// </summary>
    public void AddLowQualityMeshDataForFace(Vector3 blockPosition, Vector3 faceNormal, Color voxelColour, Vector2 voxelUV2, bool doUVs) {
        int ind0 = vertIndex;
        int ind1 = vertIndex + 1;
        int ind2 = vertIndex + 2;
        int ind3 = vertIndex + 3;
        //left = -1,0,0
        if (faceNormal.x == -1f) {
            // Example: block x = 2, blockSize 0.1 and xOffset -0.5 put this face at x = -0.5 + 0.2
            // = -0.3; the +x face of the same block lies at -0.2.
            arrayCacheVertices[ind1].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind1].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind1].z = zOffset + (blockPosition.z + 1f) * blockSize;
            arrayCacheVertices[ind0].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind0].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind0].z = zOffset + (blockPosition.z + 1f) * blockSize;
            arrayCacheVertices[ind3].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind3].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind3].z = zOffset + blockPosition.z * blockSize;
            arrayCacheVertices[ind2].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind2].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind2].z = zOffset + blockPosition.z * blockSize;
            if (doUVs) {
                // Textured faces keep an alpha above 0.9 and have any lower alpha forced to 0.
                // Skin (alpha 1) keeps 1, while a flesh-coloured face (alpha 0) stays at 0.
                if (voxelColour.a <= 0.9f) {
                    voxelColour.a = 0f;
                }
                if (!baseMesh) {
                    //Set UVs for left (z becomes x, y stays the same so uMin comes from pos.y...)
                    float uMin = (blockPosition.z + 1f) * uvModZ;
                    float vMin = blockPosition.y * uvModY;
                    float uMax = blockPosition.z * uvModZ;
                    float vMax = (blockPosition.y + 1f) * uvModY;
                    uMin = 1f - uMin;
                    uMax = 1f - uMax;

                    uMin *= uvMultipliers[0].x;
                    vMin *= uvMultipliers[0].y;
                    uMax *= uvMultipliers[0].x;
                    vMax *= uvMultipliers[0].y;

                    uMin += uvOffsets[0].x;
                    vMin += uvOffsets[0].y;
                    uMax += uvOffsets[0].x;
                    vMax += uvOffsets[0].y;

                    tempVec2.x = uMin;
                    tempVec2.y = vMax;
                    arrayCacheUVs[ind1].x = tempVec2.x;
                    arrayCacheUVs[ind1].y = tempVec2.y;
                    tempVec2.y = vMin;
                    arrayCacheUVs[ind0].x = tempVec2.x;
                    arrayCacheUVs[ind0].y = tempVec2.y;
                    tempVec2.x = uMax;
                    arrayCacheUVs[ind3].x = tempVec2.x;
                    arrayCacheUVs[ind3].y = tempVec2.y;
                    tempVec2.y = vMax;
                    arrayCacheUVs[ind2].x = tempVec2.x;
                    arrayCacheUVs[ind2].y = tempVec2.y;
                } else {
                    // With a base mesh, the block's fraction of the grid picks a point between the
                    // face's two corner UVs. For example, y = 4 of 10 lands 40% of the way from
                    // the Min corner's u to the Max corner's u.
                    if (messWithNegXUV) {
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, (blockPosition.y) * uvModY);
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, 1f - ((blockPosition.z + 1f) * uvModZ));
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, (blockPosition.y + 1f) * uvModY);
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, 1f - ((blockPosition.z) * uvModZ));
                        arrayCacheUVs[ind2].x = vMax;
                        arrayCacheUVs[ind2].y = uMax;
                        arrayCacheUVs[ind1].x = vMin;
                        arrayCacheUVs[ind1].y = uMax;
                        arrayCacheUVs[ind0].x = vMin;
                        arrayCacheUVs[ind0].y = uMin;
                        arrayCacheUVs[ind3].x = vMax;
                        arrayCacheUVs[ind3].y = uMin;
                    } else {
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, (blockPosition.y) * uvModY);
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, (blockPosition.z) * uvModZ);
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, (blockPosition.y + 1f) * uvModY);
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, (blockPosition.z + 1f) * uvModZ);
                        arrayCacheUVs[ind1].x = uMax;
                        arrayCacheUVs[ind1].y = vMax;
                        arrayCacheUVs[ind0].x = uMin;
                        arrayCacheUVs[ind0].y = vMax;
                        arrayCacheUVs[ind3].x = uMin;
                        arrayCacheUVs[ind3].y = vMin;
                        arrayCacheUVs[ind2].x = uMax;
                        arrayCacheUVs[ind2].y = vMin;
                    }
                }
            }
            arrayCacheTangents[ind0] = BlockMath.FaceTangentLeft;
            arrayCacheTangents[ind1] = BlockMath.FaceTangentLeft;
            arrayCacheTangents[ind2] = BlockMath.FaceTangentLeft;
            arrayCacheTangents[ind3] = BlockMath.FaceTangentLeft;

            arrayCacheIndices[indexIndex] = ind0;
            arrayCacheIndices[indexIndex + 1] = ind1;
            arrayCacheIndices[indexIndex + 2] = ind2;
            arrayCacheIndices[indexIndex + 3] = ind0;
            arrayCacheIndices[indexIndex + 4] = ind2;
            arrayCacheIndices[indexIndex + 5] = ind3;
        }
        //right 1,0,0
        else if (faceNormal.x == 1f) {//right
            // The +x face lies on the block's far x side at x + 1. It uses uvMultipliers[1] and
            // uvOffsets[1], with u running forwards along z.
            arrayCacheVertices[ind0].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind0].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind0].z = zOffset + (blockPosition.z + 1f) * blockSize;
            arrayCacheVertices[ind1].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind1].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind1].z = zOffset + (blockPosition.z + 1f) * blockSize;
            arrayCacheVertices[ind2].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind2].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind2].z = zOffset + blockPosition.z * blockSize;
            arrayCacheVertices[ind3].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind3].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind3].z = zOffset + blockPosition.z * blockSize;
            if (doUVs) {
                if (voxelColour.a <= 0.9f) {
                    voxelColour.a = 0f;
                }
                if (!baseMesh) {
                    float uMin = (blockPosition.z) * uvModZ;
                    float vMin = blockPosition.y * uvModY;
                    float uMax = (blockPosition.z + 1f) * uvModZ;
                    float vMax = (blockPosition.y + 1f) * uvModY;
                    uMin *= uvMultipliers[1].x;
                    vMin *= uvMultipliers[1].y;
                    uMax *= uvMultipliers[1].x;
                    vMax *= uvMultipliers[1].y;

                    uMin += uvOffsets[1].x;
                    vMin += uvOffsets[1].y;
                    uMax += uvOffsets[1].x;
                    vMax += uvOffsets[1].y;
                    tempVec2.x = uMax;
                    tempVec2.y = vMax;
                    arrayCacheUVs[ind0].x = tempVec2.x;
                    arrayCacheUVs[ind0].y = tempVec2.y;
                    tempVec2.y = vMin;
                    arrayCacheUVs[ind1].x = tempVec2.x;
                    arrayCacheUVs[ind1].y = tempVec2.y;
                    tempVec2.x = uMin;
                    arrayCacheUVs[ind2].x = tempVec2.x;
                    arrayCacheUVs[ind2].y = tempVec2.y;
                    tempVec2.y = vMax;
                    arrayCacheUVs[ind3].x = tempVec2.x;
                    arrayCacheUVs[ind3].y = tempVec2.y;
                } else {
                    if (messWithPosXUV) {
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, (1f - (blockPosition.y) * uvModY));
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, (blockPosition.z + 1f) * uvModZ);
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, (1f - (blockPosition.y + 1f) * uvModY));
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, (blockPosition.z) * uvModZ);
                        arrayCacheUVs[ind3].x = vMin;
                        arrayCacheUVs[ind3].y = uMin;
                        arrayCacheUVs[ind0].x = vMax;
                        arrayCacheUVs[ind0].y = uMin;
                        arrayCacheUVs[ind1].x = vMax;
                        arrayCacheUVs[ind1].y = uMax;
                        arrayCacheUVs[ind2].x = vMin;
                        arrayCacheUVs[ind2].y = uMax;
                    } else {
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, (blockPosition.y) * uvModY);
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, (blockPosition.z) * uvModZ);
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, (blockPosition.y + 1f) * uvModY);
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, (blockPosition.z + 1f) * uvModZ);
                        arrayCacheUVs[ind0].x = uMin;
                        arrayCacheUVs[ind0].y = vMin;
                        arrayCacheUVs[ind1].x = uMax;
                        arrayCacheUVs[ind1].y = vMin;
                        arrayCacheUVs[ind2].x = uMax;
                        arrayCacheUVs[ind2].y = vMax;
                        arrayCacheUVs[ind3].x = uMin;
                        arrayCacheUVs[ind3].y = vMax;
                    }
                }
            }
            arrayCacheTangents[ind0] = BlockMath.FaceTangentRight;
            arrayCacheTangents[ind1] = BlockMath.FaceTangentRight;
            arrayCacheTangents[ind2] = BlockMath.FaceTangentRight;
            arrayCacheTangents[ind3] = BlockMath.FaceTangentRight;

            arrayCacheIndices[indexIndex] = ind0;
            arrayCacheIndices[indexIndex + 1] = ind1;
            arrayCacheIndices[indexIndex + 2] = ind2;
            arrayCacheIndices[indexIndex + 3] = ind0;
            arrayCacheIndices[indexIndex + 4] = ind2;
            arrayCacheIndices[indexIndex + 5] = ind3;
        }
        //down 0,-1,0
        else if (faceNormal.y == -1f) {//down
            // The -y face lies at the block's lower y.
            arrayCacheVertices[ind0].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind0].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind0].z = zOffset + (blockPosition.z + 1f) * blockSize;
            arrayCacheVertices[ind1].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind1].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind1].z = zOffset + (blockPosition.z + 1f) * blockSize;
            arrayCacheVertices[ind2].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind2].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind2].z = zOffset + blockPosition.z * blockSize;
            arrayCacheVertices[ind3].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind3].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind3].z = zOffset + blockPosition.z * blockSize;
            if (doUVs) {
                bool addDetailTexture = false;
                // On this face only, an opaque textured colour with a detail texture is given
                // alpha 0.4 and planar grid UVs, even when a base mesh exists.
                if (hasDetailTexture && voxelColour.a > 0.9f) {
                    addDetailTexture = true;
                    voxelColour.a = 0.4f;
                } else if (voxelColour.a <= 0.9f) {
                    voxelColour.a = 0f;
                }
                if (!baseMesh || addDetailTexture) {
                    float uMin = (blockPosition.x + 1f) * uvModX;
                    float vMin = blockPosition.z * uvModZ;
                    float uMax = blockPosition.x * uvModX;
                    float vMax = (blockPosition.z + 1f) * uvModZ;
                    uMin = 1f - uMin;
                    uMax = 1f - uMax;
                    uMin *= uvMultipliers[2].x;
                    vMin *= uvMultipliers[2].y;
                    uMax *= uvMultipliers[2].x;
                    vMax *= uvMultipliers[2].y;

                    uMin += uvOffsets[2].x;
                    vMin += uvOffsets[2].y;
                    uMax += uvOffsets[2].x;
                    vMax += uvOffsets[2].y;

                    tempVec2.x = uMax;
                    tempVec2.y = vMax;
                    arrayCacheUVs[ind1].x = tempVec2.x;
                    arrayCacheUVs[ind1].y = tempVec2.y;
                    tempVec2.x = uMin;
                    arrayCacheUVs[ind0].x = tempVec2.x;
                    arrayCacheUVs[ind0].y = tempVec2.y;
                    tempVec2.y = vMin;
                    arrayCacheUVs[ind3].x = tempVec2.x;
                    arrayCacheUVs[ind3].y = tempVec2.y;
                    tempVec2.x = uMax;
                    arrayCacheUVs[ind2].x = tempVec2.x;
                    arrayCacheUVs[ind2].y = tempVec2.y;
                } else {
                    if (messWithNegYUV) {
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, (1f - (blockPosition.x) * uvModX));
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, (1f - (blockPosition.z) * uvModZ));
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, (1f - (blockPosition.x + 1f) * uvModX));
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, (1f - (blockPosition.z + 1f) * uvModZ));
                        arrayCacheUVs[ind0].x = vMax;
                        arrayCacheUVs[ind0].y = uMax;
                        arrayCacheUVs[ind3].x = vMin;
                        arrayCacheUVs[ind3].y = uMax;
                        arrayCacheUVs[ind2].x = vMin;
                        arrayCacheUVs[ind2].y = uMin;
                        arrayCacheUVs[ind1].x = vMax;
                        arrayCacheUVs[ind1].y = uMin;
                    } else {
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceYNegMin.x, baseMeshUVFaceYNegMax.x, (blockPosition.x) * uvModX);
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceYNegMin.y, baseMeshUVFaceYNegMax.y, (blockPosition.z) * uvModZ);
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceYNegMin.x, baseMeshUVFaceYNegMax.x, (blockPosition.x + 1f) * uvModX);
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceYNegMin.y, baseMeshUVFaceYNegMax.y, (blockPosition.z + 1f) * uvModZ);
                        arrayCacheUVs[ind3].x = uMax;
                        arrayCacheUVs[ind1].y = vMax;
                        arrayCacheUVs[ind2].x = uMin;
                        arrayCacheUVs[ind0].y = vMax;
                        arrayCacheUVs[ind1].x = uMin;
                        arrayCacheUVs[ind3].y = vMin;
                        arrayCacheUVs[ind0].x = uMax;
                        arrayCacheUVs[ind2].y = vMin;
                    }
                }
            }
            arrayCacheTangents[ind0] = BlockMath.FaceTangentDown;
            arrayCacheTangents[ind1] = BlockMath.FaceTangentDown;
            arrayCacheTangents[ind2] = BlockMath.FaceTangentDown;
            arrayCacheTangents[ind3] = BlockMath.FaceTangentDown;

            arrayCacheIndices[indexIndex] = ind0;
            arrayCacheIndices[indexIndex + 1] = ind1;
            arrayCacheIndices[indexIndex + 2] = ind2;
            arrayCacheIndices[indexIndex + 3] = ind0;
            arrayCacheIndices[indexIndex + 4] = ind2;
            arrayCacheIndices[indexIndex + 5] = ind3;
        }
        //up 0,1,0
        else if (faceNormal.y == 1f) {//up
            // The +y face lies at y + 1. Planar UVs are flipped in both u and v before
            // uvMultipliers[3] and uvOffsets[3] are applied.
            arrayCacheVertices[ind1].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind1].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind1].z = zOffset + (blockPosition.z + 1f) * blockSize;
            arrayCacheVertices[ind0].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind0].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind0].z = zOffset + (blockPosition.z + 1f) * blockSize;
            arrayCacheVertices[ind3].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind3].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind3].z = zOffset + blockPosition.z * blockSize;
            arrayCacheVertices[ind2].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind2].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind2].z = zOffset + blockPosition.z * blockSize;
            if (doUVs) {
                if (voxelColour.a <= 0.9f) {
                    voxelColour.a = 0f;
                }
                if (!baseMesh) {
                    float uMin = (blockPosition.x + 1f) * uvModX;
                    float vMin = (blockPosition.z + 1f) * uvModZ;
                    float uMax = blockPosition.x * uvModX;
                    float vMax = (blockPosition.z) * uvModZ;
                    uMin = 1f - uMin;
                    uMax = 1f - uMax;
                    vMin = 1f - vMin;
                    vMax = 1f - vMax;
                    uMin *= uvMultipliers[3].x;
                    vMin *= uvMultipliers[3].y;
                    uMax *= uvMultipliers[3].x;
                    vMax *= uvMultipliers[3].y;

                    uMin += uvOffsets[3].x;
                    vMin += uvOffsets[3].y;
                    uMax += uvOffsets[3].x;
                    vMax += uvOffsets[3].y;
                    tempVec2.x = uMax;
                    tempVec2.y = vMax;
                    arrayCacheUVs[ind3].x = tempVec2.x;
                    arrayCacheUVs[ind3].y = tempVec2.y;
                    tempVec2.x = uMin;
                    arrayCacheUVs[ind2].x = tempVec2.x;
                    arrayCacheUVs[ind2].y = tempVec2.y;
                    tempVec2.y = vMin;
                    arrayCacheUVs[ind1].x = tempVec2.x;
                    arrayCacheUVs[ind1].y = tempVec2.y;
                    tempVec2.x = uMax;
                    arrayCacheUVs[ind0].x = tempVec2.x;
                    arrayCacheUVs[ind0].y = tempVec2.y;
                } else {
                    if (messWithPosYUV) {
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, (blockPosition.x) * uvModX);
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, (1f - (blockPosition.z + 1f) * uvModZ));
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, (blockPosition.x + 1f) * uvModX);
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, (1f - (blockPosition.z) * uvModZ));
                        arrayCacheUVs[ind2].x = vMax;
                        arrayCacheUVs[ind2].y = uMax;
                        arrayCacheUVs[ind1].x = vMin;
                        arrayCacheUVs[ind1].y = uMax;
                        arrayCacheUVs[ind0].x = vMin;
                        arrayCacheUVs[ind0].y = uMin;
                        arrayCacheUVs[ind3].x = vMax;
                        arrayCacheUVs[ind3].y = uMin;
                    } else {
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, (blockPosition.x) * uvModX);
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, (blockPosition.z) * uvModZ);
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, (blockPosition.x + 1f) * uvModX);
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, (blockPosition.z + 1f) * uvModZ);
                        arrayCacheUVs[ind1].x = uMax;
                        arrayCacheUVs[ind1].y = vMax;
                        arrayCacheUVs[ind0].x = uMin;
                        arrayCacheUVs[ind0].y = vMax;
                        arrayCacheUVs[ind3].x = uMin;
                        arrayCacheUVs[ind3].y = vMin;
                        arrayCacheUVs[ind2].x = uMax;
                        arrayCacheUVs[ind2].y = vMin;
                    }
                }
            }
            arrayCacheTangents[ind0] = BlockMath.FaceTangentUp;
            arrayCacheTangents[ind1] = BlockMath.FaceTangentUp;
            arrayCacheTangents[ind2] = BlockMath.FaceTangentUp;
            arrayCacheTangents[ind3] = BlockMath.FaceTangentUp;
            
            arrayCacheIndices[indexIndex] = ind0;
            arrayCacheIndices[indexIndex + 1] = ind1;
            arrayCacheIndices[indexIndex + 2] = ind2;
            arrayCacheIndices[indexIndex + 3] = ind0;
            arrayCacheIndices[indexIndex + 4] = ind2;
            arrayCacheIndices[indexIndex + 5] = ind3;
        }
        //forward 0,0,-1
        else if (faceNormal.z == -1f) {//forward
            // This branch handles normal (0, 0, -1), which CreateMesh emits when the -z neighbour
            // is empty; the face lies at the block's lower z.
            arrayCacheVertices[ind1].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind1].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind1].z = zOffset + blockPosition.z * blockSize;
            arrayCacheVertices[ind0].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind0].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind0].z = zOffset + blockPosition.z * blockSize;
            arrayCacheVertices[ind3].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind3].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind3].z = zOffset + blockPosition.z * blockSize;
            arrayCacheVertices[ind2].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind2].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind2].z = zOffset + blockPosition.z * blockSize; 
            if (doUVs) {
                if (voxelColour.a <= 0.9f) {
                    voxelColour.a = 0f;
                }
                if (!baseMesh) {
                    float uMin = blockPosition.x * uvModX;
                    float vMin = blockPosition.y * uvModY;
                    float uMax = (blockPosition.x + 1f) * uvModX;
                    float vMax = (blockPosition.y + 1f) * uvModY;

                    uMin *= uvMultipliers[4].x;
                    vMin *= uvMultipliers[4].y;
                    uMax *= uvMultipliers[4].x;
                    vMax *= uvMultipliers[4].y;

                    uMin += uvOffsets[4].x;
                    vMin += uvOffsets[4].y;
                    uMax += uvOffsets[4].x;
                    vMax += uvOffsets[4].y;
                    tempVec2.x = uMax;
                    tempVec2.y = vMax;
                    arrayCacheUVs[ind1].x = tempVec2.x;
                    arrayCacheUVs[ind1].y = tempVec2.y;
                    tempVec2.x = uMin;
                    arrayCacheUVs[ind0].x = tempVec2.x;
                    arrayCacheUVs[ind0].y = tempVec2.y;
                    tempVec2.y = vMin;
                    arrayCacheUVs[ind3].x = tempVec2.x;
                    arrayCacheUVs[ind3].y = tempVec2.y;
                    tempVec2.x = uMax;
                    arrayCacheUVs[ind2].x = tempVec2.x;
                    arrayCacheUVs[ind2].y = tempVec2.y;
                } else {
                    if (messWithNegZUV) {
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, (blockPosition.x) * uvModX);
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, (1f - (blockPosition.y + 1f) * uvModY));
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, (blockPosition.x + 1f) * uvModX);
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, (1f - (blockPosition.y) * uvModY));
                        arrayCacheUVs[ind2].x = vMax;
                        arrayCacheUVs[ind2].y = uMax;
                        arrayCacheUVs[ind1].x = vMin;
                        arrayCacheUVs[ind1].y = uMax;
                        arrayCacheUVs[ind0].x = vMin;
                        arrayCacheUVs[ind0].y = uMin;
                        arrayCacheUVs[ind3].x = vMax;
                        arrayCacheUVs[ind3].y = uMin;
                    } else {
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, (blockPosition.x) * uvModX);
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, (blockPosition.y) * uvModY);
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, (blockPosition.x + 1f) * uvModX);
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, (blockPosition.y + 1f) * uvModY);
                        arrayCacheUVs[ind1].x = uMax;
                        arrayCacheUVs[ind1].y = vMax;
                        arrayCacheUVs[ind0].x = uMin;
                        arrayCacheUVs[ind0].y = vMax;
                        arrayCacheUVs[ind3].x = uMin;
                        arrayCacheUVs[ind3].y = vMin;
                        arrayCacheUVs[ind2].x = uMax;
                        arrayCacheUVs[ind2].y = vMin;
                    }
                }
            }

            arrayCacheTangents[ind0] = BlockMath.FaceTangentBack;
            arrayCacheTangents[ind1] = BlockMath.FaceTangentBack;
            arrayCacheTangents[ind2] = BlockMath.FaceTangentBack;
            arrayCacheTangents[ind3] = BlockMath.FaceTangentBack;

            arrayCacheIndices[indexIndex] = ind0;
            arrayCacheIndices[indexIndex + 1] = ind1;
            arrayCacheIndices[indexIndex + 2] = ind2;
            arrayCacheIndices[indexIndex + 3] = ind0;
            arrayCacheIndices[indexIndex + 4] = ind2;
            arrayCacheIndices[indexIndex + 5] = ind3;
        }
        //backwards 0,0,1
        else if (faceNormal.z == 1f) {//back
            // This branch handles normal (0, 0, 1), emitted when the +z neighbour is empty; the
            // face lies at z + 1.
            arrayCacheVertices[ind0].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind0].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind0].z = zOffset + (blockPosition.z + 1f) * blockSize;
            arrayCacheVertices[ind1].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind1].y = yOffset + (blockPosition.y + 1f) * blockSize;
            arrayCacheVertices[ind1].z = zOffset + (blockPosition.z + 1f) * blockSize;
            arrayCacheVertices[ind2].x = xOffset + blockPosition.x * blockSize;
            arrayCacheVertices[ind2].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind2].z = zOffset + (blockPosition.z + 1f) * blockSize;
            arrayCacheVertices[ind3].x = xOffset + (blockPosition.x + 1f) * blockSize;
            arrayCacheVertices[ind3].y = yOffset + blockPosition.y * blockSize;
            arrayCacheVertices[ind3].z = zOffset + (blockPosition.z + 1f) * blockSize;
            if (doUVs) {
                if (voxelColour.a <= 0.9f) {
                    voxelColour.a = 0f;
                }
                if (!baseMesh) {
                    float uMin = (blockPosition.x + 1f) * uvModX;
                    float vMin = blockPosition.y * uvModY;
                    float uMax = blockPosition.x * uvModX;
                    float vMax = (blockPosition.y + 1f) * uvModY;
                    uMin = 1f - uMin;
                    uMax = 1f - uMax;

                    uMin *= uvMultipliers[5].x;
                    vMin *= uvMultipliers[5].y;
                    uMax *= uvMultipliers[5].x;
                    vMax *= uvMultipliers[5].y;

                    uMin += uvOffsets[5].x;
                    vMin += uvOffsets[5].y;
                    uMax += uvOffsets[5].x;
                    vMax += uvOffsets[5].y;
                    tempVec2.x = uMin;
                    tempVec2.y = vMax;
                    arrayCacheUVs[ind0].x = tempVec2.x;
                    arrayCacheUVs[ind0].y = tempVec2.y;
                    tempVec2.x = uMax;
                    arrayCacheUVs[ind1].x = tempVec2.x;
                    arrayCacheUVs[ind1].y = tempVec2.y;
                    tempVec2.y = vMin;
                    arrayCacheUVs[ind2].x = tempVec2.x;
                    arrayCacheUVs[ind2].y = tempVec2.y;
                    tempVec2.x = uMin;
                    arrayCacheUVs[ind3].x = tempVec2.x;
                    arrayCacheUVs[ind3].y = tempVec2.y;
                } else {                   
                    if (messWithPosZUV) {
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, 1f - (blockPosition.x) * uvModX);
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceZPosMax.y, baseMeshUVFaceZPosMin.y, 1f - (blockPosition.y + 1f) * uvModY);
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, 1f - (blockPosition.x + 1f) * uvModX);
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceZPosMax.y, baseMeshUVFaceZPosMin.y, 1f - (blockPosition.y) * uvModY);
                        arrayCacheUVs[ind3].x = vMax;
                        arrayCacheUVs[ind3].y = uMax;
                        arrayCacheUVs[ind0].x = vMin;
                        arrayCacheUVs[ind0].y = uMax;
                        arrayCacheUVs[ind1].x = vMin;
                        arrayCacheUVs[ind1].y = uMin;
                        arrayCacheUVs[ind2].x = vMax;
                        arrayCacheUVs[ind2].y = uMin;
                    } else {
                        float uMin = Mathf.LerpUnclamped(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, (blockPosition.x) * uvModX);
                        float vMin = Mathf.LerpUnclamped(baseMeshUVFaceZPosMin.y, baseMeshUVFaceZPosMax.y, (blockPosition.y) * uvModY);
                        float uMax = Mathf.LerpUnclamped(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, (blockPosition.x + 1f) * uvModX);
                        float vMax = Mathf.LerpUnclamped(baseMeshUVFaceZPosMin.y, baseMeshUVFaceZPosMax.y, (blockPosition.y + 1f) * uvModY);
                        arrayCacheUVs[ind0].x = uMax;
                        arrayCacheUVs[ind0].y = vMax;
                        arrayCacheUVs[ind1].x = uMin;
                        arrayCacheUVs[ind1].y = vMax;
                        arrayCacheUVs[ind2].x = uMin;
                        arrayCacheUVs[ind2].y = vMin;
                        arrayCacheUVs[ind3].x = uMax;
                        arrayCacheUVs[ind3].y = vMin;
                    }
                }
            }
            arrayCacheTangents[ind0] = BlockMath.FaceTangentForward;
            arrayCacheTangents[ind1] = BlockMath.FaceTangentForward;
            arrayCacheTangents[ind2] = BlockMath.FaceTangentForward;
            arrayCacheTangents[ind3] = BlockMath.FaceTangentForward;

            arrayCacheIndices[indexIndex] = ind0;
            arrayCacheIndices[indexIndex + 1] = ind1;
            arrayCacheIndices[indexIndex + 2] = ind2;
            arrayCacheIndices[indexIndex + 3] = ind0;
            arrayCacheIndices[indexIndex + 4] = ind2;
            arrayCacheIndices[indexIndex + 5] = ind3; 
        }
        // Normal, colour and uv2 are shared by all four corners, so a face is flat-shaded with a
        // single colour.
        arrayCacheNormals[ind0] = faceNormal;
        arrayCacheNormals[ind1] = faceNormal;
        arrayCacheNormals[ind2] = faceNormal;
        arrayCacheNormals[ind3] = faceNormal;
        arrayCacheColors[ind0] = voxelColour;
        arrayCacheColors[ind1] = voxelColour;
        arrayCacheColors[ind2] = voxelColour;
        arrayCacheColors[ind3] = voxelColour;
        
        arrayCacheUV2s[ind0] = voxelUV2;
        arrayCacheUV2s[ind1] = voxelUV2;
        arrayCacheUV2s[ind2] = voxelUV2;
        arrayCacheUV2s[ind3] = voxelUV2;

        // The cursors advance only here, so every branch above must write exactly these four
        // vertices and six indices.
        vertIndex += 4;
        indexIndex += 6;
    }
    /// <summary>
    /// Removes every solid block whose minimum corner lies on the positive side of the plane, after
    /// the plane is converted into local space. Block positions are x * blockSize from the grid
    /// origin, without the offsets. SetBlock is used per block, so counts, rebuild and chunk checks
    /// follow.
    /// </summary>
    public void SliceByPlane(Vector3 worldNormal, Vector3 worldPoint) {
        Plane plane = new Plane(transform.InverseTransformDirection(worldNormal), transform.InverseTransformPoint(worldPoint));
        Vector3 blockPosition = new Vector3();
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                for (int z = 0; z < depth; z++) {
                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    if (blocks[index] > 0) {                        
                        blockPosition.x = x * blockSize;
                        blockPosition.y = y * blockSize;
                        blockPosition.z = z * blockSize;
                        if (plane.GetSide(blockPosition)) {
                            SetBlock(index, 0);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Removes blocks that lie on the positive side of every plane, i.e. inside their intersection;
    /// a block is kept as soon as one plane rejects it. Normals and points are paired by index, and
    /// the normals array sets the count.
    /// </summary>
    public void SliceByPlane(Vector3[] boundWorldNormals, Vector3[] boundWorldPoints) {
        int boundPointsLength = boundWorldNormals.Length;
        Plane[] boundPoints = new Plane[boundPointsLength];
        for (int i = 0; i < boundPointsLength; i++) {
            boundPoints[i] = new Plane(transform.InverseTransformDirection(boundWorldNormals[i]), transform.InverseTransformPoint(boundWorldPoints[i]));
        }
        Vector3 blockPosition = new Vector3();
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                for (int z = 0; z < depth; z++) {
                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    if (blocks[index] > 0) {                        
                        blockPosition.x = x * blockSize;
                        blockPosition.y = y * blockSize;
                        blockPosition.z = z * blockSize;
                        bool onPlanes = true;
                        for (int i = 0; i < boundPointsLength; i++) {
                            if (!boundPoints[i].GetSide(blockPosition)) {
                                onPlanes = false;
                                break;
                            }
                        }
                        if (onPlanes) {
                            SetBlock(index, 0);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Same as the overload above, with each plane taken from a VoxelSlicePlane's transform: its up
    /// vector as the normal and its position as the point.
    /// </summary>
    public void SliceByPlane(VoxelSlicePlane[] slicePlanes) {
        int slicePlanesLength = slicePlanes.Length;
        Plane[] boundPoints = new Plane[slicePlanesLength];
        for (int i = 0; i < slicePlanesLength; i++) {
            boundPoints[i] = new Plane(transform.InverseTransformDirection(slicePlanes[i].transform.up), transform.InverseTransformPoint(slicePlanes[i].transform.position));
        }
        Vector3 blockPosition = new Vector3();
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                for (int z = 0; z < depth; z++) {
                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    if (blocks[index] > 0) {
                        blockPosition.x = x * blockSize;
                        blockPosition.y = y * blockSize;
                        blockPosition.z = z * blockSize;
                        bool onPlanes = true;
                        for (int i = 0; i < slicePlanesLength; i++) {                            
                            if (!boundPoints[i].GetSide(blockPosition)) {
                                onPlanes = false;
                                break;
                            }
                        }
                        if (onPlanes) {
                            SetBlock(index, 0);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Shared result buffer for BlocksNearLine, grown in steps of 16 and never shrunk. Its contents
    /// are valid only up to the returned length and only until the next call on any instance.
    /// </summary>
    static int[] bnlReturnBlocks = null;
    /// <summary>
    /// Finds solid blocks whose centre is near the local-space segment from lineStart to lineEnd. A
    /// cheap test first rejects blocks whose squared distance to the segment midpoint is at least
    /// length² + maxDistance²; a 1-unit line with radius 0.2 keeps blocks within about 1.02 of the
    /// midpoint. Survivors go to JALVIRIOMath.DistancePointLineSqr, and the value it reports
    /// through t must be below maxDistance². With ignoreBlood, bloody blocks are skipped.
    /// </summary>
    public int[] BlocksNearLine(Vector3 lineStart, Vector3 lineEnd, float maxDistance, bool ignoreBlood, out int returnArrayLength) {
        if (bnlReturnBlocks == null || bnlReturnBlocks.Length == 0) {
            bnlReturnBlocks = new int[16];
        }
        int maxArrayLength = bnlReturnBlocks.Length;
        int currentArrayIndex = 0;
        float maxDistanceSqr = maxDistance * maxDistance;
        float ldx = lineEnd.x - lineStart.x;
        float ldy = lineEnd.y - lineStart.y;
        float ldz = lineEnd.z - lineStart.z;
        float lineDistanceSqr = (ldx * ldx) + (ldy * ldy) + (ldz * ldz);
        
        // ldx, ldy and ldz are reused: from here on they hold the segment midpoint, not the
        // direction.
        ldx = lineStart.x + ldx * 0.5f;
        ldy = lineStart.y + ldy * 0.5f;
        ldz = lineStart.z + ldz * 0.5f;
        float lineTestSqr = lineDistanceSqr + maxDistanceSqr;
        
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                for (int z = 0; z < depth; z++) {
                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    if (blocks[index] > 0) {
                        if (!ignoreBlood || (blockEffects[index] != VoxelEffect_Blood && blockEffects[index] != VoxelEffect_BloodBruise)) {
                            float cubeCentreX = ((float)x + 0.5f) * blockSize + xOffset;
                            float cubeCentreY = ((float)y + 0.5f) * blockSize + yOffset;
                            float cubeCentreZ = ((float)z + 0.5f) * blockSize + zOffset;
                            //first conduct very rough broad phase culling with cheap check
                            float dx = cubeCentreX - ldx;
                            float dy = cubeCentreY - ldy;
                            float dz = cubeCentreZ - ldz;
                            float lineCubeDistSqr = (dx * dx) + (dy * dy) + (dz * dz);
                            float t;
                            if (lineCubeDistSqr < lineTestSqr && JALVIRIOMath.DistancePointLineSqr(cubeCentreX, cubeCentreY, cubeCentreZ, lineStart, lineEnd, lineDistanceSqr, out t) && t < maxDistanceSqr) {
                                bnlReturnBlocks[currentArrayIndex] = index;
                                currentArrayIndex++;
                                // The array grows as soon as it becomes full, so there is always
                                // room for the next write.
                                if (currentArrayIndex == maxArrayLength) {
                                    maxArrayLength += 16;
                                    System.Array.Resize(ref bnlReturnBlocks, maxArrayLength);
                                }
                            }
                        }
                    }
                }
            }
        }
        returnArrayLength = currentArrayIndex;
        return bnlReturnBlocks;
    }
    /// <summary>
    /// Returns the solid blocks that lie on the positive side of all given planes, tested at each
    /// block's minimum corner including the offsets. The planes are used as given, so they must
    /// already be in local space, for example via InverseTransformPlanes.
    /// </summary>
    public int[] BlocksInsidePlanes(Vector3[] boundWorldNormals, Vector3[] boundWorldPoints) {
        int boundPointsLength = boundWorldNormals.Length;
        Plane[] boundPoints = new Plane[boundPointsLength];
        for (int i = 0; i < boundPointsLength; i++) {
            boundPoints[i] = new Plane(boundWorldNormals[i], boundWorldPoints[i]);
        }
        Vector3 blockPosition = new Vector3();
        List<int> returnIndices = new List<int>(16);
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                for (int z = 0; z < depth; z++) {
                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    if (blocks[index] > 0) {                        
                        blockPosition.x = x * blockSize + xOffset;
                        blockPosition.y = y * blockSize + yOffset;
                        blockPosition.z = z * blockSize + zOffset;
                        bool onPlanes = true;
                        for (int i = 0; i < boundPointsLength; i++) {
                            if (!boundPoints[i].GetSide(blockPosition)) {
                                onPlanes = false;
                                break;
                            }
                        }
                        if (onPlanes) {
                            returnIndices.Add(index);
                        }
                    }
                }
            }
        }
        return returnIndices.ToArray();
    }

    /// <summary>
    /// Returns the solid blocks whose minimum corner, mapped through boundsMatrix, lies inside
    /// bounds. The matrix must take local block positions into the space of the bounds.
    /// </summary>
    public int[] BlocksInsideBounds(Bounds bounds, Matrix4x4 boundsMatrix) {
        Vector3 blockPosition = new Vector3();
        List<int> returnIndices = new List<int>(16);
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                for (int z = 0; z < depth; z++) {
                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    if (blocks[index] > 0) {
                        blockPosition.x = x * blockSize + xOffset;
                        blockPosition.y = y * blockSize + yOffset;
                        blockPosition.z = z * blockSize + zOffset;                        
                        Vector3 boundPos = boundsMatrix.MultiplyPoint(blockPosition);
                        if (bounds.Contains(boundPos)) {
                            returnIndices.Add(index);
                        }
                    }
                }
            }
        }
        return returnIndices.ToArray();
    }

    /// <summary>
    /// Returns the solid blocks on the positive side of limitPlane whose minimum corner lies within
    /// damageDistance of checkPlane, on either side of it.
    /// </summary>
    public int[] BlocksNearPlane(Plane checkPlane, Plane limitPlane, float damageDistance) {
        Vector3 blockPosition = new Vector3();
        List<int> returnIndices = new List<int>(16);
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                for (int z = 0; z < depth; z++) {
                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    if (blocks[index] > 0) {
                        blockPosition.x = x * blockSize + xOffset;
                        blockPosition.y = y * blockSize + yOffset;
                        blockPosition.z = z * blockSize + zOffset;
                        if (limitPlane.GetSide(blockPosition)) {
                            float dist = checkPlane.GetDistanceToPoint(blockPosition);
                            if (Mathf.Abs(dist) <= damageDistance) {
                                returnIndices.Add(index);
                            }
                        }
                    }
                }
            }
        }

        return returnIndices.ToArray();
    }
    /// <summary>
    /// Treats the four points as a quad split into triangles (0, 3, 1) and (2, 3, 0). It returns
    /// the solid blocks whose centre lies within sqrt(damageDistanceSqr) of either triangle. The
    /// points must already be in local space.
    /// </summary>
    public int[] BlocksNearTriangles(Vector3[] quadTrianglePoints, float damageDistanceSqr) {
        Vector3[] TriA = new Vector3[] { quadTrianglePoints[0], quadTrianglePoints[3], quadTrianglePoints[1] };
        Vector3[] TriB = new Vector3[] { quadTrianglePoints[2], quadTrianglePoints[3], quadTrianglePoints[0] };

        Vector3 blockPosition = new Vector3();
        List<int> returnIndices = new List<int>(16);
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                for (int z = 0; z < depth; z++) {
                    int index = (x * heightTimesDepth) + (y * depth) + z;
                    if (blocks[index] > 0) {
                        blockPosition.x = x * blockSize + xOffset + halfBlock.x;
                        blockPosition.y = y * blockSize + yOffset + halfBlock.y;
                        blockPosition.z = z * blockSize + zOffset + halfBlock.z;
                        if ((Vector3.SqrMagnitude(ClosesPointOnTriangle(TriA, blockPosition) - blockPosition) <= damageDistanceSqr) || (Vector3.SqrMagnitude(ClosesPointOnTriangle(TriB, blockPosition) - blockPosition) <= damageDistanceSqr)) {
                            returnIndices.Add(index);
                        }
                    }
                }
            }
        }

        return returnIndices.ToArray();
    }
    /// <summary>
    /// Converts paired normals and points into this object's local space in place. The points array
    /// must be at least as long as the normals array.
    /// </summary>
    public void InverseTransformPlanes(ref Vector3[] planeWorldNormals, ref Vector3[] planeWorldPoints) {
        int planeWorldNormalsLength = planeWorldNormals.Length;
        for (int i = 0; i < planeWorldNormalsLength; i++) {
            planeWorldNormals[i] = transform.InverseTransformDirection(planeWorldNormals[i]);
            planeWorldPoints[i] = transform.InverseTransformPoint(planeWorldPoints[i]);
        }
    }
    /// <summary>
    /// Resolves one weapon contact and returns whether any block was hit. It gathers the blocks
    /// near the weapon's swept segment (point-line mode) or quad (triangle mode), orders them from
    /// the entry side, removes or bruises them in DoDamageToBlocks, then reports the hit to weapon,
    /// bullet and enemy. On a client, hits the local player did not cause are ignored.
    /// </summary>
    public bool WeaponHit(VoxelWeapon weapon) {
        // doDamage is true for weapons without a parent weapon or ones last held by a player.
        // doNetworking marks hits owned by this peer: a weapon last held by this player, or a
        // bullet that is not visual-only.
        bool doDamage = !weapon.parentWeapon || weapon.parentWeapon.wasLastHeldByPlayer;
        bool doNetworking = (weapon.parentWeapon && weapon.parentWeapon.wasLastHeldByThisPlayer) || (weapon.bullet && !weapon.bullet.IsVisualOnly());
        if (NetworkManager.IsMultiplayerAndNotHost && !doNetworking) {
            return false;
        }

        // && binds tighter than ||, so the flag is also cleared whenever this intact body part's
        // enemy likes the player, whatever the first group says.
        bool dontKillIfEnemyLikesPlayer = !doDamage && !CheatsManager.EnemiesKillEachother;
        if (dontKillIfEnemyLikesPlayer && (weapon.parentWeapon && weapon.parentWeapon.characterHolding != null && weapon.parentWeapon.characterHolding.GetEnemy().LikesPlayer()) || (bodyPart && !bodyPart.severed && bodyPart.enemy && bodyPart.enemy.LikesPlayer())) {
            dontKillIfEnemyLikesPlayer = false;
        }
        bool hadHit = false;
        bool hadKillShot = false;

        Vector3 previousPos;        
        int hitBlock = 0;
        if (weapon.usePointLineTest) {

            Vector3 weaponPosition = weapon.CurrentPosition;
            previousPos = weapon.PreviousPosition;

            Vector3 hitDifference = (weaponPosition - weapon.PreviousPosition);
            Vector3 hitDirection = hitDifference.normalized;

            // The segment is lengthened by damageRadius at both ends before going into local
            // space, so blocks just before the start or just past the end are still found.
            Vector3 pointA = transform.InverseTransformPoint(weaponPosition + (hitDirection * weapon.damageRadius));
            Vector3 pointB = transform.InverseTransformPoint(weapon.PreviousPosition - (hitDirection * weapon.damageRadius));
            Debug.DrawLine(weaponPosition, Vector3.zero, Color.green, Ep);
            Debug.DrawLine(weaponPosition, previousPos, Color.cyan, Ep);
            Debug.DrawLine(transform.TransformPoint(pointA), transform.TransformPoint(pointB), Color.yellow, Ep);
            int numHitBlocks = 0;
            int[] hitBlocks = BlocksNearLine(pointB, pointA, weapon.damageRadius, false, out numHitBlocks);
            if (numHitBlocks > 0) {
                hitBlock = hitBlocks[0];
                Vector3 localHitDirection = transform.InverseTransformDirection(hitDirection);

                // Plane through the start point, facing the travel direction. The sort key is each
                // block's signed distance from this plane, so blocks are damaged in the order the
                // weapon reaches them.
                Plane planeInit = new Plane(localHitDirection, pointB);
                SortBlocksByDistance(ref hitBlocks, numHitBlocks, localHitDirection, planeInit.distance);

                int numBrainRemoved;
                DoDamageToBlocks(ref hitBlocks, numHitBlocks, weapon, dontKillIfEnemyLikesPlayer, out numBrainRemoved);

                hadHit = true;
                // A kill shot needs at least one brain block removed, on an intact body part whose
                // enemy does not survive brain damage.
                if (bodyPart && !bodyPart.severed && bodyPart.enemy && !bodyPart.enemy.survivesBrainDamage) {
                    hadKillShot = (numBrainRemoved > 0);
                }
            }
        } else {
            Vector3[] planeTestPoints = weapon.TriangleTestPoints();
            // previousPos becomes the midpoint of the first two test points; it serves as the hit
            // origin for the weapon's Hit call.
            previousPos = planeTestPoints[0] * 0.5f + planeTestPoints[1] * 0.5f;

            for (int i = 0; i < 4; i++) {
                planeTestPoints[i] = transform.InverseTransformPoint(planeTestPoints[i]);
            }
            // Block centres are tested with the damage radius widened by half a block diagonal.
            // For radius 0.1 and blockSize 0.1 the threshold is 0.01 + 0.0075 = 0.0175.
            int[] hitBlocks = BlocksNearTriangles(planeTestPoints, weapon.damageRadius * weapon.damageRadius + halfBlockSizeSqr);
            int numHitBlocks = hitBlocks.Length;
            if (numHitBlocks > 0) {
                // Triangle hits are ordered by distance from the first test point, measured from
                // each block's minimum corner.
                SortBlocksByDistance(ref hitBlocks, planeTestPoints[0]);
            }

            if (numHitBlocks > 0) {
                hitBlock = hitBlocks[0];
                int numBrainRemoved;
                DoDamageToBlocks(ref hitBlocks, numHitBlocks, weapon, dontKillIfEnemyLikesPlayer, out numBrainRemoved);
                hadHit = true;
                if (bodyPart && !bodyPart.severed && bodyPart.enemy && !bodyPart.enemy.survivesBrainDamage) {
                    hadKillShot = (numBrainRemoved > 0);
                }
            }
        }
        // A weapon held by an enemy whose killShotOnEnemy is this enemy always counts as a hit and
        // a kill shot, even when it deals no damage.
        if (!doDamage && bodyPart != null && weapon && weapon.parentWeapon && weapon.parentWeapon.characterHolding != null && weapon.parentWeapon.characterHolding.GetEnemy().killShotOnEnemy == bodyPart.enemy) {
            hadHit = true;
            hadKillShot = true;
        }

        WeaponBase parentTrueWeapon = weapon.parentWeapon;
        // Bullets stand in for their parent weapon. They are told about the hit, and alwaysDamages
        // bullets deal a flat 100000 at the hit block.
        if (!parentTrueWeapon && weapon.bullet && !weapon.bullet.IsVisualOnly()) {            
            parentTrueWeapon = weapon.bullet.parentWeapon;
            if (hadHit) {
                weapon.bullet.HitEnemy();
            }
            if (weapon.alwaysDamages && bodyPart && bodyPart.enemy) {
                Vector3 newKillHitPosition = new Vector3();
                // The hit block's index is decoded with y, z and w holding the grid x, y and z.
                // Index 345 in a 10 x 10 x 10 grid gives 3, 4, 5; the block centre is then taken
                // to world space.
                int x = hitBlock;
                int y = (int)(x / (float)(height * depth));
                int z = (int)((x - ((float)y * (float)height * (float)depth)) / depth);
                int w = x - (y * height * depth) - (z * depth);

                newKillHitPosition.x = ((float)y + 0.5f) * blockSize + xOffset;
                newKillHitPosition.y = ((float)z + 0.5f) * blockSize + yOffset;
                newKillHitPosition.z = ((float)w + 0.5f) * blockSize + zOffset;
                newKillHitPosition = transform.localToWorldMatrix.MultiplyPoint3x4(newKillHitPosition);
                bodyPart.enemy.Damage(100000f, newKillHitPosition, JALVIRIOMath.Vector3Zero, null);//weaponHoldingEnemy = null for biohazard cube and laser, genuine death
            }
            // Knockback strength is random between the bullet's min and max, applied along its
            // travel direction from a point 2.5 units behind the bullet.
            if (hadHit && bodyPart && !bodyPart.severed && bodyPart.enemy && weapon.bullet.knockbackForceMax > 0) {
                Vector3 direction = weapon.bullet.velocity.normalized;
                bodyPart.enemy.Knockdown(UnityEngine.Random.Range(weapon.bullet.knockbackForceMin, weapon.bullet.knockbackForceMax) * direction, weapon.bullet.transform.position - direction * 2.5f, true);//true because seems more powerful
            }
        }
        if (hadHit) {
            if (weapon && parentTrueWeapon) {
                if (bodyPart != null) {
                    Vector3 newHitPosition = new Vector3();

                    int x = hitBlock;
                    int y = (int)(x / (float)(height * depth));
                    int z = (int)((x - ((float)y * (float)height * (float)depth)) / depth);
                    int w = x - (y * height * depth) - (z * depth);
                    newHitPosition.x = ((float)y + 0.5f) * blockSize + xOffset;
                    newHitPosition.y = ((float)z + 0.5f) * blockSize + yOffset;
                    newHitPosition.z = ((float)w + 0.5f) * blockSize + zOffset;
                    newHitPosition = transform.localToWorldMatrix.MultiplyPoint3x4(newHitPosition);
                    Vector3 appliedForce = new Vector3();
                    // Damage is passed to Hit only when the weapon may deal damage and the
                    // like-the-player exception does not apply.
                    parentTrueWeapon.Hit(bodyPart, newHitPosition, appliedForce, (previousPos - newHitPosition).normalized, previousPos, doDamage && !dontKillIfEnemyLikesPlayer);

                    // While the player is raging, a hit that leaves the enemy dead or dying kills
                    // it (through the client call when not host) and blows this part into chunks
                    // with force 300 to 600 and a random size factor between 1 and 2.
                    if (doNetworking && CharacterManager.player.raging && !bodyPart.severed && bodyPart.enemy && bodyPart.enemy.IsDeadOrWillDie()) {
                        if (bodyPart && bodyPart.enemy) {
                            if (NetworkManager.IsSinglePlayerOrHost) {
                                bodyPart.enemy.Kill();
                            } else {
                                bodyPart.enemy.KillByClient();
                            }
                        }
                        ExplodeIntoChunks(300f, 600f, previousPos, false, false, UnityEngine.Random.Range(1f, 2f));
                        hadKillShot = true;
                    } else if (hadKillShot && !bodyPart.enemy.IsDeadOrWillDie()) {
                        bodyPart.enemy.Damage(100000f, newHitPosition, JALVIRIOMath.Vector3Zero, parentTrueWeapon.wasLastHeldByThisPlayer ? EntityManager.MainPlayer : (IEnemyTarget)(parentTrueWeapon.characterHolding));
                    }

                    // A weapon with no force left after the hit is notified through HitSomething.
                    if (weapon.HitForce <= 0) {
                        parentTrueWeapon.HitSomething();
                    }
                }
            }
        }

        // A standalone damage amount is applied on top of everything else, at the centre of the
        // first hit block.
        if (hadHit && weapon.standaloneDamageAmount > 0f && bodyPart && bodyPart.enemy) {
            Vector3 newKillHitPosition = new Vector3();
            int x = hitBlock;
            int y = (int)(x / (float)(height * depth));
            int z = (int)((x - ((float)y * (float)height * (float)depth)) / depth);
            int w = x - (y * height * depth) - (z * depth);            
            newKillHitPosition.x = ((float)y + 0.5f) * blockSize + xOffset;
            newKillHitPosition.y = ((float)z + 0.5f) * blockSize + yOffset;
            newKillHitPosition.z = ((float)w + 0.5f) * blockSize + zOffset;
            newKillHitPosition = transform.localToWorldMatrix.MultiplyPoint3x4(newKillHitPosition);
            bodyPart.enemy.Damage(weapon.standaloneDamageAmount, newKillHitPosition, JALVIRIOMath.Vector3Zero, null);//weaponHoldingEnemy = null for biohazard cube and laser, genuine death
        }
        return hadHit;
    }
    /// <summary>
    /// Knocks the extra objects off exactly once across peers. Single player does it directly. In
    /// multiplayer the host does it and broadcasts flag 0, while a client asks the host with flag
    /// 1. A multiplayer object without extra instances is only marked as separated.
    /// </summary>
    public void SeparateExtraObjects() {
        if (NetworkManager.IsSinglePlayer) {
            DoSeparateExtraObjects(0);
        } else if (extraObjectInstances != null) {
            if (NetworkManager.IsMultiplayerAndHost) {
                DoSeparateExtraObjects(0);
                NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, RFC_SeparateExtraObjects, (byte)0);
            } else {
                NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, RFC_SeparateExtraObjects, (byte)1);
            }
        } else {
            hasSeparatedExtraObjects = true;
        }
    }
    /// <summary>
    /// Remote handler for RFC_SeparateExtraObjects and the local worker. hasSeparatedExtraObjects
    /// makes repeats do nothing. A host receiving a client request (flag 1) relays it to the other
    /// peers as flag 0 before acting.
    /// </summary>
    [RFC(RFC_SeparateExtraObjects)]
    void DoSeparateExtraObjects(byte fromClient = 0) {
        if (!hasSeparatedExtraObjects) {
            if (NetworkManager.IsMultiplayerAndHost && fromClient == 1) {
                NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, RFC_SeparateExtraObjects, (byte)0);
            }
            hasSeparatedExtraObjects = true;
            if (extraObjectInstances != null) {
                int extraObjectsCount = extraObjectInstances.Count;
                for (int i = 0; i < extraObjectsCount; i++) {
                    GameObject extraObject = extraObjectInstances[i];
                    if (extraObject) {
                        // The two lists are paired by index, which holds because Init adds one
                        // instance per extraObjects entry in the same order. Voxel extras and
                        // extras without removeOnHit stay attached.
                        if (!extraObjects[i].extraEnemyObject.isVoxelObject) {
                            if (extraObjects[i].extraEnemyObject.removeOnHit) {
                                Collider[] eoColl = extraObject.GetComponentsInChildren<Collider>();
                                int eoCollLength = eoColl.Length;
                                for (int j = 0; j < eoCollLength; j++) {
                                    eoColl[j].enabled = true;
                                }
                                Rigidbody[] eoR = extraObject.GetComponentsInChildren<Rigidbody>();
                                int eoRLength = eoR.Length;
                                for (int j = 0; j < eoRLength; j++) {
                                    eoR[j].isKinematic = false;
                                    if (NetworkManager.IsMultiplayer) {
                                        var eoJALVIRIOSync = eoR[j].GetComponent<JALVIRIOSyncRigidbody>();
                                        if (eoJALVIRIOSync) {
                                            eoJALVIRIOSync.isActive = true;
                                        }
                                    }
                                }
                                extraObject.transform.parent = null;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Shows the shock effect locally for shockTime seconds and, unless sync is false, in
    /// multiplayer on the other peers too.
    /// </summary>
    public void Shock(float shockTime = 2.3f, bool sync = true) {
        DoShock(shockTime);
        if (sync && NetworkManager.IsMultiplayer) {
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, RFC_Shock, shockTime);
        }
    }
    /// <summary>
    /// Remote handler for RFC_Shock. It spawns a child object at this object's origin that carries
    /// a DrawSkeleton with the given lifetime.
    /// </summary>
    [RFC(RFC_Shock)]
    void DoShock(float shockTime) {
        GameObject shockObject = new GameObject();
        shockObject.transform.parent = transform;
        shockObject.transform.localPosition = Vector3.zero;
        shockObject.transform.localRotation = Quaternion.identity;
        DrawSkeleton drawSkeleton = shockObject.AddComponent<DrawSkeleton>();
        drawSkeleton.lifetime = shockTime;
    }
    /// <summary>
    /// Spends the weapon's HitForce along the sorted blocks. Each block costs its strength minus
    /// its effect's reduction, and a block is removed when the remaining force covers that cost.
    /// Example with force 3, not raging, no effects: flesh (1) is removed, leaving 2; flesh is
    /// removed, leaving 1; bone (4) stays, and force 1 - 4 is clamped to 0. Afterwards further
    /// blocks are only bruised.
    /// </summary>
    private void DoDamageToBlocks(ref int[] hitBlocks, int numHitBlocks, VoxelWeapon weapon, bool superficialOnly, out int numBrainRemoved) {
        bool noMoreHitForce = false;
        int skinBlocksFound = 0;
        numBrainRemoved = 0;

        bool canCutHair = weapon.CanCutHair;
        //dead parts are better to dismember - that is, they aren't attached to a living mind/body
        //living parts can have their skeletons chopped but then the root skeleton will be broken -- saves CPU 50%'ish
        bool deadMakesBonesBreakable = !bodyPart || (bodyPart.enemy && (bodyPart.enemy.IsDeadOrWillDie() || !bodyPart.enemy.bonesCantBreakWhileAlive));
        int baseBlocksLength = baseBlocks.Length;
        // Raging cuts costs to a fifth unless the hit is superficial, so bone then costs 0.8.
        float rageMod = superficialOnly || !EntityManager.MainPlayer.raging ? 1f : 0.2f;
        // Clients flag the change so DoLateUpdate reports the new blocks to the host.
        if (NetworkManager.IsMultiplayerAndNotHost) {
            clientChangedBlocksThisFrame = true;
        }
        for (int i = 0; i < numHitBlocks; i++) {
            int hitBlockIndex = hitBlocks[i];
            byte hitBlockType = this.blocks[hitBlockIndex];
            byte hitBlockEffect = this.blockEffects[hitBlockIndex];
            float forceToApply = VoxelStrengths[hitBlockType] - VoxelEffectSubtractStrengths[hitBlockEffect];
            float removeHitForce = forceToApply * rageMod;

            // Hair is only removable by weapons that can cut hair.
            bool mayRemove = hitBlockType != VoxelType_Hair || (hitBlockType == VoxelType_Hair && canCutHair);
            // Superficial hits never remove bone, brain or base blocks, and they cost twice as
            // much force.
            if (superficialOnly) {
                if (mayRemove) {
                    mayRemove = hitBlockType != VoxelType_Bone && hitBlockType != VoxelType_Brain;
                    if (mayRemove) {
                        for (int ib = 0; ib < baseBlocksLength; ib++) {
                            if (baseBlocks[ib] == hitBlockIndex) {
                                mayRemove = false;
                                break;
                            }
                        }
                    }
                }
                removeHitForce *= 2f;
            }

            if (mayRemove) {
                if (IsDead) {
                    // Dead parts scale the cost by the weapon's HitForceDeadMod.
                    removeHitForce *= weapon.HitForceDeadMod;
                }
                // While bones are unbreakable, bone blocks and base blocks are protected even on
                // non-superficial hits.
                if (!deadMakesBonesBreakable) {//don't need to check for !alive, this is covered
                    mayRemove = hitBlockType != VoxelType_Bone;
                    if (mayRemove) {
                        for (int ib = 0; ib < baseBlocksLength; ib++) {
                            if (baseBlocks[ib] == hitBlockIndex) {
                                mayRemove = false;
                                break;
                            }
                        }
                    }
                }

                if (mayRemove) {
                    // noMoreHitForce stops removals once the force has run out, even if a later
                    // block would cost nothing.
                    if (!noMoreHitForce && weapon.HitForce >= removeHitForce) {
                        SetBlock(hitBlocks[i], 0);
                        if (!hasSeparatedExtraObjects) {
                            SeparateExtraObjects();
                        }
                        if (hitBlockType == VoxelType_Brain) {
                            numBrainRemoved++;
                        }
                    } else {
                        // A skin block that resists gains a bruise, or blood-and-bruise if it was
                        // already bloody, and is counted toward the six-skin stop.
                        if (hitBlockType == VoxelType_Skin) {
                            if (hitBlockEffect != VoxelEffect_BloodBruise && hitBlockEffect != VoxelEffect_Bruise) {
                                if (hitBlockEffect == VoxelEffect_Blood) {
                                    SetBlockEffect(hitBlockIndex, VoxelEffect_BloodBruise);
                                } else {
                                    SetBlockEffect(hitBlockIndex, VoxelEffect_Bruise);
                                }
                            }
                            skinBlocksFound++;
                        }
                    }
                }
            }
            // The cost is subtracted whether or not the block was removable, so protected blocks
            // still absorb force.
            weapon.HitForce -= removeHitForce;

            // Once the force is spent, later blocks can still be bruised. The loop stops when the
            // sixth resisting skin block has been counted.
            if (weapon.HitForce <= 0) {
                weapon.HitForce = 0f;
                noMoreHitForce = true;
                if (skinBlocksFound == 6) {
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Orders blocks by squared distance from fromPoint, measured at each block's minimum corner
    /// without the offsets. The sort runs in place on the array's full length, which must be at
    /// least 1.
    /// </summary>
    public void SortBlocksByDistance(ref int[] blocksToSort, Vector3 fromPoint) {
        Vector3 blockPosition = new Vector3();
        int sortingBlocksLength = blocksToSort.Length;
        float[] sqrMagnitudes = new float[sortingBlocksLength];
        for (int i = 0; i < sortingBlocksLength; i++) {
            int hitBlockIndex = blocksToSort[i];
            int x = (int)(hitBlockIndex / (float)(heightTimesDepth));
            int y = (int)((hitBlockIndex - ((float)x * (float)heightTimesDepth)) / depth);
            int z = hitBlockIndex - (x * heightTimesDepth) - (y * depth);
            blockPosition.x = x * blockSize;
            blockPosition.y = y * blockSize;
            blockPosition.z = z * blockSize;
            sqrMagnitudes[i] = Vector3.SqrMagnitude(blockPosition - fromPoint);
        }
        QuicksortBlocks(ref blocksToSort, ref sqrMagnitudes, 0, sortingBlocksLength - 1);
    }

    /// <summary>
    /// Orders the first arrayLength blocks by signed distance from the plane n·p + d = 0. The plane
    /// is measured at each block's minimum corner without the offsets, so smaller keys come first
    /// along the normal.
    /// </summary>
    public void SortBlocksByDistance(ref int[] blocksToSort, int arrayLength, Vector3 comparePlaneNormal, float comparePlaneDistance) {
        Vector3 blockPosition = new Vector3();
        int sortingBlocksLength = arrayLength;
        float[] sqrMagnitudes = new float[sortingBlocksLength];
        for (int i = 0; i < sortingBlocksLength; i++) {
            int hitBlockIndex = blocksToSort[i];
            int x = (int)(hitBlockIndex / (float)(heightTimesDepth));
            int y = (int)((hitBlockIndex - ((float)x * (float)heightTimesDepth)) / depth);
            int z = hitBlockIndex - (x * heightTimesDepth) - (y * depth);
            blockPosition.x = x * blockSize;
            blockPosition.y = y * blockSize;
            blockPosition.z = z * blockSize;
            sqrMagnitudes[i] = comparePlaneNormal.x * blockPosition.x + comparePlaneNormal.y * blockPosition.y + comparePlaneNormal.z * blockPosition.z + comparePlaneDistance;
        }
        QuicksortBlocks(ref blocksToSort, ref sqrMagnitudes, 0, sortingBlocksLength - 1);
    }
    /// <summary>
    /// In-place quicksort of the block indices by their keys, ascending, swapping both arrays
    /// together. The pivot is the middle element. left and right are inclusive and must describe at
    /// least one element; callers check the count first.
    /// </summary>
    public static void QuicksortBlocks(ref int[] blocksToSort, ref float[] sqrMagnitudes, int left, int right) {
        int i = left;
        int k = right;
        int middle = left + ((right - left) >> 1);
        float middleVal = sqrMagnitudes[middle];
        while (i <= k) {
            while (sqrMagnitudes[i] < middleVal) { i++; }
            while (sqrMagnitudes[k] > middleVal) { k--; }
            if (i <= k) {
                int tempInt = blocksToSort[i];
                blocksToSort[i] = blocksToSort[k];
                blocksToSort[k] = tempInt;
                float tempFloat = sqrMagnitudes[i];
                sqrMagnitudes[i] = sqrMagnitudes[k];
                sqrMagnitudes[k] = tempFloat;
                i++;
                k--;
            }
        }
        if (left < k) {
            QuicksortBlocks(ref blocksToSort, ref sqrMagnitudes, left, k);
        }
        if (i < right) {
            QuicksortBlocks(ref blocksToSort, ref sqrMagnitudes, i, right);
        }
    }
    /// <summary>
    /// Creates a new VoxelObject holding only the given block indices, copied with their effects
    /// into grids of the same size. It copies the renderer material, body part (marked severed) and
    /// ragdoll, and either no connections or this object's connection array. The new object then
    /// becomes a free physics body at this object's pose. Returns its transform even if SetBlocks
    /// destroyed it.
    /// </summary>
    private Transform SplitChunkIntoNewObject(int[] chunkIndices, int numChunkIndices, byte[] copyBlocks = null, bool copyConnections = false) {        
        // These clear this object's own flags, so a later Init or PrepareVoxelObject on it skips
        // mesh reading and InitBlocks.
        useParentsMesh = false;
        initBlocks = false;
        // AddComponent runs the new component's OnEnable at once. With InEnemyCreator raised (and
        // CreatingFromRagdoll clear) it skips Init, so sizes and connections can be set first.
        InEnemyCreator = true;
        GameObject newObj = new GameObject();
        newObj.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
        if (thisMeshRenderer == null || thisMeshRenderer.sharedMaterial == null) {
            Debug.LogError("thisMeshRenderer.sharedMaterial == null in SplitChunkIntoNewObject for " + name);
        } else {
            // The renderer is added before the VoxelObject so that PrepareVoxelObjectForMesh in
            // Init finds the material.
            MeshRenderer newMeshRenderer = newObj.AddComponent<MeshRenderer>();
            newMeshRenderer.sharedMaterial = thisMeshRenderer.sharedMaterial;
        }

        VoxelObject newVO = newObj.AddComponent<VoxelObject>();
        newVO.width = width;
        newVO.height = height;
        newVO.depth = depth;
        newVO.internalStructure = internalStructure;

        newVO.ragdoll = ragdoll;
        if (bodyPart) {
            newVO.bodyPart = newObj.AddComponent<Bodypart>();
            newVO.bodyPart.CopyFrom(bodyPart);
            newVO.bodyPart.Severing();
        }

        if (!copyConnections) {
            newVO.connectedTransforms = new ConnectedTransform[0];
        } else {
            // Arrays are reference types, so with copyConnections both objects share one
            // ConnectedTransform array, and disconnected flags set by either are seen by both.
            newVO.connectedTransforms = connectedTransforms;
        }
        newVO.baseBlocks = new int[0];
        InEnemyCreator = false;

        // Blocks outside the chunk stay 0, so the new object has the same dimensions but is solid
        // only where the chunk was.
        byte[] newBlocks = new byte[blocks.Length];
        byte[] newBlockEffects = new byte[blocks.Length];
        int newNumActiveBlocks = 0;
        for (int i = 0; i < numChunkIndices; i++) {
            int ci = chunkIndices[i];
            byte copyFromBlock = blocks[ci];
            newBlocks[ci] = copyFromBlock;
            newBlockEffects[ci] = blockEffects[ci];
            if (copyFromBlock != 0) {
                newNumActiveBlocks++;
            }
        }
        newVO.useParentsMesh = true;
        if (baseMesh == null) {
            Debug.Log("baseMesh is null");
        }
        newVO.baseMesh = baseMesh;
        // Init reads the same baseMesh, so the new grid lines up with this one. SetBlocks then
        // replaces whatever InitBlocks filled in.
        newVO.Init();
        if (newVO.SetBlocks(newBlocks)) {
            newVO.SetBlockEffects(newBlockEffects);
            newVO.DisconnectAndAddPhysics();

            // The new GameObject starts at the world origin, so it is moved onto this object's
            // pose.
            newObj.transform.position = transform.position;
            newObj.transform.rotation = transform.rotation;
        }
        newVO.Recreate = true;
        return newObj.transform;
    }
    public bool lockToParent = true;//lockToParent is overriden because SplitChunkIntoNewObject is called so early
    /// <summary>
    /// Turns an attached object into a free rigid body. It removes its joint immediately rather
    /// than at the end of the frame, builds a pending mesh right away (never using a shared mesh),
    /// unparents the object, and starts physics via AddPhysics with interpolation on the free-chunk
    /// layer.
    /// </summary>
    public void DisconnectAndAddPhysics() {
        lockToParent = false;
        Joint eJ = GetComponent<Joint>();
        if (eJ) {
            DestroyImmediate(eJ);
        }

        if (recreate) {
            // For original objects, a body part that dies on sever kills its enemy at this point.
            if (originalVoxelObject && bodyPart.dieOnSever && bodyPart.enemy) {
                bodyPart.enemy.Kill();
            }
            RunCreateMesh(true);
            recreate = false;
        }
        transform.parent = null;
        AddPhysics();
        thisRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
    }
    /// <summary>
    /// Editor context-menu shortcuts for SeparateConnection with a fixed index.
    /// </summary>
    [ContextMenu ("Separate Connection 0")]
    void SeparateConnection0() {
        SeparateConnection(0);
    }
    [ContextMenu ("Separate Connection 1")]
    void SeparateConnection1() {
        SeparateConnection(1);
    }
    [ContextMenu ("Separate Connection 2")]
    void SeparateConnection2() {
        SeparateConnection(2);
    }
    [ContextMenu ("Separate Connection 3")]
    void SeparateConnection3() {
        SeparateConnection(3);
    }
    /// <summary>
    /// Removes every base block of the given connection, which the next chunk check sees as that
    /// connection losing its anchors. Out-of-range indices are ignored.
    /// </summary>
    void SeparateConnection(int index) {
        if (connectedTransforms.Length > index) {
            for (int i = 0; i < connectedTransforms[index].baseBlocks.Length; i++) {
                SetBlock(connectedTransforms[index].baseBlocks[i], 0);
            }
        }
    }
    /// <summary>
    /// Frees the rigidbody but keeps it kinematic until the next physics step, where
    /// SetNotKinematic releases it. The explosion parameters are read from the static fields now,
    /// so only chunks split during DoExplodeIntoChunks get a push.
    /// </summary>
    public void AddPhysics() {
        lockToParent = false;
        if (thisRigidbody == null) {
            thisRigidbody = GetComponent<Rigidbody>();
        }
        thisRigidbody.constraints = RigidbodyConstraints.None;
        thisRigidbody.isKinematic = true;
        thisRigidbody.useGravity = true;
        StartCoroutine(SetNotKinematic(UnityEngine.Random.Range(ExplosionForceMin, ExplosionForceMax), ExplosionPosition, ExplosionRadius, ExplosionUpwardsModifier));        
    }
    /// <summary>
    /// After one fixed step, unless the object was stuck meanwhile, the body becomes dynamic. A
    /// positive force is scaled between full and 20% by a squared random value: r = 0.5 gives r² =
    /// 0.25 and 0.8 of the force.
    /// </summary>
    IEnumerator SetNotKinematic(float explosionForce, Vector3 explosionPosition, float explosionRadius, float explosionUpwardsModifier) {
        yield return new WaitForFixedUpdate();
        if (!stuck && thisRigidbody != null) {
            thisRigidbody.isKinematic = false;
            if (explosionForce > 0f) {                
                float rVal = UnityEngine.Random.value;
                float force = Mathf.LerpUnclamped(explosionForce, explosionForce * 0.2f, rVal * rVal);
                thisRigidbody.AddExplosionForce(force, explosionPosition, explosionRadius, explosionUpwardsModifier);
            }
        }
    }
    /// <summary>
    /// Moves this object, and any voxel extra objects, to the ignore-others layer after time
    /// seconds of scaled frame time.
    /// </summary>
    public void IgnoreOthers(float time) {
        StartCoroutine(IgnoreOthersRoutine(time));
    }
    IEnumerator IgnoreOthersRoutine(float time) {
        while (time > 0f) {
            time -= Time.deltaTime;
            yield return null;
        }
        gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
        if (extraObjectInstances != null) {

            int extraObjectsCount = extraObjectInstances.Count;
            for (int i = 0; i < extraObjectsCount; i++) {
                if (extraObjectInstances[i]) {
                    var eoVO = extraObjectInstances[i].GetComponent<VoxelObject>();
                    if (eoVO) {
                        eoVO.gameObject.layer = LayerManager.VoxelObjectIgnoreOthersLayer;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Copies every mesh channel from one mesh to the other and assigns voxelMesh (not the to
    /// argument) to the filter and collider. It is only called with to == voxelMesh.
    /// </summary>
    void CopyVoxelMesh(Mesh from, Mesh to) {
        int oldVertexCount = from.vertexCount;
        to.Clear(false);
        to.MarkDynamic();
        to.vertices = from.vertices;
        to.normals = from.normals;
        to.colors = from.colors;
        to.tangents = from.tangents;
        to.uv = from.uv;
        to.uv2 = from.uv2;
        to.triangles = from.triangles;
        thisMeshFilter.sharedMesh = voxelMesh;
        if (thisMeshCollider) {
            thisMeshCollider.sharedMesh = voxelMesh;
            thisMeshCollider.convex = false;
            thisMeshCollider.convex = true;
        }
    }

    /// <summary>
    /// Returns the point of the triangle nearest sourcePosition. The point is written as
    /// triangle[0] + s*edge0 + t*edge1, and the unconstrained minimiser s, t is found from dot
    /// products.
    /// </summary>
    Vector3 ClosesPointOnTriangle(Vector3[] triangle, Vector3 sourcePosition) {
        float edge0x = triangle[1].x - triangle[0].x;
        float edge0y = triangle[1].y - triangle[0].y;
        float edge0z = triangle[1].z - triangle[0].z;
        float edge1x = triangle[2].x - triangle[0].x;
        float edge1y = triangle[2].y - triangle[0].y;
        float edge1z = triangle[2].z - triangle[0].z;
        float v0x = triangle[0].x - sourcePosition.x;
        float v0y = triangle[0].y - sourcePosition.y;
        float v0z = triangle[0].z - sourcePosition.z;
        
        float a = edge0x * edge0x + edge0y * edge0y + edge0z * edge0z;
        float b = edge0x * edge1x + edge0y * edge1y + edge0z * edge1z;
        float c = edge1x * edge1x + edge1y * edge1y + edge1z * edge1z;
        float d = edge0x * v0x + edge0y * v0y + edge0z * v0z;
        float e = edge1x * v0x + edge1y * v0y + edge1z * v0z;

        float det = a * c - b * b;
        float s = b * e - c * d;
        float t = b * d - a * e;

        // Region choice: when s, t and s + t stay within range, the scaled s and t are the
        // interior solution. Otherwise the signs pick the nearest edge or vertex, and the
        // parameter along it is clamped to 0..1.
        if (s + t < det) {
            if (s < 0.0f) {
                if (t < 0.0f) {
                    if (d < 0.0f) {
                        s = Mathf.Clamp01(-d / a);
                        t = 0.0f;
                    } else {
                        s = 0.0f;
                        t = Mathf.Clamp01(-e / c);
                    }
                } else {
                    s = 0.0f;
                    t = Mathf.Clamp01(-e / c);
                }
            } else if (t < 0.0f) {
                s = Mathf.Clamp01(-d / a);
                t = 0.0f;
            } else {
                float invDet = 1.0f / det;
                s *= invDet;
                t *= invDet;
            }
        } else {
            if (s < 0.0f) {
                float tmp0 = b + d;
                float tmp1 = c + e;
                if (tmp1 > tmp0) {
                    float numer = tmp1 - tmp0;
                    float denom = a - 2 * b + c;
                    s = Mathf.Clamp01(numer / denom);
                    t = 1 - s;
                } else {
                    t = Mathf.Clamp01(-e / c);
                    s = 0.0f;
                }
            } else if (t < 0.0f) {
                if ((a + d) > (b + e)) {
                    float numer = c + e - b - d;
                    float denom = a - 2 * b + c;
                    s = Mathf.Clamp01(numer / denom);
                    t = 1 - s;
                } else {
                    s = Mathf.Clamp01(-e / c);
                    t = 0.0f;
                }
            } else {
                float numer = c + e - b - d;
                float denom = a - 2 * b + c;
                s = Mathf.Clamp01(numer / denom);
                t = 1 - s;
            }
        }
        Vector3 returnVec;
        returnVec.x = triangle[0].x + (s * edge0x) + (t * edge1x);
        returnVec.y = triangle[0].y + (s * edge0y) + (t * edge1y);
        returnVec.z = triangle[0].z + (s * edge0z) + (t * edge1z);
        return returnVec;
    }
    /// <summary>
    /// Link from this object to a neighbouring transform: the base blocks anchoring it, an optional
    /// joint bone and its renderer, and flags for cut and attach-point connections. Being a struct,
    /// it is copied on assignment and when passed as an argument.
    /// </summary>
    [Serializable]
    public struct ConnectedTransform {
        public int[] baseBlocks;
        public Transform connectedTransform;
        public Transform jointBone;
        public bool disconnected;
        public bool isAttachPoint;
        public VoxelObject connectedTransformVoxelObject;
        public Renderer connectedTransformRenderer;
        public RendererParent connectedTransformRendererRendererParent;
        public VoxelObject jointBoneVoxelObject;
        public Renderer jointBoneRenderer;
        /// <summary>
        /// Caches the VoxelObject and renderer components of the connected transform and joint
        /// bone, so severing and hiding do not look them up each time.
        /// </summary>
        public void Setup() {
            if (connectedTransform) {
                connectedTransformVoxelObject = connectedTransform.GetComponent<VoxelObject>();
                connectedTransformRenderer = connectedTransform.GetComponent<Renderer>();
                if (connectedTransformRenderer) {
                    connectedTransformRendererRendererParent = connectedTransformRenderer.GetComponent<RendererParent>();
                }
            }
            if (jointBone) {
                jointBoneVoxelObject = jointBone.GetComponent<VoxelObject>();
                jointBoneRenderer = jointBone.GetComponent<Renderer>();
            }
        }
    }
    /// <summary>
    /// Pooled group of block indices used during chunk grouping. It stores the indices, the base
    /// blocks it contains, the connections it holds, and the merge and attach flags.
    /// </summary>
    class BlockChunk {
        /// <summary>
        /// Capacity of a chunk's index array. A group, including everything merged into it, can
        /// hold at most this many blocks.
        /// </summary>
        public const int MaxBlocksInObject = 1848;
        public int[] blocks;
        public List<int> baseBlocks = new List<int>(10);
        public List<int> connections = new List<int>(4);
        public int numBlocks;
        public bool hasAttachPoint;
        public bool deleteMe;
        public BlockChunk() { }
        /// <summary>
        /// Resets a chunk for reuse without shrinking or reallocating its arrays.
        /// </summary>
        public void Init() {            
            if (blocks == null) {
                blocks = new int[MaxBlocksInObject];
            }
            numBlocks = 0;
            baseBlocks.Clear();
            connections.Clear();
            hasAttachPoint = false;
            deleteMe = false;
        }
        public void BlocksAdd(int add) {
            blocks[numBlocks] = add;
            numBlocks++;
        }
        /// <summary>
        /// Appends the first addAmount indices of another chunk. Array.Copy throws if the result
        /// would exceed MaxBlocksInObject.
        /// </summary>
        public void BlocksAddRange(int[] addBlocks, int addAmount) {
            Array.Copy(addBlocks, 0, blocks, numBlocks, addAmount);
            numBlocks += addAmount;
        }
    }
    /// <summary>
    /// Shared working state for chunk grouping. It is static, so grouping for one object must
    /// finish before another starts. The queue holds chunks returned after each split.
    /// </summary>
    static List<BlockChunk> blockGroups = new List<BlockChunk>(5);
    static Queue<BlockChunk> BlockGroupsCache = new Queue<BlockChunk>(30);
    /// <summary>
    /// Shared noise generator and value-to-group map for DoExplodeIntoChunks. The map is cleared at
    /// the start of each explosion.
    /// </summary>
    static LibNoise.Unity.Generator.Voronoi voronoi = new LibNoise.Unity.Generator.Voronoi();
    static Dictionary<double, int> voronoiGroups = new Dictionary<double, int>(50);
    /// <summary>
    /// Per-face switches that rearrange the captured corner UVs in CreateFromMesh and select the
    /// matching interpolation branch in AddLowQualityMeshDataForFace.
    /// </summary>
    public bool messWithPosXUV = false;
    public bool messWithNegXUV = false;
    public bool messWithPosYUV = false;
    public bool messWithNegYUV = false;
    public bool messWithPosZUV = false;
    public bool messWithNegZUV = false;
    /// <summary>
    /// Corner UVs captured per face by CreateFromMesh: Min at the face's lowest corner, Max at its
    /// diagonal corner.
    /// </summary>
    Vector2 baseMeshUVFaceXPosMin = new Vector2();
    Vector2 baseMeshUVFaceXPosMax = new Vector2();
    Vector2 baseMeshUVFaceXNegMin = new Vector2();
    Vector2 baseMeshUVFaceXNegMax = new Vector2();
    Vector2 baseMeshUVFaceYPosMin = new Vector2();
    Vector2 baseMeshUVFaceYPosMax = new Vector2();
    Vector2 baseMeshUVFaceYNegMin = new Vector2();
    Vector2 baseMeshUVFaceYNegMax = new Vector2();
    Vector2 baseMeshUVFaceZPosMin = new Vector2();
    Vector2 baseMeshUVFaceZPosMax = new Vector2();
    Vector2 baseMeshUVFaceZNegMin = new Vector2();
    Vector2 baseMeshUVFaceZNegMax = new Vector2();
    /// <summary>
    /// DisconnectAndAddPhysics triggers the dieOnSever kill only while this is true. OnEnable's
    /// ragdoll-creation path clears it.
    /// </summary>
    [NonSerialized]
    public bool originalVoxelObject = false;
    /// <summary>
    /// Ragdoll parent and local position recorded in OnEnable before anything reparents the object.
    /// </summary>
    [NonSerialized]
    public Vector3 ragdollParentLocalPos;
    [NonSerialized]
    public Transform ragdollParent;

    /// <summary>
    /// The enemy's Ragdoll, found in Init. Sever needs it, and SplitChunkIntoNewObject passes it on
    /// to new chunks.
    /// </summary>
    private Ragdoll ragdoll;
    public static bool DontAddToNetObjectManager = false;
}
