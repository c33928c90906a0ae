#pragma warning disable 618
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Static fields here outlive the instance across scene loads, while Instance and the material copy
/// are replaced each time a new EntityManager wakes; NewLevel resets the per-level statics.
/// </summary>
public class EntityManager : MonoBehaviour {

    /// <summary>
    /// Resource names handed to NetObjectManager.Instantiate so each peer creates the matching
    /// prefab; EnemyPrefabResourceName maps the three body-type prefabs onto them.
    /// </summary>
    const string  NetObjectEnemy1 = "NetObjects/Biker1";
    const string NetObjectEnemy1Muscles = "NetObjects/Biker1-Muscles";
    const string NetObjectEnemy1BigGuy = "NetObjects/Biker1-BigGuy";

    /// <summary>
    /// Filled in Awake from the "_Intensity" shader property name, so it stays 0 until an
    /// EntityManager has woken.
    /// </summary>
    public static int ShaderID_Intensity = 0;
    /// <summary>
    /// Held true only while OnNetEnemySpawnActual builds an enemy, and reset before that enemy is
    /// serialized and synced.
    /// </summary>
    public static bool DontSyncEnemy = false;
    /// <summary>
    /// Cleared by the first StartBaddies call, whichever intro path it takes.
    /// </summary>
    public static bool FirstRun = true;
    /// <summary>
    /// Set true by the intro coroutine once the phone is hidden, about five seconds before combat
    /// starts.
    /// </summary>
    public static bool EveryoneIsLooking = false;
    /// <summary>
    /// Backing field for EveryoneIsAngry; clients write it through SetEveryoneIsAngryForClient
    /// because the property setter ignores them.
    /// </summary>
    public static bool EveryoneIsAngryVal = false;
    /// <summary>
    /// Both spawn permissions are cleared by NewLevel; nothing here sets them back to true.
    /// </summary>
    public static bool CanSpawnEnemies = true;
    public static bool CanSpawnWeapons = true;

    public static EntityManager Instance;
    /// <summary>
    /// The one weapon that holds the full highlight; the nearby-highlight methods skip it so it
    /// never gets both overlays.
    /// </summary>
    public static Weapon HighlightedWeapon;

    public static PTTRPlayer MainPlayer;
    public static Transform MainPlayerTransform;
    public static Collider MainPlayerCollider;
    /// <summary>
    /// Filled by BuildMaterialPairMap from noSpecMaterials, keyed by the original material
    /// reference; being static, entries from an earlier scene stay unless the same key is
    /// overwritten.
    /// </summary>
    private static Dictionary<Material, Material> NoSpecMaterialsMap = new Dictionary<Material, Material>();
    public GameObject bluntHitParticles;
    public GameObject bluntHitMinorParticles;
    public GameObject mouthBloodParticles;
    public GameObject bloodExplosionHead;
    public GameObject bloodExplosion;
    public GameObject bloodExplosionHeadDirectional;
    public GameObject bloodExplosionDirectional;
    /// <summary>
    /// Prefabs picked by EnemyPrefabForBodyType; EnemyPrefabResourceName compares against these
    /// same references, so they must be the prefabs behind the NetObjects resource names.
    /// </summary>
    public Enemy enemyPrefab;
    public Enemy enemyBigGuyPrefab;
    public Enemy enemyMusclesPrefab;
    public GameObject enemyNavAgentPrefab;
    public Weapon machete;
    public GameObject sniperBullet;
    public GameObject pushEffect;
    public GameObject smiteBeam;
    public GameObject bodypartFire;
    public GameObject bodypartFireSmall;
    

    /// <summary>
    /// Template only: Awake copies it into SkeletonFlashMaterial and OnDestroy destroys that copy,
    /// so runtime changes never touch the asset.
    /// </summary>
    public Material skeletonFlashMat;
    public static Material SkeletonFlashMaterial;

    /// <summary>
    /// Material sets for the three overlay kinds: the single highlighted weapon, the highlighted
    /// button and the softer nearby-weapon outline.
    /// </summary>
    public Material[] HightlightMaterials;
    public Material[] HightlightMaterialsButton;
    public Material[] HightlightMaterialsNearby;
    /// <summary>
    /// Used only for buttons with simpleScaledHighlight: the simple material goes on the enlarged
    /// outer shell and the inner material on the shrunk copy inside it.
    /// </summary>
    public Material HighlightMaterialSimpleButton;
    public Material HighlightMaterialInner;

    //So many appearances.....
    public EnemyAppearance AppearanceBiker;
    public EnemyAppearance AppearanceBikerBoss;
    public EnemyAppearance AppearanceBoxer;
    public EnemyAppearance AppearanceDisco;
    public EnemyAppearance AppearanceDiscoBouncer;
    public EnemyAppearance AppearanceDiscoBoss;
    public EnemyAppearance AppearancePrisoner;
    public EnemyAppearance AppearancePrisonGuard;
    public EnemyAppearance AppearancePrisonRiotGuard;
    public EnemyAppearance AppearanceMusclePrisoner;
    public EnemyAppearance AppearanceBigPrisoner;
    public EnemyAppearance AppearancePirate;
    public EnemyAppearance AppearancePirateCaptain;
    public EnemyAppearance AppearanceDarkPirate;
    public EnemyAppearance AppearanceBlackbeard;
    public EnemyAppearance AppearanceChef;
    public EnemyAppearance AppearanceCook;
    public EnemyAppearance AppearancePimp;
    public EnemyAppearance AppearanceSenator;
    public EnemyAppearance AppearanceArenaGuard;

    /// <summary>
    /// These four arrays are the network lookup tables: spawns send positions in them, so order and
    /// content must match on every peer.
    /// </summary>
    public EnemyAppearance[] enemyAppearances;
    public EnemySettings[] enemySettings;
    public Weapon[] allWeapons;
    /// <summary>
    /// Parallel to allWeapons: GetWeaponResourcePath returns allWeaponPaths[i] for allWeapons[i],
    /// so this array must be at least as long and in the same order.
    /// </summary>
    public string[] allWeaponPaths;
    public EnemyNonCombatAnimation[] allNonCombatAnimations;
    public int[] nonCombatAnimationsForEditor;

    /// <summary>
    /// Inspector-editable pair from which the no-spec lookup is built; pairs whose replacement is
    /// null are skipped when the map is built.
    /// </summary>
    [System.Serializable]
    public class MaterialPair
    {
        public Material original;
        public Material replacement;

        public MaterialPair(Material original, Material replacement )
        {
            this.original = original;
            this.replacement = replacement;
        }
    }

    public MaterialPair[] noSpecMaterials;

    public AudioClip[] musicChoices;

    /// <summary>
    /// Heartbeat fades in over about five seconds and ambient fades out over about ten during the
    /// intro; Music then mutes the heartbeat and starts both music sources.
    /// </summary>
    public AudioSource heartbeatSound;
    public AudioSource musicSound;
    public AudioSource musicSound2;
    public AudioSource ambientSound;

    //Help Texts
    public GameObject helpTextThrow;
    public GameObject helpTextDrop;
    public GameObject helpTextPickup;
    public Text introText;
    public GameObject deadText;

    public Transform sniperPoint;
    public AudioSource sniperSound;

    public Texture2D[] lightmapVectorMaps;

    public static int MusicChoice = 0;
    public static bool FirstSong = true;

    /// <summary>
    /// Combat flag for the whole match. The getter works everywhere, but the setter only takes
    /// effect on single player or host, so an assignment on a client is silently dropped.
    /// </summary>
    public static bool EveryoneIsAngry
    {
        get
        {
            return EveryoneIsAngryVal;
        }

		set
		{
			if (NetworkManager.IsSinglePlayerOrHost)
			{
                // Worked out before the write, because once the field is updated the old and new
                // values are always equal and the change could no longer be detected.
                bool shouldSync = value != EveryoneIsAngryVal;
				EveryoneIsAngryVal = value;
				//used to do sync on locally created objects or basic message for clients
				if (NetworkManager.IsMultiplayerAndHost && shouldSync)
				{

					// Sent only in a multiplayer host session and only on a real change, so
					// setting the same value twice sends nothing.
					NetSceneManager.Instance.MatchInfoSync();
				}
			}
		}

    }

    /// <summary>
    /// Client-side mirror of the host's combat flag. It writes the field directly, bypassing the
    /// host check, and only the false-to-true change runs the combat start work; going back to
    /// false just clears the flag.
    /// </summary>
    public static void SetEveryoneIsAngryForClient(bool value)
    {
        bool wasTrue = EveryoneIsAngryVal;
		EveryoneIsAngryVal = value;
        if (wasTrue == false && value == true)
        {
            Debug.Log("Combat Started");
            // Turns collisions between unused weapons and voxel objects back on, undoing what
            // StopCombat switched off, as StartCombat does on the host.
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer(LayerManager.UnusedWeapon), LayerMask.NameToLayer(LayerManager.VoxelObject), false);
            LevelMusic.SetMusicType(LevelMusic.MusicType.Combat);
        }
    }

    public static WorldButton HighlightedButton = null;
    /// <summary>
    /// These two lists are kept in step: entry i of HighlightedWeaponsObjects holds the overlay
    /// objects for HighlightedWeapons[i], so every add and remove must touch both at the same
    /// index.
    /// </summary>
    public static List<WeaponBase> HighlightedWeapons = new List<WeaponBase>(10);
    public static List<GameObject[]> HighlightedWeaponsObjects = new List<GameObject[]>(10);
    
    /// <summary>
    /// Overlay objects for the current single weapon or button; each highlight call replaces the
    /// array, and NewLevel swaps in an empty one without destroying the old entries.
    /// </summary>
    static GameObject[] HighlightObjects = new GameObject[0];
    /// <summary>
    /// Layer index looked up in Awake and given to the single weapon and button overlays; nearby
    /// overlays keep the default layer.
    /// </summary>
    static int HighlightLayer = 0;
    

    /// <summary>
    /// Pickups waiting to happen: OnNetWeaponSpawn adds to it and LateUpdate runs and empties it
    /// every frame.
    /// </summary>
    private static List<WeaponAssignment> WeaponAssignments = new List<WeaponAssignment>();

    /// <summary>
    /// Records who should hold a freshly spawned weapon. A non-zero playerID wins over enemyID, and
    /// when both are 0 Assign does nothing and the weapon stays free.
    /// </summary>
    public struct WeaponAssignment
    {
        public Weapon weapon;
        public ulong playerID;
        public uint enemyID;

        public WeaponAssignment(Weapon weapon, ulong playerID, uint enemyID )
        {
            this.weapon = weapon;
            this.playerID = playerID;
            this.enemyID = enemyID;
        }

        /// <summary>
        /// Picks the holder: the local player through its WeaponAttack, a remote player through its
        /// net model, or an enemy found by TNet uid. A missing player is skipped quietly, while a
        /// missing enemy logs an error.
        /// </summary>
        public void Assign()
        {
            if (weapon != null) {
                if (playerID > 0)
                {
                    // Relies on SetPlayer having stored MainPlayer before the assignment runs on
                    // the peer that owns this playerID.
                    if (NetworkManager.PlayerID == playerID)
                    {
                        WeaponAttack wepAttack = MainPlayer.GetComponent<WeaponAttack>();
                        if (wepAttack != null)
                        {
                            wepAttack.PickUpWeapon(weapon);
                        }
                    }
                    else
                    {
                        NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.GetNetPlayer(playerID);
                        if (netPlayer != null && netPlayer.netPlayerModel != null)
                        {
                            netPlayer.netPlayerModel.PickUpWeapon(weapon);
                        }
                    }
                }
                else if (enemyID > 0)
                {
                    // The enemy id is a TNet object uid, looked up only in the last channel
                    // joined.
                    GameObject enemyObj = GetGameObjectFromTNetID(enemyID);
                    Enemy enemy = enemyObj != null ? enemyObj.GetComponent<Enemy>() : null;
                    if (enemy != null)
                    {
                        enemy.PickUpWeapon(weapon, false);
                    }
                    else
                    {
                        Debug.LogError("Could not find enemy with enemyIDToPickUp in OnNetWeaponSpawn " + enemyID);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Instance is assigned first so static helpers called later in the frame find it, and
    /// noSpecMaterials must be assigned because its Length is read with no null check.
    /// </summary>
    private void Awake()
    {

        Instance = this;
        BuildMaterialPairMap();
        HighlightLayer = LayerMask.NameToLayer(LayerManager.WeaponHighlight);
        ShaderID_Intensity = Shader.PropertyToID("_Intensity");
        // Works on a runtime copy so flashes never change the shared asset; OnDestroy frees this
        // copy.
        SkeletonFlashMaterial = new Material(skeletonFlashMat);
        if (deadText)
        {
            deadText.SetActive(false);
        }
        // Makes sure a VoxelWeaponManager sits next to this component, adding one when the scene
        // lacks it.
        if (GetComponent<VoxelWeaponManager>() == null)
        {
           gameObject.AddComponent<VoxelWeaponManager>();
        }
    }
    private void OnDestroy()
    {
        if (SkeletonFlashMaterial)
        {
            DestroyImmediate(SkeletonFlashMaterial);
        }
    }
    /// <summary>
    /// Each queued assignment runs exactly once, because the list is cleared right after the pass.
    /// </summary>
    private void LateUpdate()
    {
        //this needs to happen on late update so we can make sure all objects are all ready spawned on current platform in network game
        int count = WeaponAssignments.Count;
        for ( int i = 0; i < count; ++i )
        {
            WeaponAssignments[i].Assign();
        }
        WeaponAssignments.Clear();
    }

    /// <summary>
    /// Duplicate originals are allowed because the indexer overwrites, so the last pair wins; an
    /// original left null while its replacement is set would make the dictionary throw.
    /// </summary>
    private void BuildMaterialPairMap()
    {
        int count = noSpecMaterials.Length;
        for ( int i = 0; i < count; ++i )
        {
            if (noSpecMaterials[i].replacement != null)
                NoSpecMaterialsMap[noSpecMaterials[i].original] = noSpecMaterials[i].replacement;
        }
    }
    /// <summary>
    /// Resets per-level state: forgets the highlight array, leaves combat (which on a host may send
    /// a sync), clears voxel weapons, blocks spawning and zeroes both spawner counters.
    /// </summary>
    public static void NewLevel()
    {
        HighlightObjects = new GameObject[0];
        StopCombat();
        VoxelWeaponManager.Clear();
        CanSpawnEnemies = false;
        CanSpawnWeapons = false;
        WorldButtonSpawner.SpawnedEnemyCount = 0;
        WorldButtonSpawner.SpawnedWeaponCount = 0;
    }

    public static void ShowDeadText()
    {
        if (Instance.deadText)
        {
            Instance.deadText.SetActive(true);
        }
    }
    public static void HideDeadText()
    {
        if (Instance.deadText)
        {
            Instance.deadText.SetActive(false);
        }
    }
    /// <summary>
    /// skipIntro goes straight to StartCombatCR, while the other path runs the scripted intro that
    /// ends in the same coroutine.
    /// </summary>
    public static void StartBaddies(bool skipIntro)
    {
        if (!skipIntro)
        {
            Instance.StartCoroutine(Instance.StartBaddiesCoroutine());
        }
        else
        {
            Instance.StartCoroutine(Instance.StartCombatCR());
        }
 
        FirstRun = false;

    }
    
    /// <summary>
    /// Scripted intro of roughly 23 seconds: text held at full alpha for 3 s, faded over about 1 s,
    /// then phone messages with pauses of 5, 1, 2.5, 2.5 and 3 s, and a final 5 s wait before
    /// combat. Without introText it returns at once and starts nothing.
    /// </summary>
    IEnumerator StartBaddiesCoroutine()
    {
        if (!introText) yield break;

        if (ambientSound)
        {
            ambientSound.volume = 0.4f;
            ambientSound.Play();
        }


        // Used as the fading alpha: it drops by deltaTime each frame, so the fade takes about one
        // second whatever the frame rate.
        float vel = 1.0f;

        //Fade In
        Color c = introText.color;
        c = new Color(c.r, c.g, c.b, 1);
        introText.color = c;

        yield return new WaitForSeconds(3);

        while (vel > 0)
        {
            vel -= Time.deltaTime;
            // The clamp makes the last frame land exactly on 0, so the text ends fully hidden and
            // the loop exits.
            vel = Mathf.Clamp01(vel);

            c.a = vel;

            introText.color = c;

            yield return null;
        }
        yield return new WaitForSeconds(5);

        Phone.Instance.NextMessage();

        yield return new WaitForSeconds(1);

        Phone.Instance.ShowPhone();

        // Both fades run alongside the rest of the intro rather than delaying it.
        StartCoroutine(Heartbeat());
        StartCoroutine(AmbientSound());

       
        yield return new WaitForSeconds(2.5f);

        Phone.Instance.NextMessage();

        yield return new WaitForSeconds(2.5f);

        Phone.Instance.NextMessage();

        yield return new WaitForSeconds(3f);

        Phone.Instance.HidePhone();

        EveryoneIsLooking = true;

        yield return new WaitForSeconds(5f);

        StartCoroutine(StartCombatCR());
    }

    /// <summary>
    /// Missing help objects are skipped, so scenes may leave any of them unassigned.
    /// </summary>
    public static void ShowWeaponHelp()
    {
        if (Instance.helpTextThrow)
        {
            Instance.helpTextThrow.SetActive(true);
        }

        if (Instance.helpTextDrop)
        {
            Instance.helpTextDrop.SetActive(true);
        }
    }
    public static void HideWeaponHelp()
    {
        if (Instance.helpTextThrow)
        {
            Instance.helpTextThrow.SetActive(false);
        }

        if (Instance.helpTextDrop)
        {
            Instance.helpTextDrop.SetActive(false);
        }
    }

    public static void ShowPickupHelp()
    {
        if (Instance.helpTextPickup)
        {
            Instance.helpTextPickup.SetActive(true);
        }
    }
    public static void HidePickupHelp()
    {
        if (Instance.helpTextPickup)
        {
            Instance.helpTextPickup.SetActive(false);
        }
    }


    /// <summary>
    /// Host-only start of combat, skipped if combat is already on or an arena run has ended. The
    /// flag is set last, after collisions and music have changed, so the sync that follows sees a
    /// ready state.
    /// </summary>
    public static void StartCombat()
    {
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (EveryoneIsAngry != true)
			{
				if (! (GameManager.IsArena && GameManager.ArenaEnd))
				{
                    Physics.IgnoreLayerCollision(LayerMask.NameToLayer(LayerManager.UnusedWeapon), LayerMask.NameToLayer(LayerManager.VoxelObject), false);
                    LevelMusic.SetMusicType(LevelMusic.MusicType.Combat);
					EveryoneIsAngry = true;
				}
			}
		}
    }

    /// <summary>
    /// Runs on any peer, but on a client only the collision change takes effect because the
    /// EveryoneIsAngry setter ignores clients.
    /// </summary>
    public static void StopCombat()
    {
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer(LayerManager.UnusedWeapon), LayerMask.NameToLayer(LayerManager.VoxelObject), true);
		EveryoneIsAngry = false;
    }

    /// <summary>
    /// Sets the flag and starts music in a single frame; unlike StartCombat it does not change
    /// layer collisions or call LevelMusic.
    /// </summary>
    IEnumerator StartCombatCR()
    {
        EveryoneIsAngry = true;
        if (introText) introText.enabled = false;
       
        StartCoroutine(Music());
        yield break;
	}


    /// <summary>
    /// Volume grows by 0.2 per second, so it reaches full after 5 s; at 60 fps that is 300 frames
    /// of about 0.0033 each.
    /// </summary>
    IEnumerator Heartbeat()
    {
        float t = 0;

        while (t < 1)
        {
            t += Time.deltaTime * 0.2f;
            t = Mathf.Clamp01(t);

            heartbeatSound.volume = t;

            yield return null;
        }

        heartbeatSound.volume = 1;

    }

    /// <summary>
    /// Fades from 0.4 to 0 over 10 s, since t grows by 0.1 per second and the volume is (1 - t) *
    /// 0.4; at t = 0.5 it plays at 0.2.
    /// </summary>
    IEnumerator AmbientSound()
    {
        float t = 0;

        while (t < 1)
        {
            t += Time.deltaTime * 0.1f;
            t = Mathf.Clamp01(t);

            ambientSound.volume = (1.0f - t) * 0.4f;

            yield return null;
        }
        ambientSound.volume = 0;
    }

    /// <summary>
    /// Cuts the heartbeat at once and starts both music layers together at 0.6 so they stay in
    /// step.
    /// </summary>
    IEnumerator Music()
    {
        heartbeatSound.volume = 0;

        musicSound.volume = 0.6f;
        musicSound2.volume = 0.6f;

        musicSound.Play();
        musicSound2.Play();
        yield break;
    }

    /// <summary>
    /// Adds a light outline to a weapon near the player. It does nothing if the weapon is already
    /// flagged or is the single highlighted weapon, and it creates one overlay child for each
    /// non-null renderer object, copying that object's mesh.
    /// </summary>
    public static void HighlightNearbyWeapon(WeaponBase weapon)
    {
        if (!weapon.isHighlighted && weapon != HighlightedWeapon)
        {
            int index = HighlightedWeapons.IndexOf(weapon);
            if (index < 0)
            {
                weapon.isHighlighted = true;
                HighlightedWeapons.Add(weapon);
                
                // Sized for all renderer slots; null slots are skipped and objIndex packs the
                // created objects at the front, leaving trailing nulls.
                GameObject[] objs = new GameObject[weapon.rendererObjects.Length];
                
                int wepRendCount = weapon.rendererObjects.Length;
                int objIndex = 0;
                for (int i = 0; i < wepRendCount; ++i )
                {
                    if (weapon.rendererObjects[i] != null)
                    {
                        //Setting up the mesh/material
                        MeshFilter origMeshFilter = weapon.rendererObjects[i].GetComponent<MeshFilter>();
                        MeshRenderer meshRenderer = null;

                        // Placed at an identity local pose under the source renderer so the
                        // overlay lies exactly over the original mesh and follows it as it moves.
                        objs[objIndex] = new GameObject();
                        objs[objIndex].transform.parent = weapon.rendererObjects[i].transform;
                        objs[objIndex].transform.localPosition = new Vector3();
                        objs[objIndex].transform.localRotation = Quaternion.identity;
                        objs[objIndex].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

                        // Each non-null renderer object is expected to carry a MeshFilter, since
                        // its sharedMesh is read without a check.
                        objs[objIndex].AddComponent<MeshFilter>().sharedMesh = origMeshFilter.sharedMesh;
                        meshRenderer = objs[objIndex].AddComponent<MeshRenderer>();
                        meshRenderer.sharedMaterials = Instance.HightlightMaterialsNearby;
                        meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        meshRenderer.receiveShadows = false;

                        objIndex++;
                    }

                    
                }

                // Added straight after the weapon so both lists get the same index.
                HighlightedWeaponsObjects.Add(objs);
                
                
            }
        }
    }

    /// <summary>
    /// Removes a nearby outline by destroying the overlay objects stored at the weapon's index,
    /// then removing that index from both parallel lists.
    /// </summary>
    public static void UnhighlightNearbyWeapon(WeaponBase weapon)
    {
        // The single highlighted weapon is left alone here; UnHighlightWeaponorButton is the way
        // to clear it.
        if (weapon.isHighlighted && weapon != HighlightedWeapon)
        {
            weapon.isHighlighted = false;
            int index = HighlightedWeapons.IndexOf(weapon);
            if (index >= 0)
            {
                GameObject[] objs = HighlightedWeaponsObjects[index];

                int objCount = objs.Length;
                //Delete Highlight Object
                for (int i = 0; i < objCount; ++i)
                {
                    GameObject.Destroy(objs[i]);
                }

                HighlightedWeaponsObjects.RemoveAt(index);
                HighlightedWeapons.RemoveAt(index);
            }
            

        }
    }

    /// <summary>
    /// Moves the single full highlight to this weapon. The old weapon or button is cleared first, a
    /// nearby outline on this weapon is torn down so the two overlays never stack, and passing null
    /// just clears the highlight.
    /// </summary>
    public static void HighlightWeapon(Weapon weapon)
    {
        if (weapon != HighlightedWeapon)
        {
            if (HighlightedWeapon != null || HighlightedButton != null)
            {
                UnHighlightWeaponorButton();
            }

            
            if (weapon != null)
            {
                if (weapon.isHighlighted)
                {
                    EntityManager.UnhighlightNearbyWeapon(weapon);
                }
                else
                {
                    weapon.isHighlighted = true;
                }

                HighlightedWeapon = weapon;

                // One slot per renderer object, with hlIterator packing the created overlays at
                // the front as in the nearby version.
                HighlightObjects = new GameObject[weapon.rendererObjects.Length];
                int hlIterator = 0;
                for (int i = 0; i < weapon.rendererObjects.Length; i++)
                {

                    if (weapon.rendererObjects[i] != null)
                    {
                        //Setting up the mesh/material

                        MeshFilter origMeshFilter = weapon.rendererObjects[i].GetComponent<MeshFilter>();
                        MeshRenderer meshRenderer = null;

                        HighlightObjects[hlIterator] = new GameObject("HighlightInner");
                        HighlightObjects[hlIterator].layer = HighlightLayer;
                        HighlightObjects[hlIterator].transform.parent = weapon.rendererObjects[i].transform;
                        HighlightObjects[hlIterator].transform.localPosition = new Vector3();
                        HighlightObjects[hlIterator].transform.localRotation = Quaternion.identity;
                        HighlightObjects[hlIterator].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

                        // When the weapon has its own highlight meshes, highlightMeshes is indexed
                        // by the renderer slot i, not hlIterator, so it must line up with
                        // rendererObjects.
                        if (!weapon.hasHighlightMesh)
                        {
                            HighlightObjects[hlIterator].AddComponent<MeshFilter>().sharedMesh = origMeshFilter.sharedMesh;
                        }
                        else
                        {
                            HighlightObjects[hlIterator].AddComponent<MeshFilter>().sharedMesh = weapon.highlightMeshes[i];
                        }
                        meshRenderer = HighlightObjects[hlIterator].AddComponent<MeshRenderer>();
                        meshRenderer.sharedMaterials = Instance.HightlightMaterials;
                        meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        meshRenderer.receiveShadows = false;
                        hlIterator++;
                    }

                   
                }


            }
        }
    }

    /// <summary>
    /// Same single-slot rule as HighlightWeapon: any highlighted weapon or button is cleared before
    /// this button takes the slot, and null only clears.
    /// </summary>
    public static void HighlightButton(WorldButton button)
    {
        if (button != HighlightedButton)
        {
            if (HighlightedWeapon != null || HighlightedButton != null)
            {
                UnHighlightWeaponorButton();
            }
            

            if (button != null)
            {
                HighlightedButton = button;


                HighlightObjects = new GameObject[button.renderersToHighlight.Length];
                int highlightIterator = 0;
                for (int i = 0; i < button.renderersToHighlight.Length; i++)
                {

                    if (button.renderersToHighlight[i] != null)
                    {
                        //Setting up the mesh/material

                        MeshFilter origMeshFilter = button.renderersToHighlight[i].GetComponent<MeshFilter>();
                        MeshRenderer meshRenderer = null;

                        HighlightObjects[highlightIterator] = new GameObject();
                        HighlightObjects[highlightIterator].layer = HighlightLayer;
                        HighlightObjects[highlightIterator].transform.parent = button.renderersToHighlight[i].transform;
                        HighlightObjects[highlightIterator].transform.localPosition = new Vector3();
                        HighlightObjects[highlightIterator].transform.localRotation = Quaternion.identity;
                        HighlightObjects[highlightIterator].transform.localScale = JALVIRIOMath.Vector3One;

                        HighlightObjects[highlightIterator].AddComponent<MeshFilter>().sharedMesh = origMeshFilter.sharedMesh;
                        meshRenderer = HighlightObjects[highlightIterator].AddComponent<MeshRenderer>();
                        // Builds a two-shell outline, assuming uniform scales. Reparenting keeps
                        // the world transform, so the outer overlay ends at 1.15 times the source
                        // mesh. The helper is set to 0.975 relative to the renderer and then
                        // parented under the outer overlay (local about 0.975 / 1.15 = 0.848), so
                        // it is destroyed along with the outer one.
                        if (button.simpleScaledHighlight)
                        {
                            meshRenderer.sharedMaterial = Instance.HighlightMaterialSimpleButton;
                            meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                            meshRenderer.receiveShadows = false;
                            GameObject matchCounterScalerObject = new GameObject();
                            matchCounterScalerObject.layer = HighlightLayer;
                            matchCounterScalerObject.transform.position = HighlightObjects[highlightIterator].transform.position;
                            matchCounterScalerObject.transform.rotation = HighlightObjects[highlightIterator].transform.rotation;
                            HighlightObjects[highlightIterator].transform.parent = matchCounterScalerObject.transform;
                            matchCounterScalerObject.transform.localScale = SimpleScale;
                            HighlightObjects[highlightIterator].transform.parent = button.renderersToHighlight[i].transform;
                            matchCounterScalerObject.transform.parent = button.renderersToHighlight[i].transform;
                            matchCounterScalerObject.transform.localScale = SimpleScaleChild;
                            matchCounterScalerObject.transform.parent = HighlightObjects[highlightIterator].transform;
                            matchCounterScalerObject.AddComponent<MeshFilter>().sharedMesh = origMeshFilter.sharedMesh;
                            meshRenderer = matchCounterScalerObject.AddComponent<MeshRenderer>();
                            // From here meshRenderer points at the inner shell, so the settings
                            // below apply to it; the outer shell's settings were set just above.
                            meshRenderer.sharedMaterial = Instance.HighlightMaterialInner;
                        }
                        else
                        {
                            meshRenderer.sharedMaterials = Instance.HightlightMaterialsButton;
                        }

                        meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                        meshRenderer.receiveShadows = false;
                        highlightIterator++;
                    }

                }
            }
        }
    }

    /// <summary>
    /// Clears both single slots and destroys the current overlay objects, along with any children
    /// such as the inner button shell. Nearby outlines are not touched.
    /// </summary>
    public static void UnHighlightWeaponorButton()
    {
        if (HighlightedWeapon)
        {
            // The flag is cleared before the reference is dropped so the weapon can be outlined
            // again later.
            HighlightedWeapon.isHighlighted = false;
        }

        HighlightedWeapon = null;
        HighlightedButton = null;

        for (int i = 0; i < HighlightObjects.Length; i++)
        {
            GameObject.Destroy(HighlightObjects[i]);
        }

    }

    public static Vector3 SniperPosition
    {
        get
        {
            return Instance.sniperPoint.position;
        }
    }

    /// <summary>
    /// Spawns the bullet locally at the sniper point and hands it the same start point and the
    /// target.
    /// </summary>
    public static void SniperShoot(Vector3 targetPos)
    {

        SniperBullet bullet = ((GameObject)Instantiate(Instance.sniperBullet, SniperPosition, Quaternion.identity)).GetComponent<SniperBullet>();
        bullet.Setup(SniperPosition, targetPos);
    }

    public static void SniperShootSound()
    {
        Instance.sniperSound.Play();
    }

    /// <summary>
    /// Unknown body types fall back to the normal prefab.
    /// </summary>
    public static GameObject EnemyPrefabForBodyType(Enemy.BodyType bodyType)
    {
        if (bodyType == Enemy.BodyType.Normal)
        {
            return Instance.enemyPrefab.gameObject;
        }
        if (bodyType == Enemy.BodyType.BigGuy)
        {
            return Instance.enemyBigGuyPrefab.gameObject;
        }
        if (bodyType == Enemy.BodyType.Muscles)
        {
            return Instance.enemyMusclesPrefab.gameObject;
        }
        return Instance.enemyPrefab.gameObject;
    }

    /// <summary>
    /// Matches by prefab reference; anything unrecognised, including an instantiated clone, maps to
    /// the basic Biker1 resource.
    /// </summary>
    public static string EnemyPrefabResourceName(GameObject enemyObject)
    {
        if (enemyObject == Instance.enemyPrefab.gameObject)
        {
            return NetObjectEnemy1;
        }
        if (enemyObject == Instance.enemyBigGuyPrefab.gameObject)
        {
            return NetObjectEnemy1BigGuy;
        }
        if (enemyObject == Instance.enemyMusclesPrefab.gameObject)
        {
            return NetObjectEnemy1Muscles;
        }
        return NetObjectEnemy1;
    }

    /// <summary>
    /// Host-only spawn. The settings, appearance and weapon references become array indices, so any
    /// of them missing from its array, a null weapon included, is sent as -1 and read back as null
    /// on every peer.
    /// </summary>
    public static void SpawnEnemy(Transform copyTransform, EnemySettings enemySettings, EnemyAppearance enemyAppearance, Enemy.AdditionalSpawnInfo additionalSpawnInfo, Weapon weapon = null, Enemy.BodyType bodyType = Enemy.BodyType.Normal, int enemyIndex = 0, int randomSeed = -1)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            NetEnemySpawn(EnemyPrefabResourceName(EnemyPrefabForBodyType(bodyType)), copyTransform.position, copyTransform.rotation, Instance.EnemySettingsIndex(enemySettings), Instance.EnemyAppearanceIndex(enemyAppearance), Instance.WeaponIndex(weapon), additionalSpawnInfo, enemyIndex, randomSeed);
        }
        else
        {
            Debug.LogError("Attempted to spawn enemy from multiplayer client (A)");
        }
    }

    /// <summary>
    /// Same as the Transform overload but takes an explicit position and rotation.
    /// </summary>
    public static void SpawnEnemy(Vector3 position, Quaternion rotation, EnemySettings enemySettings, EnemyAppearance enemyAppearance, Enemy.AdditionalSpawnInfo additionalSpawnInfo, Weapon weapon = null, Enemy.BodyType bodyType = Enemy.BodyType.Normal, int enemyIndex = 0, int randomSeed = -1)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            NetEnemySpawn(EnemyPrefabResourceName(EnemyPrefabForBodyType(bodyType)), position, rotation, Instance.EnemySettingsIndex(enemySettings), Instance.EnemyAppearanceIndex(enemyAppearance), Instance.WeaponIndex(weapon), additionalSpawnInfo, enemyIndex, randomSeed);
        }
        else
        {
            Debug.LogError("Attempted to spawn enemy from multiplayer client (B)");
        }
    }

    public static Weapon GetMachete()
    {
        return Instance.machete;
    }

    /// <summary>
    /// Random is first replaced by one of the four basic types; types with no case here leave the
    /// result null.
    /// </summary>
    public EnemyAppearance GetAppearanceForEnemyType(Arena.ChallengeEnemy.Type type)
    {
        EnemyAppearance appearance = null;

        if (type == Arena.ChallengeEnemy.Type.Random)
        {
            type = GetRandomBasicAppearance();
        }

        switch (type)
        {
            case Arena.ChallengeEnemy.Type.Biker:
                appearance = AppearanceBiker;
                break;
            case Arena.ChallengeEnemy.Type.BikerBoss:
                appearance = AppearanceBikerBoss;
                break;
            case Arena.ChallengeEnemy.Type.Boxer:
                appearance = AppearanceBoxer;
                break;
            case Arena.ChallengeEnemy.Type.Disco:
                appearance = AppearanceDisco;
                break;
            case Arena.ChallengeEnemy.Type.DiscoBouncer:
                appearance = AppearanceDiscoBouncer;
                break;
            case Arena.ChallengeEnemy.Type.DiscoBoss:
                appearance = AppearanceDiscoBoss;
                break;
            case Arena.ChallengeEnemy.Type.Prisoner:
                appearance = AppearancePrisoner;
                break;
            case Arena.ChallengeEnemy.Type.PrisonGuard:
                appearance = AppearancePrisonGuard;
                break;
            case Arena.ChallengeEnemy.Type.PrisonRiotGuard:
                appearance = AppearancePrisonRiotGuard;
                break;
            case Arena.ChallengeEnemy.Type.MusclePrisoner:
                appearance = AppearanceMusclePrisoner;
                break;
            case Arena.ChallengeEnemy.Type.BigPrisoner:
                appearance = AppearanceBigPrisoner;
                break;
            case Arena.ChallengeEnemy.Type.Pirate:
                appearance = AppearancePirate;
                break;
            case Arena.ChallengeEnemy.Type.PirateCaptain:
                appearance = AppearancePirateCaptain;
                break;
            case Arena.ChallengeEnemy.Type.DarkPirate:
                appearance = AppearanceDarkPirate;
                break;
            case Arena.ChallengeEnemy.Type.Blackbeard:
                appearance = AppearanceBlackbeard;
                break;
            case Arena.ChallengeEnemy.Type.Chef:
                appearance = AppearanceChef;
                break;
            case Arena.ChallengeEnemy.Type.Cook:
                appearance = AppearanceCook;
                break;
            case Arena.ChallengeEnemy.Type.Pimp:
                appearance = AppearancePimp;
                break;
        }

        return appearance;
    }

    public static Arena.ChallengeEnemy.Type GetRandomBasicAppearance()
    {
        // The integer Random.Range excludes its upper bound, so choice is 0 to 3 and the final
        // fallback is never reached.
        int choice = Random.Range(0, 4);
        if (choice == 0)
        {
            return Arena.ChallengeEnemy.Type.Biker;
        }
        if (choice == 1)
        {
            return Arena.ChallengeEnemy.Type.Disco;
        }
        if (choice == 2)
        {
            return Arena.ChallengeEnemy.Type.Prisoner;
        }
        if (choice == 3)
        {
            return Arena.ChallengeEnemy.Type.Pirate;
        }
        return Arena.ChallengeEnemy.Type.Biker;
    }

    /// <summary>
    /// Spawns at the origin with no holder or parent; of the instance flags only
    /// canBePickedUpByEnemies is set, giving a mask of 8.
    /// </summary>
    public static void CreateWeapon(Weapon weapon)
    {
        EntityManager.CreateWeapon(weapon, JALVIRIOMath.Vector3Zero, JALVIRIOMath.QuaternionIdentity, 0, 0, 0, false, false, true, false);
    }

    public static void CreateWeapon(Weapon weapon, Vector3 position, Quaternion rotation, ulong playerID = 0, uint enemyNetworkID = 0, uint parentID = 0, bool fixedJoint = false, bool kinematicBeforePickup = false, bool canBePickedUpByEnemies = true, bool unbreakable = false)
    {
        // Null when the weapon is not in allWeapons, because the path comes from the parallel
        // allWeaponPaths array.
        string path = Instance.GetWeaponResourcePath( weapon );

        // The payload order must match the parameters of OnNetWeaponSpawn after the prefab;
        // pickedUpByEnemyFirst is always sent as false.
        NetObjectManager.Instantiate(PTTRNet.RCC_WeaponSpawn, path, false, new object[] { position, rotation, playerID, enemyNetworkID, parentID, EntityManager.CreateWeaponInstanceBoolsMask(fixedJoint, kinematicBeforePickup, false, canBePickedUpByEnemies, unbreakable) });
    }

    public static void CreateWeapon(string weaponpath, Vector3 position, Quaternion rotation, ulong playerID = 0, uint enemyNetworkID = 0, uint parentID = 0, bool fixedJoint = false, bool kinematicBeforePickup = false, bool canBePickedUpByEnemies = true, bool unbreakable = false)
    {
        NetObjectManager.Instantiate(PTTRNet.RCC_WeaponSpawn, weaponpath, false, new object[] { position, rotation, playerID, enemyNetworkID, parentID, EntityManager.CreateWeaponInstanceBoolsMask(fixedJoint, kinematicBeforePickup, false, canBePickedUpByEnemies, unbreakable) });
    }
    

    /// <summary>
    /// Must run before any queued WeaponAssignment for the local player, which reads MainPlayer;
    /// the transform and collider are cached for other code.
    /// </summary>
    public static void SetPlayer(PTTRPlayer player)
    {
        CharacterManager.player = player;
        EntityManager.MainPlayer = player;
        EntityManager.MainPlayerTransform = player.transform;
        EntityManager.MainPlayerCollider = player.GetComponent<Collider>();
    }

    /// <summary>
    /// Blunt hit effect, optionally mirrored to other peers as effect code 0. The direction travels
    /// in the xyz of a Quaternion with w = 0 only as a carrier, and the parent is sent as its TNet
    /// uid, or 0 when it has none.
    /// </summary>
    public static void BluntWoundEffect( Transform parent, Vector3 position, Vector3 direction, bool sync = true)
    {
        if (sync)
        {
            TNet.TNObject tnParent = parent.GetComponent<TNet.TNObject>();
            uint parentUid = 0;
            if (tnParent != null)
            {
                parentUid = tnParent.uid;
            }
            NetworkManager.Instance.TNObjectSendMessage(false, NetworkManager.SendTarget.Others, false, null, NetObjectManager.GetTNObject(), PTTRNet.RFC_SyncEntityEffect, new object[] { parentUid, position, new Quaternion( direction.x, direction.y, direction.z, 0 ), (byte) 0 });
        }

        // Moved 0.1 units along the hit direction and parented to the struck transform so the
        // particles follow it.
        GameObject go = (GameObject)GameObject.Instantiate(Instance.bluntHitParticles, position + (direction * 0.1f), Quaternion.LookRotation(direction));
        go.transform.parent = parent;
    }

    /// <summary>
    /// Same as BluntWoundEffect but with the minor particles and effect code 1.
    /// </summary>
    public static void BluntWoundEffectMinor(Transform parent, Vector3 position, Vector3 direction, bool sync = true )
    {
        if (sync)
        {
            TNet.TNObject tnParent = parent.GetComponent<TNet.TNObject>();
            uint parentUid = 0;
            if (tnParent != null)
            {
                parentUid = tnParent.uid;
            }
            NetworkManager.Instance.TNObjectSendMessage(false, NetworkManager.SendTarget.Others, false, null, NetObjectManager.GetTNObject(), PTTRNet.RFC_SyncEntityEffect, new object[] { parentUid, position, new Quaternion(direction.x, direction.y, direction.z, 0), (byte)1 });
        }

        GameObject go = (GameObject)GameObject.Instantiate(Instance.bluntHitMinorParticles, position + (direction * 0.1f), Quaternion.LookRotation(direction));
        go.transform.parent = parent;
    }

    /// <summary>
    /// Local only; nothing is sent over the network and the effect is not parented.
    /// </summary>
    public static void BloodExplosionEffect( Vector3 position, bool head = false)
    {
        GameObject.Instantiate(head ? Instance.bloodExplosionHead : Instance.bloodExplosion, position, Quaternion.identity);
    }

    public static void BloodExplosionEffectDirectional(Vector3 position, Vector3 direction, bool head = false)
    {
        GameObject.Instantiate(head ? Instance.bloodExplosionHeadDirectional : Instance.bloodExplosionDirectional, position, Quaternion.LookRotation(direction));
    }

    /// <summary>
    /// Effect code 2 carries no parent (uid 0) and sends the rotation as is; the sound and push
    /// effect always play locally, whether or not sync is set.
    /// </summary>
    public static void CreateShockwaveEffect(Vector3 position, Quaternion rotation, bool sync = true  )
    {
        if (sync)
        {
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, NetObjectManager.GetTNObject(), PTTRNet.RFC_SyncEntityEffect, new object[] { (uint)0, position, rotation, (byte)2 });
        }

        JALVIRIOSoundManager.PlayOneShot2D( "Power1Used", position, JALVIRIOSoundManager.SoundType.Effect );

        Instantiate( Instance.pushEffect, position, rotation);
    }

    /// <summary>
    /// Effect code 3 sends the enemy's network id, so enemy must be non-null when sync is true;
    /// locally the beam is parented to the enemy when there is one.
    /// </summary>
    public static void CreateSmiteBeamEffect(Vector3 position, Quaternion rotation, Enemy enemy, bool sync = true)
    {
        if (sync)
        {
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, NetObjectManager.GetTNObject(), PTTRNet.RFC_SyncEntityEffect, new object[] { enemy.GetNetworkID(), position, rotation, (byte)3 });
        }

        JALVIRIOSoundManager.PlayOneShot("SmiteBeam", position, null, 1.0f, 1.0f, 200.0f, 0.5f, false, JALVIRIOSoundManager.SoundType.Effect);
        GameObject go = (GameObject)Instantiate(Instance.smiteBeam, position, rotation);
        if (enemy)
        {
            go.transform.parent = enemy.transform;
        }
    }

    public static void SetEnemyOnFire(Enemy enemy)
    {
    }


#region Network Methods
    /// <summary>
    /// The object array must keep the same order and types as the OnNetEnemySpawn parameters after
    /// the prefab.
    /// </summary>
    private static void NetEnemySpawn( string enemyType, Vector3 position, Quaternion rotation, short enemySettingsIndex, short enemyAppearanceIndex, short weaponIndex, Enemy.AdditionalSpawnInfo additionalSpawnInfo, int enemyIndex, int randomSeed = -1 )
    {
        NetObjectManager.Instantiate(PTTRNet.RCC_EnemySpawn, enemyType, false, new object[] { position, rotation, enemySettingsIndex, enemyAppearanceIndex, weaponIndex, additionalSpawnInfo, enemyIndex, randomSeed } );
    }


    /// <summary>
    /// RCC handler run on each peer for an enemy spawn: the prefab comes from the resource name and
    /// the rest from the payload of NetEnemySpawn.
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    [TNet.RCC((int)PTTRNet.RCC_EnemySpawn)]
    public static GameObject OnNetEnemySpawn(GameObject goPrefab, Vector3 pos, Quaternion rot, short enemySettingsIndex, short enemyAppearanceIndex, short weaponIndex, Enemy.AdditionalSpawnInfo additionalSpawnInfo, int enemyIndex, int randomSeed)
    {
        return OnNetEnemySpawnActual(goPrefab, pos, rot, enemySettingsIndex, enemyAppearanceIndex, weaponIndex, additionalSpawnInfo, enemyIndex, randomSeed);
    }

    /// <summary>
    /// The static Enemy fields written here carry the per-spawn setup, so they must be set before
    /// Instantiate below.
    /// </summary>
    static GameObject OnNetEnemySpawnActual(GameObject goPrefab, Vector3 pos, Quaternion rot, short enemySettingsIndex, short enemyAppearanceIndex, short weaponIndex, Enemy.AdditionalSpawnInfo additionalSpawnInfo, int enemyIndex, int randomSeed)
    {
        if (goPrefab == null)
        {
            Debug.LogError("Could not find object to create");
            return null;
        }

        //this way we do not create a makinecontrol and then destory it later in the enemy setup process
        DontSyncEnemy = true;
        
        EnemySettings settings = Instance.EnemySettingsFromIndex(enemySettingsIndex);
        //If we do specify a setting object, make a copy of it
        if (settings != null)
        {
            Enemy.readFromInstanceSettings = true;        //used as a flag to read all fields in the instance settings, marks this as a static call in some way
            Enemy.EnemyInstanceSettings selectedSettings = new Enemy.EnemyInstanceSettings { };  //new instance for settings
            EnemySettings.Copy(ref settings.enemyInstanceSettings, ref selectedSettings); //copy all the fields from the enemy settings to the new instance
            Enemy.instanceSettings = selectedSettings; //load the instance settings object with these values on the actual static object
     
            EnemyAppearance appearance = Instance.EnemyAppearanceFromIndex(enemyAppearanceIndex);
            //Again since this creation process is only for one enemy we do not need to copy it
            if (appearance != null)
            {
                Enemy.instanceSettings.appearance = appearance;
            }
        }

        // With no extra info the faction and non-combat animation are left as they are.
        // short.MaxValue clears the animation, a negative index keeps the current one, and other
        // values are looked up, giving null when out of range.
        if (additionalSpawnInfo != null)
        {
            
            Enemy.instanceSettings.faction = additionalSpawnInfo.faction;

            //Handle this within the entity manager rather than passing an object
            if (additionalSpawnInfo.nonCombatAnimation == short.MaxValue)
            {
                Enemy.instanceSettings.nonCombatAnimaton = null;
            }
            else if( additionalSpawnInfo.nonCombatAnimation >= 0 )
            {
                Enemy.instanceSettings.nonCombatAnimaton = Instance.EnemyNonCombatAnimationFromIndex(additionalSpawnInfo.nonCombatAnimation);
            }
            
        }
        
        // Seeding just before the arena or UGC setup gives every peer that gets the same seed the
        // same random choices; the default -1 is also a fixed seed.
        if (GameManager.IsArena)
        {
            Random.InitState(randomSeed);
            Arena.SetupSettingsForEnemy(enemyIndex);
        }
        else if(GameManager.IsUGC)
        {
            Random.InitState(randomSeed);
            LevelEditorPlay.SetupSettingsForEnemy(enemyIndex);
        }


        // Stored in every mode, even though Unity's random state is seeded only for arena and UGC.
        Enemy.EnemyRandomSeed = randomSeed;

        //create our enemy from prefab
        GameObject go = Instantiate(goPrefab, pos, rot) as GameObject;
        Enemy enemy = go.GetComponent<Enemy>();
        // A weaponIndex of -1, or any out-of-range value, gives null and leaves the prefab's
        // default weapon unchanged.
        Weapon weapon = Instance.WeaponFromIndex(weaponIndex);
        if (weapon != null)
        {
            enemy.defaultWeapon = weapon;
        }
        


        if (GameManager.IsArena)
        {
            Arena.SetupEnemy(enemyIndex, enemy);
        }
        else if (GameManager.IsUGC)
        {
            LevelEditorPlay.SetupEnemy(enemyIndex, enemy);
        }
        DontSyncEnemy = false;


        // Runs after the arena or UGC setup so the synced state includes those changes.
        enemy.SerializeAndSync();
        return go;
    }

    [TNet.RCC((int)PTTRNet.RCC_WeaponSpawn)]
    [Beebyte.Obfuscator.Skip]
    public static GameObject OnNetWeaponSpawn( GameObject goPrefab, Vector3 pos, Quaternion rot, ulong playerIDToPickUp, uint enemyIDToPickUp, uint parentID, byte instanceBools1 )
    {
        if (goPrefab == null)
        {
            Debug.LogError("Could not find object to create");
            return null;
        }

        // Spawned at pos and rot in world space first; when a parent is found, the same values are
        // applied again as local offsets.
        GameObject go = Instantiate(goPrefab, pos, rot) as GameObject;

        // parentID 0 means no parent; an unknown id only logs an error and the weapon stays at the
        // world pose.
        if (parentID != 0)
        {
            GameObject parentGo = GetGameObjectFromTNetID(parentID);
            if (parentGo)
            {
                go.transform.parent = parentGo.transform;
                go.transform.localPosition = pos;
                go.transform.localRotation = rot;
            }
            else
            {
                Debug.LogError("Could not for parent for weapon on spawn with ID: " + parentID);
            }

            
        }

        Weapon weapon = go.GetComponent<Weapon>();

        if (weapon != null)
        {
            //this will be set by JALVIRIORigidBodyPickupWeapon Owner that all users have established
            weapon.SetFixedJoint( ((instanceBools1 & WeaponInstanceBools1_FixedJoint) == WeaponInstanceBools1_FixedJoint) );
            // Each flag is tested with its own bit, so a mask of 9 (bits 1 and 8) gives a fixed
            // joint and enemy pickup but no kinematic state and no unbreakable setting.
            weapon.SetKinematicBeforePickup( ((instanceBools1 & WeaponInstanceBools1_KinematicBeforePickup) == WeaponInstanceBools1_KinematicBeforePickup) );
            weapon.canBePickedUpByEnemies = ((instanceBools1 & WeaponInstanceBools1_CanBePickedUpByEnemies) == WeaponInstanceBools1_CanBePickedUpByEnemies);
            weapon.unbreakable = ((instanceBools1 & WeaponInstanceBools1_Unbreakable) == WeaponInstanceBools1_Unbreakable);


            // Queued for LateUpdate rather than applied here.
            WeaponAssignment assign = new WeaponAssignment(weapon, playerIDToPickUp, enemyIDToPickUp);
            WeaponAssignments.Add(assign);
        }
        else
        {
            Debug.LogError("weapon is null in OnNewWeaponSpawn " + goPrefab.name );
        }
        
        return go;
    }

    #endregion

    /// <summary>
    /// One bit per flag in a single byte, with values 1, 2, 4, 8 and 16;
    /// CreateWeaponInstanceBoolsMask builds the byte and OnNetWeaponSpawn reads it.
    /// </summary>
    const byte WeaponInstanceBools1_FixedJoint = (1 << 0);
    const byte WeaponInstanceBools1_KinematicBeforePickup = (1 << 1);
    const byte WeaponInstanceBools1_PickedUpByEnemyFirst = (1 << 2);
    const byte WeaponInstanceBools1_CanBePickedUpByEnemies = (1 << 3);
    const byte WeaponInstanceBools1_Unbreakable = (1 << 4);


    /// <summary>
    /// Scales for the simple button outline: the outer shell grows to 1.15 and the inner copy is
    /// set to 0.975 of the source renderer.
    /// </summary>
    private static Vector3 SimpleScale = new Vector3(1.15f, 1.15f, 1.15f);
    private static Vector3 SimpleScaleChild = new Vector3( 0.975f, 0.975f, 0.975f);


    #region Network indices and lookup


    //The call to create enemies actually sends the index of the derived enemy settings file and the emeny appearance file etc
    //this way, through the network, the enemies will have the same settings and certainly the same appearance betwen clients
    //players must have these files loaded at all times in the arrays same for weapons
    public short EnemySettingsIndex( EnemySettings enemySetting)
    {
        // Linear search by reference: the first match wins, and -1 means not found, which the
        // receiving side turns back into null.
        short settingsIndex = -1;
        int settingsCount = enemySettings.Length;
        for( short i = 0; i < settingsCount; ++i )
        {
            if (enemySettings[i] == enemySetting)
            {
                settingsIndex = i;
                break;
            }
        }

        return settingsIndex;
    }

    public short EnemyAppearanceIndex(EnemyAppearance enemyAppearance)
    {
        short appearanceIndex = -1;
        int appearanceCount = enemyAppearances.Length;
        for (short i = 0; i < appearanceCount; ++i)
        {
            if (enemyAppearances[i] == enemyAppearance)
            {
                appearanceIndex = i;
                break;
            }
        }

        return appearanceIndex;
    }

    public short WeaponIndex(Weapon weapon)
    {
        short weaponIndex = -1;
        int weaponCount = allWeapons.Length;
        for (short i = 0; i < weaponCount; ++i)
        {
            if (allWeapons[i] == weapon)
            {
                weaponIndex = i;
                break;
            }
        }
        return weaponIndex;
    }

    public short EnemyNonCombatAnimationIndex(EnemyNonCombatAnimation enemyNonCombatAnimation)
    {
        short nonCombatAnimationIndex = -1;
        int animCount = allNonCombatAnimations.Length;
        for (short i = 0; i < animCount; ++i)
        {
            if (allNonCombatAnimations[i] == enemyNonCombatAnimation)
            {
                nonCombatAnimationIndex = i;
                break;
            }
        }
        return nonCombatAnimationIndex;
    }

    /// <summary>
    /// Bounds check that turns -1 and any stale or out-of-range index into null instead of
    /// throwing.
    /// </summary>
    public EnemySettings EnemySettingsFromIndex(short enemySettingsIndex)
    {
        EnemySettings settings = null;
        if (enemySettingsIndex >= 0 && enemySettingsIndex < enemySettings.Length)
        {
            settings = enemySettings[enemySettingsIndex];
        }
        return settings;
    }

    public EnemyAppearance EnemyAppearanceFromIndex(short enemyAppearanceIndex)
    {
        EnemyAppearance appearance = null;
        if (enemyAppearanceIndex >= 0 && enemyAppearanceIndex < enemyAppearances.Length)
        {
            appearance = enemyAppearances[enemyAppearanceIndex];
        }
        return appearance;
    }

    public Weapon WeaponFromIndex(short weaponIndex)
    {
        Weapon weapon = null;
        if (weaponIndex >= 0 && weaponIndex < allWeapons.Length)
        {
            weapon = allWeapons[weaponIndex];
        }
        return weapon;
    }

    /// <summary>
    /// Returns null when the weapon is not listed; the index found in allWeapons is used directly
    /// on allWeaponPaths.
    /// </summary>
    public string GetWeaponResourcePath( Weapon weapon )
    {
        string path = null;
        int weaponsCount = allWeapons.Length;

        for ( int i = 0; i < weaponsCount; ++i )
        {
            if (allWeapons[i] == weapon)
            {
                path = allWeaponPaths[i];
                break;
            }
        }

        return path;
    }

    /// <summary>
    /// Takes an int but is called with the short from AdditionalSpawnInfo; out-of-range values give
    /// null.
    /// </summary>
    public EnemyNonCombatAnimation EnemyNonCombatAnimationFromIndex(int enemyNonCombatAnimationIndex)
    {
        EnemyNonCombatAnimation nca = null;
        if (enemyNonCombatAnimationIndex >= 0 && enemyNonCombatAnimationIndex < allNonCombatAnimations.Length)
        {
            nca = allNonCombatAnimations[enemyNonCombatAnimationIndex];
        }
        return nca;
    }


    #endregion
    public static void Shockwave(Vector3 position, float forceMin, float forceMax, float range, IEnemyTarget targetThisIfHit)
    {
    }

	/// <summary>
	/// Searches only the channel in TNManager.lastChannelID and returns null when no object there
	/// has this uid.
	/// </summary>
	public static UnityEngine.GameObject GetGameObjectFromTNetID(uint id)
	{
		TNet.TNObject tno = TNet.TNObject.Find(TNet.TNManager.lastChannelID, id);
		
		if (tno)
		{
			return tno.gameObject;
		}

		return null;
	}

	public static TNet.TNObject GetTNObjectFromTNetID(uint id)
	{
		TNet.TNObject tno = TNet.TNObject.Find(TNet.TNManager.lastChannelID, id);
		return tno;
	}

    /// <summary>
    /// Turns the flags into one byte for the spawn payload; for example a fixed joint with enemy
    /// pickup gives 1 | 8 = 9.
    /// </summary>
    public static byte CreateWeaponInstanceBoolsMask( bool useFixedJoint, bool kinematicBeforePickup, bool pickedUpByEnemyFirst, bool canBePickedUpByEnemies, bool unbreakable )
    {
        byte mask = 0;

        if ( useFixedJoint )
            mask |= WeaponInstanceBools1_FixedJoint;
        if ( kinematicBeforePickup )
            mask |= WeaponInstanceBools1_KinematicBeforePickup;
        if ( pickedUpByEnemyFirst )
            mask |= WeaponInstanceBools1_PickedUpByEnemyFirst;

        if ( canBePickedUpByEnemies )
            mask |= WeaponInstanceBools1_CanBePickedUpByEnemies;
        if ( unbreakable )
            mask |= WeaponInstanceBools1_Unbreakable;

        return mask;
    }

    public static Material GetNoSpecMaterialReplacement(Material mat)
    {
        // The starting value is replaced by TryGetValue, which writes its out parameter in every
        // case.
        Material replacement = mat;

        // A null material would make the dictionary lookup throw; otherwise materials with no
        // mapping are returned unchanged.
        if (!NoSpecMaterialsMap.TryGetValue(mat, out replacement))
        {
            return mat;
        }

        return replacement;
    }



}
