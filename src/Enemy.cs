/*
 * Runs one fighting character: an externally driven update picks a hostile target, steers the
 * transform by hand with acceleration, separation and its own gravity, and moves a timed swing
 * from wind-up to strike to recovery. Damage, knockdown, shock, fire, arm cuts and face clutches
 * all write the timers and flags that this update reads, and most of them start combat if it has
 * not begun. Spawn settings arrive through static fields that Awake copies once, and the enemy's
 * own random rolls go through a seeded System.Random. On the host, changes go out as remote calls;
 * elsewhere those calls set fields directly and the update only blends towards the last synced
 * position and rotation.
 */
using UnityEngine;
using System.Collections.Generic;
using TNet;

// A character of the level: idles in its non-combat animation until a fight starts, then picks someone hostile
// (a player or an enemy of another faction), walks up to them and swings with its weapon or fists.
// The enemy moves itself, not through its NavMeshAgent.
// EnemyManager drives it (DoUpdate, DoLateUpdate, FireUpdate); the host decides, clients follow through the RFCs below.
public class Enemy : MonoBehaviour, IEnemyTarget
{
	//----------------------------------------------------------------
	// Nested types
	//----------------------------------------------------------------

	[System.Serializable]
	public class EnemyInstanceSettings
	{
		/// <summary>
		/// Template asset: ApplySettings instantiates a separate copy of it for each enemy.
		/// </summary>
		public EnemyNonCombatAnimation nonCombatAnimaton;
		public EnemyAppearance appearance;
		/// <summary>
		/// Base health; ApplySettings doubles it under the HardEnemies modifier and clamps it to at
		/// least 0.01, so 1 becomes 2 on hard.
		/// </summary>
		public float health = 1f;
		/// <summary>
		/// MoveSpeed uses this only when it is above zero; zero or less falls back to the shared
		/// MaxSpeed.
		/// </summary>
		public float overrideSpeed = 0f;
		public float attackDamageMultiplier = 1f;
		/// <summary>
		/// Divides the wind-up, recovery and between-attack times, clamped to at least 0.1: 2
		/// halves them, and 0 acts as 0.1, ten times slower.
		/// </summary>
		public float attackSpeedMultiplier = 1f;
		public float thrownDamageMultiplier = 1f;
		/// <summary>
		/// Applied in Damage only when the attacker resolves to another Enemy, not to players, fire
		/// or null attackers.
		/// </summary>
		public float enemyReceivedDamageMultiplier = 1f;
		/// <summary>
		/// Added to the target's attack distance in AttackDistance, so it moves the approach stop
		/// point, the lunge range and the strike reach together.
		/// </summary>
		public float extraAttackRange = 0f;
		/// <summary>
		/// Scales only the per-frame burn damage in FireUpdate.
		/// </summary>
		public float fireDamageReceivedMultiplier = 1f;
		public bool canBeKnockedDown = true;
		/// <summary>
		/// Read only by DoKnockdown; Die drops the weapon whatever this says.
		/// </summary>
		public bool dropsWeaponOnKnockDown = true;
		public bool bonesCantBreakWhileAlive = false;
		public bool survivesBrainDamage = false;
		/// <summary>
		/// Consulted only for the first target this enemy ever picks.
		/// </summary>
		public bool attackPlayerFirst = false;
		public bool canPickUpWeapons = true;
		public EmotionalState emotionalState = EmotionalState.Calm;
		public bool addPowerOnDeath = true;
		/// <summary>
		/// Start ragdolls the enemy and keeps it down until StartCombatAnimation schedules a get-up
		/// 0.5 to 1.5 s later.
		/// </summary>
		public bool ragdolledAtStart = false;
		/// <summary>
		/// Works both ways: an enemy with this set targets back whoever targets it, and in Damage
		/// it switches to a hostile enemy attacker even while it has a valid target.
		/// </summary>
		public bool targetsTargetThis = false;
		/// <summary>
		/// A fixed delay that replaces the random one in ScheduleNextAttack; the boxer and
		/// attack-speed scaling still apply.
		/// </summary>
		public float swingEverySeconds = 0f;
		/// <summary>
		/// Seconds after a player target was set before ChooseTarget looks for someone else; zero
		/// or less disables it.
		/// </summary>
		public float stopChasingPlayerAfterTime = 0f;
		/// <summary>
		/// Boxer locomotion state, attack delays times 0.75, and no weapon searching.
		/// </summary>
		public bool boxer = false;
		/// <summary>
		/// Shows the boxingGloves objects and halves unarmed damage.
		/// </summary>
		public bool boxerGloves = false;
		public bool explodeOnHits = false;
		public ExtraObject[] extraObjects;
		/// <summary>
		/// -1 by default; ApplySettings may replace it with the player faction under the
		/// RandomFriends modifier.
		/// </summary>
		public int faction = -1;
	}

	// Sent with a spawn: -1 keeps the settings' value, short.MaxValue means no non-combat animation.
	[System.Serializable]
	public class AdditionalSpawnInfo
	{
		public short nonCombatAnimation = -1;
		public short faction = -1;
	}

	/// <summary>
	/// An optional attachment rolled once in AddExtraObjects: it is kept when the roll in [0,1) is
	/// below chance, so 1 keeps it every time and 0 drops it every time.
	/// </summary>
	[System.Serializable]
	public class ExtraObject
	{
		public ExtraEnemyObject extraEnemyObject;
		[Range(0f, 1f)]
		public float chance = 1f;
	}

	/// <summary>
	/// Face material for the renderer named Head, plus body materials drawn from when the
	/// appearance forces none.
	/// </summary>
	[System.Serializable]
	public class HeadMaterialGroup
	{
		public Material face;
		public BodyMaterialGroup[] randomBodyMaterials;
	}

	[System.Serializable]
	public class BodyMaterialGroup
	{
		public Material nonVoxelMaterial;
	}

	public enum BodyType
	{
		Normal,
		BigGuy,
		Muscles,
		Any
	}

	/// <summary>
	/// From CharacterManager.GetRelation(faction): Hostile enemies go for players, Neutral ones
	/// only once provoked, and Friendly ones refuse player targets in SetTarget.
	/// </summary>
	public enum PlayerRelation
	{
		Hostile,
		Neutral,
		Friendly
	}

	/// <summary>
	/// Angry picks attack delays from the shorter Angry range.
	/// </summary>
	public enum EmotionalState
	{
		Calm,
		Angry
	}

	/// <summary>
	/// None is idle; WindUp runs from StartAttack until Strike; Recover runs until the next attack
	/// is scheduled.
	/// </summary>
	enum AttackPhase
	{
		None,
		WindUp,
		Recover
	}

	//----------------------------------------------------------------
	// Tuning
	//----------------------------------------------------------------

	const float EnemyAttackDistance = 1.1f;
	/// <summary>
	/// Added to the attack distance at the strike, so a target that stepped back a little during
	/// the wind-up is still hit: 1.1 becomes 1.45.
	/// </summary>
	const float AttackReachTolerance = 0.35f;
	/// <summary>
	/// Seconds at attack speed 1; with a multiplier of 1.5 the wind-up lasts 0.3 s.
	/// </summary>
	const float AttackWindUpTime = 0.45f;
	const float AttackRecoverTime = 0.5f;
	/// <summary>
	/// Vertical gap beyond which a strike misses, whatever the horizontal distance.
	/// </summary>
	const float MaxAttackHeightDifference = 1.5f;
	/// <summary>
	/// Half-angle of the cone in front of the enemy that a strike can land in.
	/// </summary>
	const float MaxAttackAngle = 45f;
	const float UnarmedDamageMin = 0.25f;
	const float UnarmedDamageMax = 0.4f;
	const float UnarmedKnockbackForce = 150f;
	/// <summary>
	/// Player hits are scaled down: an unarmed 0.4 hit reaches the player as 0.1.
	/// </summary>
	const float PlayerDamageScale = 0.25f;
	const float BoxerAttackDelayMultiplier = 0.75f;
	const float BoxerGlovesDamageMultiplier = 0.5f;
	/// <summary>
	/// An attack may begin when the target is up to this much beyond attack distance, and then
	/// lunges to close the gap.
	/// </summary>
	const float LungeDistance = 1f;
	/// <summary>
	/// Lunge speed is twice MoveSpeed, for LungeTime seconds.
	/// </summary>
	const float LungeSpeedMultiplier = 2f;
	const float LungeTime = 0.3f;
	/// <summary>
	/// Degrees per second for every turn the enemy makes.
	/// </summary>
	const float TurnSpeed = 540f;
	/// <summary>
	/// Velocity change per second squared: from rest to the default MaxSpeed of 4 takes 0.2 s.
	/// </summary>
	const float Acceleration = 20f;
	const float ArriveDistance = 0.2f;
	const float Gravity = 9.81f;
	/// <summary>
	/// Other enemies closer than this on the ground plane push this one away.
	/// </summary>
	const float AvoidRadius = 0.8f;
	const float TargetCheckInterval = 1f;
	const float WeaponSearchInterval = 1f;
	const float WeaponSearchRange = 8f;
	const float PickUpDistance = 1f;
	const float PickUpTime = 0.8f;
	const float KnockdownTimeMin = 2.5f;
	const float KnockdownTimeMax = 4f;
	const float GetUpTime = 1.25f;
	/// <summary>
	/// Burn length, and also the wait after a burn before fire can spread back onto this enemy.
	/// </summary>
	const float FireDuration = 8f;
	/// <summary>
	/// Over a full burn this is 1.2 health at multiplier 1.
	/// </summary>
	const float FireDamagePerSecond = 0.15f;
	const float FireSpreadDistance = 1.2f;
	/// <summary>
	/// Rolled once per second for each nearby enemy that can catch fire.
	/// </summary>
	const float FireSpreadChancePerSecond = 0.5f;
	const float FaceClutchTime = 1.5f;
	const float ArmCutTime = 1.2f;
	const float HeadLookDistance = 6f;
	const float HeadLookHeight = 1.6f;
	const float MaxHeadLookAngle = 70f;
	/// <summary>
	/// Weight per second, so the head reaches full look in about a third of a second.
	/// </summary>
	const float HeadLookBlendSpeed = 3f;
	const float LeftHandedChance = 0.15f;
	const float PowerOnDeath = 4f;
	/// <summary>
	/// Seconds between movement messages, ten per second.
	/// </summary>
	const float MovementSyncInterval = 0.1f;
	/// <summary>
	/// Client blend factor per frame is dt times this: about 0.17 at 60 fps.
	/// </summary>
	const float ClientSmoothing = 10f;
	/// <summary>
	/// Animator layer indices used by the CrossFade and SetLayerWeight calls.
	/// </summary>
	const int CombatAnimationLayer = 0;
	const int ImpactAnimationLayer = 1;
	const int NonCombatAnimationLayer = 2;

	//----------------------------------------------------------------
	// Statics
	//----------------------------------------------------------------

	// Spawn hand-off: set both, then instantiate; Awake reads them (and clears the flag).
	public static bool readFromInstanceSettings = false;
	public static EnemyInstanceSettings instanceSettings = new EnemyInstanceSettings();

	// Set by DifficultyManager.
	public static float MaxSpeed = 4f;
	/// <summary>
	/// UpdateAnimatorSpeed multiplies planar speed by this, so with the defaults a walk at 4 reads
	/// as Speed 1; changing MaxSpeed alone skews it.
	/// </summary>
	public static float MaxSpeedRCP = 1f / 4f;
	/// <summary>
	/// Seconds between attacks, before the boxer and attack-speed scaling.
	/// </summary>
	public static float MinTimeBetweenAttacks = 0.4f;
	public static float MaxTimeBetweenAttacks = 2.8f;
	public static float MinTimeBetweenAttacksAngry = 0.1f;
	public static float MaxTimeBetweenAttacksAngry = 2f;

	public static AnimatorCullingMode EnemyFullCullMode = AnimatorCullingMode.CullUpdateTransforms;

	// Seed for the next enemy's own random numbers (the same on every machine); used once.
	public static int EnemyRandomSeed = -1;

	/// <summary>
	/// Animator hashes are computed once here; impact and pick-up states are hashed per call from
	/// built strings instead.
	/// </summary>
	static readonly int AttackHash = Animator.StringToHash("Attack");
	static readonly int StartCombatHash = Animator.StringToHash("StartCombat");
	static readonly int ShockHash = Animator.StringToHash("Shock");
	static readonly int SpeedHash = Animator.StringToHash("Speed");
	static readonly int ArmedHash = Animator.StringToHash("Armed");
	static readonly int LeftHandedHash = Animator.StringToHash("LeftHanded");
	static readonly int InCombatHash = Animator.StringToHash("InCombat");
	static readonly int OneHandFaceClutchHash = Animator.StringToHash("one_hand_face_clutch");
	static readonly int TwoHandFaceClutchHash = Animator.StringToHash("two_hand_face_clutch");
	static readonly int ArmCutLeftHash = Animator.StringToHash("arc_cut_reaction_left");
	static readonly int ArmCutRightHash = Animator.StringToHash("arc_cut_reaction_right");

	//----------------------------------------------------------------
	// Fields
	//----------------------------------------------------------------

	[SerializeField] EnemyInstanceSettings settings = new EnemyInstanceSettings();

	/// <summary>
	/// Optional; Awake fills hips and head from the humanoid Animator when they are left empty.
	/// </summary>
	[Header("Rig")]
	public Transform hipsTransform;
	public Transform headTransform;
	/// <summary>
	/// WeaponHand picks one of these by handedness and falls back to the root transform when it is
	/// missing.
	/// </summary>
	public Transform handTransformLeft;
	public Transform handTransformRight;
	public Transform fingerTransformLeft;
	public Transform fingerTransformRight;
	public GameObject[] boxingGloves;

	[Header("Behaviour")]
	public Weapon defaultWeapon;
	/// <summary>
	/// Before combat the enemy walks here at half speed, then turns to match its rotation.
	/// </summary>
	public Transform startTarget;
	public bool leftHanded = false;
	/// <summary>
	/// Separation is added only in combat, while avoiding is set and not while lunging.
	/// </summary>
	public bool DoAvoidance = true;
	/// <summary>
	/// Turns on the height following and falling that Move does itself.
	/// </summary>
	public bool ApplyGravityToNavAgent = true;

	/// <summary>
	/// On the host Damage lowers it; elsewhere NetSyncHealth overwrites it.
	/// </summary>
	[System.NonSerialized] public float health;
	/// <summary>
	/// Health right after ApplySettings, including the HardEnemies doubling.
	/// </summary>
	[System.NonSerialized] public float originalHealth;
	[System.NonSerialized] public int faction = -1;
	/// <summary>
	/// Copied from settings by ApplySettings; the combat code reads these fields instead of
	/// settings.
	/// </summary>
	[System.NonSerialized] public bool addPowerOnDeath = true;
	[System.NonSerialized] public bool canBeKnockedDown = true;
	[System.NonSerialized] public bool attackPlayerFirst = false;
	[System.NonSerialized] public bool survivesBrainDamage = false;
	[System.NonSerialized] public bool bonesCantBreakWhileAlive = false;
	[System.NonSerialized] public bool explodeOnHits = false;
	[System.NonSerialized] public float attackDamageMultiplier = 1f;
	[System.NonSerialized] public float thrownDamageMultiplier = 1f;
	[System.NonSerialized] public EnemyNonCombatAnimation nonCombatAnimaton;

	[System.NonSerialized] public bool isDead = false;
	[System.NonSerialized] public bool inCombat = false;
	[System.NonSerialized] public bool onFire = false;
	[System.NonSerialized] public bool allowHeadLook = true;
	/// <summary>
	/// While set, CanAttack is false; DoUpdate clears it once faceClutchEndTime passes.
	/// </summary>
	[System.NonSerialized] public bool inFaceClutchAnimation = false;
	[System.NonSerialized] public bool inArmCutAnimation = false;
	/// <summary>
	/// Consumed by the next DoUpdate, which moves the enemy to the reset point.
	/// </summary>
	[System.NonSerialized] public bool forcePositionReset = false;
	/// <summary>
	/// While above zero, a knocked-down enemy keeps postponing its get-up by half a second.
	/// </summary>
	[System.NonSerialized] public int numStuckBodyparts = 0;
	/// <summary>
	/// Set by PushHips to whichever body it pushed.
	/// </summary>
	[System.NonSerialized] public Rigidbody hips;
	// The enemy this one is finishing off: its hits count as kill shots.
	[System.NonSerialized] public Enemy killShotOnEnemy;
	// The zone this enemy waits for before it joins a fight.
	[System.NonSerialized] public EnemyTriggerZone triggerZone;

	Animator thisAnimator;
	/// <summary>
	/// Awake stops the agent moving the transform; Move only feeds it speed, destination and the
	/// position it computed.
	/// </summary>
	NavMeshAgent agent;
	Ragdoll ragdoll;
	TNObject tnObject;
	Rigidbody thisRigidbody;
	System.Random rng;

	/// <summary>
	/// Checked each DoUpdate and cleared when it is no longer held by this enemy.
	/// </summary>
	Weapon weapon;
	/// <summary>
	/// A weapon claimed for walking to; its claimed flag is cleared through ReleaseWeaponToPickUp.
	/// </summary>
	Weapon weaponToPickUp;
	/// <summary>
	/// Set by AddWeapon so Start does not add the default weapon again while a networked weapon is
	/// still being created.
	/// </summary>
	bool weaponRequested = false;
	IEnemyTarget target;
	/// <summary>
	/// Kill rewards the local player when this is null or is that player.
	/// </summary>
	IEnemyTarget lastAttacker;
	/// <summary>
	/// Limits the attackPlayerFirst and random-first-target rules to the first pick.
	/// </summary>
	bool hasHadTarget = false;
	/// <summary>
	/// Set whenever a player becomes the target; it lets a Neutral enemy go on attacking players.
	/// </summary>
	bool provokedByPlayer = false;
	bool hasLeftArm = true;
	bool hasRightArm = true;

	/// <summary>
	/// Planar velocity in units per second; every part of it is built with y at zero, and clients
	/// take it from sync messages.
	/// </summary>
	Vector3 velocity;
	/// <summary>
	/// Fallback spot for ResetPosition when the level has no reset point.
	/// </summary>
	Vector3 startPosition;
	/// <summary>
	/// Grows with gravity while the enemy is above its destination and resets once it walks along a
	/// path.
	/// </summary>
	float fallSpeed;
	bool moving = false;
	/// <summary>
	/// Toggled from outside by StartAvoiding and StopAvoiding.
	/// </summary>
	bool avoiding = true;
	bool navSnapDown = false;

	/// <summary>
	/// Below zero means no start is pending; otherwise DoUpdate calls BeginCombat once Time.time
	/// reaches it.
	/// </summary>
	float combatStartTime = -1f;
	float nextTargetCheckTime;
	float chaseStartTime;
	float nextAttackTime;
	AttackPhase attackPhase = AttackPhase.None;
	float attackPhaseEndTime;
	bool isLunging = false;
	float lungeEndTime;
	float nextWeaponSearchTime;
	/// <summary>
	/// Until this time UpdateCombat keeps the enemy standing still for the pick-up animation.
	/// </summary>
	float pickUpEndTime;

	bool knockedDown = false;
	/// <summary>
	/// Second stage of a knockdown: the ragdoll is off and the enemy plays its get-up until
	/// getUpTime.
	/// </summary>
	bool gettingUp = false;
	bool stayDownUntilCombat = false;
	/// <summary>
	/// Shared by both stages: the end of lying down, then the end of getting up.
	/// </summary>
	float getUpTime;
	/// <summary>
	/// Starts below any Time.time so IsShocked is false at first.
	/// </summary>
	float shockEndTime = -1f;
	/// <summary>
	/// Stays set after the burn ends, for the spread cooldown check in FireUpdate.
	/// </summary>
	float fireEndTime;
	float nextFireSpreadTime;
	float faceClutchEndTime;
	float armCutEndTime;
	float headLookWeight;
	/// <summary>
	/// Kept from the last hit with non-zero force; used for the death push and KilledFromFront.
	/// </summary>
	Vector3 lastHitDirection;

	float nextMovementSyncTime;
	/// <summary>
	/// Clients blend towards this; Teleport also sets it so the blend does not pull the enemy back.
	/// </summary>
	Vector3 syncPosition;
	Quaternion syncRotation;

	public bool IsKnockedDown { get { return knockedDown; } }
	public bool IsLunging { get { return isLunging; } }
	public Vector3 Velocity { get { return velocity; } }

	bool IsShocked { get { return Time.time < shockEndTime; } }
	float MoveSpeed { get { return settings.overrideSpeed > 0f ? settings.overrideSpeed : MaxSpeed; } }
	Transform WeaponHand
	{
		get
		{
			Transform hand = leftHanded ? handTransformLeft : handTransformRight;
			return hand != null ? hand : transform;
		}
	}
	/// <summary>
	/// Only the host sends state, and only for enemies that have a TNObject.
	/// </summary>
	bool ShouldSync { get { return NetworkManager.IsMultiplayerAndHost && !EntityManager.DontSyncEnemy && tnObject != null; } }

	//----------------------------------------------------------------
	// Setup
	//----------------------------------------------------------------

	void Awake()
	{
		thisAnimator = GetComponent<Animator>();
		agent = GetComponent<NavMeshAgent>();
		ragdoll = GetComponent<Ragdoll>();
		tnObject = GetComponent<TNObject>();
		thisRigidbody = GetComponent<Rigidbody>();

		// Any positive shared seed is used; zero or -1 falls back to a Unity random seed. The seed
		// is spent right away so the next enemy does not reuse it.
		rng = new System.Random(EnemyRandomSeed > 0 ? EnemyRandomSeed : Random.Range(1, int.MaxValue));
		EnemyRandomSeed = -1;

		// Cleared after the copy so later instantiations keep their own serialized settings.
		if (readFromInstanceSettings && instanceSettings != null)
		{
			EnemySettings.Copy(ref instanceSettings, ref settings);
			readFromInstanceSettings = false;
		}
		// Needs rng already made, because the RandomFriends roll uses it.
		ApplySettings();

		if (thisAnimator)
		{
			if (hipsTransform == null)
				hipsTransform = thisAnimator.GetBoneTransform(HumanBodyBones.Hips);
			if (headTransform == null)
				headTransform = thisAnimator.GetBoneTransform(HumanBodyBones.Head);
		}

		if (agent)
		{
			agent.updatePosition = false;
			agent.updateRotation = false;
		}

		// Handedness is rolled here, replacing the inspector value, and pushed to the Animator
		// through SetHandedness.
		leftHanded = RandomValue() < LeftHandedChance;
		SetHandedness(!leftHanded);

		ApplyAppearance(settings.appearance);
		bool hasExtraObjects = settings.extraObjects != null && settings.extraObjects.Length > 0;
		// Extra objects from settings win; the appearance's forced list is used only when settings
		// has none.
		AddExtraObjects(hasExtraObjects || settings.appearance == null ? settings.extraObjects : settings.appearance.forcedExtraObjects);

		if (boxingGloves != null)
		{
			for (int i = 0; i < boxingGloves.Length; i++)
			{
				if (boxingGloves[i])
					boxingGloves[i].SetActive(settings.boxerGloves);
			}
		}

		startPosition = transform.position;
		syncPosition = startPosition;
		syncRotation = transform.rotation;
	}

	void ApplySettings()
	{
		// HardEnemies doubles health: 1.5 becomes 3.
		float healthMultiplier = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.HardEnemies) ? 2f : 1f;
		health = Mathf.Max(0.01f, settings.health * healthMultiplier);
		originalHealth = health;

		faction = settings.faction;
		// Under RandomFriends each enemy has a 20% chance to join the player's faction.
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.RandomFriends) && RandomValue() < 0.2f)
			faction = (int)CharacterManager.Faction.Player;

		addPowerOnDeath = settings.addPowerOnDeath;
		canBeKnockedDown = settings.canBeKnockedDown;
		attackPlayerFirst = settings.attackPlayerFirst;
		survivesBrainDamage = settings.survivesBrainDamage;
		bonesCantBreakWhileAlive = settings.bonesCantBreakWhileAlive;
		explodeOnHits = settings.explodeOnHits;
		attackDamageMultiplier = settings.attackDamageMultiplier;
		thrownDamageMultiplier = settings.thrownDamageMultiplier;

		// Non-combat animations keep per-enemy state, so each enemy gets its own copy.
		nonCombatAnimaton = settings.nonCombatAnimaton ? Instantiate(settings.nonCombatAnimaton) : null;
	}

	// Face and body materials of the appearance: a random head group, its body material unless one is forced.
	void ApplyAppearance(EnemyAppearance appearance)
	{
		if (appearance == null) return;

		Material face = null;
		// A non-voxel body override takes precedence over the general body override.
		Material body = appearance.overrideBodyMaterialNonVoxel ? appearance.overrideBodyMaterialNonVoxel : appearance.overrideBodyMaterial;
		if (appearance.overrideHeadMaterial != null && appearance.overrideHeadMaterial.Length > 0)
		{
			HeadMaterialGroup group = appearance.overrideHeadMaterial[RandomIndex(appearance.overrideHeadMaterial.Length)];
			face = group.face;
			// A random body from the chosen head group is used only when no override body is set.
			if (body == null && group.randomBodyMaterials != null && group.randomBodyMaterials.Length > 0)
				body = group.randomBodyMaterials[RandomIndex(group.randomBodyMaterials.Length)].nonVoxelMaterial;
		}

		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			// Voxel renderers are skipped; the renderer named Head takes the face and each other
			// renderer takes the body.
			if (renderers[i].GetComponent<VoxelObject>()) continue;
			if (renderers[i].name == "Head")
			{
				if (face)
					renderers[i].sharedMaterial = face;
			}
			else if (body)
				renderers[i].sharedMaterial = body;
		}
	}

	// Hats, helmets...: handed to the voxel body part they sit on, which builds them.
	void AddExtraObjects(ExtraObject[] extraObjects)
	{
		if (extraObjects == null || extraObjects.Length == 0) return;

		VoxelObject[] bodyParts = GetComponentsInChildren<VoxelObject>();
		for (int i = 0; i < extraObjects.Length; i++)
		{
			ExtraObject extraObject = extraObjects[i];
			// Each entry rolls once against its chance; failed or empty entries add nothing.
			if (extraObject == null || extraObject.extraEnemyObject == null || RandomValue() >= extraObject.chance) continue;

			// The body part name is looked up by the part's enum value; only the first VoxelObject
			// with that name receives it, and with no match the entry is dropped.
			string boneName = ExtraEnemyObject.BodyPartNames[(int)extraObject.extraEnemyObject.bodypart];
			for (int b = 0; b < bodyParts.Length; b++)
			{
				if (bodyParts[b].name != boneName) continue;
				if (bodyParts[b].extraObjects == null)
					bodyParts[b].extraObjects = new List<ExtraObject>();
				bodyParts[b].extraObjects.Add(extraObject);
				break;
			}
		}
	}

	void OnEnable()
	{
		// The Contains check keeps one registration per enemy when it is enabled again.
		if (!isDead && !CharacterManager.enemies.Contains(this))
			CharacterManager.enemies.Add(this);
	}

	void OnDisable()
	{
		CharacterManager.enemies.Remove(this);
	}

	void Start()
	{
		// The idle animation sets up its weapon first, then the default weapon is added, then the
		// animation starts.
		if (nonCombatAnimaton)
			nonCombatAnimaton.SetupWeapon(this);
		if (defaultWeapon && weapon == null && !weaponRequested)
			AddWeapon(defaultWeapon);
		if (nonCombatAnimaton && thisAnimator)
			nonCombatAnimaton.StartAnimation(this, thisAnimator);

		if (settings.ragdolledAtStart)
		{
			knockedDown = true;
			stayDownUntilCombat = true;
			if (ragdoll)
				ragdoll.ForceRagdoll();
		}

		// Gives the first attack a delay so a freshly spawned enemy does not swing at once.
		ScheduleNextAttack();
	}

	void OnDestroy()
	{
		CharacterManager.enemies.Remove(this);
		CharacterManager.enemiesOnFire.Remove(this);
		// Clears the claim on a weapon this enemy was walking to.
		ReleaseWeaponToPickUp();
	}

	//----------------------------------------------------------------
	// IEnemyTarget
	//----------------------------------------------------------------

	public bool IsDead()
	{
		return isDead;
	}

	public bool IsActive()
	{
		return !isDead && gameObject.activeInHierarchy;
	}

	public bool IsDown()
	{
		return isDead || knockedDown;
	}

	public bool InCombat()
	{
		return inCombat;
	}

	/// <summary>
	/// The local player only; IsFightingAPlayer below accepts any player.
	/// </summary>
	public bool IsFightingPlayer()
	{
		return target != null && ReferenceEquals(target, CharacterManager.player);
	}

	public bool IsFightingAPlayer()
	{
		return target != null && target.IsAPlayer();
	}

	/// <summary>
	/// Fetched lazily; zero means there is no network object, which AddWeapon treats as not
	/// networked.
	/// </summary>
	public uint GetNetworkID()
	{
		if (tnObject == null)
		{
			tnObject = GetComponent<TNObject>();
			if (tnObject == null) return 0;
		}
		return tnObject.uid;
	}

	public ulong GetPlayerID()
	{
		return 0;
	}

	public bool IsAPlayer()
	{
		return false;
	}

	public int GetFaction()
	{
		return faction;
	}

	public Transform GetTransform()
	{
		return transform;
	}

	public IEnemyTarget GetTarget()
	{
		return target;
	}

	/// <summary>
	/// The root position, at the feet, while GetTargetLookAtPosition gives the head.
	/// </summary>
	public Vector3 GetTargetPosition()
	{
		return transform.position;
	}

	public Vector3 GetTargetLookAtPosition()
	{
		// Without a head bone, 1.6 above the root.
		return headTransform ? headTransform.position : transform.position + Vector3.up * HeadLookHeight;
	}

	/// <summary>
	/// Attackers of this enemy add their own extraAttackRange to this 1.1.
	/// </summary>
	public float GetTargetAttackDistance()
	{
		return EnemyAttackDistance;
	}

	public float GetTargetAttackDistanceSqr()
	{
		return EnemyAttackDistance * EnemyAttackDistance;
	}

	public float DistanceToPointSqr(Vector3 point)
	{
		return Vector3.SqrMagnitude(point - transform.position);
	}

	public Enemy GetEnemy()
	{
		return this;
	}

	//----------------------------------------------------------------
	// State
	//----------------------------------------------------------------

	public bool IsDeadOrWillDie()
	{
		// Also true in the gap between health reaching zero and Kill running.
		return isDead || health <= 0f;
	}

	public bool LikesPlayer()
	{
		return CharacterManager.GetRelation(faction) == PlayerRelation.Friendly;
	}

	// True while the enemy is walking somewhere it has not reached yet.
	public bool HasPath()
	{
		return moving;
	}

	public void SetHandedness(bool rightHanded)
	{
		leftHanded = !rightHanded;
		if (thisAnimator)
			thisAnimator.SetBool(LeftHandedHash, leftHanded);
	}

	/// <summary>
	/// On the host the trigger is also played on the other machines.
	/// </summary>
	public void SetAnimationTrigger(int hash)
	{
		if (thisAnimator)
			thisAnimator.SetTrigger(hash);
		if (ShouldSync)
			Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_EnemyAnimationTrigger, hash);
	}

	/// <summary>
	/// Clears velocity, fall speed and movement, and warps the agent so it does not drag the enemy
	/// back.
	/// </summary>
	public void Teleport(Vector3 position)
	{
		transform.position = position;
		velocity = Vector3.zero;
		fallSpeed = 0f;
		moving = false;
		syncPosition = position;
		if (agent && agent.enabled)
			agent.Warp(position);
	}

	public void NavSnapDown(bool snap)
	{
		navSnapDown = snap;
	}

	public void StartAvoiding()
	{
		avoiding = true;
	}

	public void StopAvoiding()
	{
		avoiding = false;
	}

	//----------------------------------------------------------------
	// Starting to fight
	//----------------------------------------------------------------

	public void StartCombat()
	{
		StartCombat(0f, false);
	}

	// Joins the fight after the delay (a random part of it when randomiseDelay, so a group does not move as one).
	public void StartCombat(float delay, bool randomiseDelay)
	{
		// Clients never start combat themselves; they follow RFC_SyncEnemyState from the host.
		if (isDead || inCombat || NetworkManager.IsMultiplayerAndNotHost) return;

		// With randomiseDelay a delay of 1 becomes a uniform time between 0 and 1 s from now.
		float startTime = Time.time + (randomiseDelay ? delay * (float)rng.NextDouble() : delay);
		// The earlier start wins, so repeated calls can bring a start forward but never push it
		// back.
		if (combatStartTime < 0f || startTime < combatStartTime)
			combatStartTime = startTime;
		triggerZone = null;

		// A delay of zero or less begins at once; otherwise DoUpdate begins combat when the time
		// comes.
		if (delay <= 0f)
			BeginCombat();
	}

	void BeginCombat()
	{
		combatStartTime = -1f;
		// The trigger goes out first, then StartCombatAnimation sets inCombat and tells the
		// clients.
		SetAnimationTrigger(StartCombatHash);
		StartCombatAnimation(0.3f, true);
		EntityManager.StartCombat();
	}

	// Switches the enemy to its fighting self: combat locomotion, combat weapon hold, no more idle animation.
	public void StartCombatAnimation(float crossFadeTime, bool stopNonCombatAnimation)
	{
		// Repeat calls do nothing, which lets the synced state be applied again safely.
		if (isDead || inCombat) return;
		inCombat = true;
		combatStartTime = -1f;
		triggerZone = null;

		if (stopNonCombatAnimation && nonCombatAnimaton && thisAnimator)
			nonCombatAnimaton.StopAnimation(thisAnimator);

		if (thisAnimator)
		{
			// Keeps a fighting enemy animating even when it is off screen.
			thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			thisAnimator.SetBool(InCombatHash, true);
			thisAnimator.SetLayerWeight(NonCombatAnimationLayer, 0f);
			thisAnimator.CrossFade(settings.boxer ? EnemyManager.LocomotionBoxerHash : EnemyManager.LocomotionHash, crossFadeTime, CombatAnimationLayer);
		}

		if (weapon)
			HoldWeapon(weapon, true);

		// An enemy ragdolled since the start gets up 0.5 to 1.5 s after the fight begins.
		if (stayDownUntilCombat)
		{
			stayDownUntilCombat = false;
			getUpTime = Time.time + RandomRange(0.5f, 1.5f);
		}

		ScheduleNextAttack();
		SyncState();
	}

	//----------------------------------------------------------------
	// Update (driven by EnemyManager)
	//----------------------------------------------------------------

	public void DoUpdate()
	{
		// Dead enemies are left to the ragdoll.
		if (isDead) return;

		float now = Time.time;
		float dt = Time.deltaTime;

		if (forcePositionReset)
			ResetPosition();

		// A weapon that broke or was taken is forgotten and the armed pose dropped.
		if (weapon && (!weapon.held || !ReferenceEquals(weapon.characterHolding, this)))
		{
			// Broken or taken from us.
			weapon = null;
			SetArmed(false);
		}

		// The reaction flags expire here on every machine, before the client path returns.
		if (inFaceClutchAnimation && now >= faceClutchEndTime)
			inFaceClutchAnimation = false;
		if (inArmCutAnimation && now >= armCutEndTime)
			inArmCutAnimation = false;
		if (isLunging && now >= lungeEndTime)
			StopLunging();

		// Clients only follow the host from here on.
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			UpdateClient(dt);
			return;
		}

		// A knocked-down enemy only counts down to getting up.
		if (knockedDown)
		{
			UpdateKnockedDown(now);
			velocity = Vector3.zero;
			UpdateAnimatorSpeed();
			return;
		}

		// A shocked enemy drops its attack and brakes to a stop.
		if (IsShocked)
		{
			StopAttack();
			Move(transform.position, 0f, 0f, dt);
			return;
		}

		if (!inCombat)
		{
			if (combatStartTime >= 0f && now >= combatStartTime)
				BeginCombat();
			else if (combatStartTime < 0f && EntityManager.EveryoneIsAngry && triggerZone == null)
				StartCombat(1f, true);
			UpdateNonCombat(dt);
		}
		else
			UpdateCombat(now, dt);

		// Knocked-down and shocked frames return before this, so no movement messages go out
		// during them.
		SyncMovement(now);
	}

	void UpdateNonCombat(float dt)
	{
		if (nonCombatAnimaton && thisAnimator)
			nonCombatAnimaton.UpdateAnimation(thisAnimator);

		if (startTarget)
		{
			// Half speed and a 0.2 arrival distance for the walk to the start point.
			Move(startTarget.position, MoveSpeed * 0.5f, ArriveDistance, dt);
			if (!moving)
				transform.rotation = Quaternion.RotateTowards(transform.rotation, startTarget.rotation, TurnSpeed * dt);
		}
		else
			Move(transform.position, 0f, 0f, dt);
	}

	void UpdateCombat(float now, float dt)
	{
		// The target is rechosen once a second, or at once when it is no longer valid.
		if (now >= nextTargetCheckTime || !IsValidTarget(target))
			ChooseTarget();

		// A swing already started keeps advancing even while the enemy picks up a weapon.
		if (attackPhase != AttackPhase.None)
			UpdateAttack(now);

		if (now < pickUpEndTime)
		{
			Move(transform.position, 0f, 0f, dt);
			return;
		}

		// Walks to the claimed weapon, aiming to stop at 0.5 and picking it up within 1.
		if (weaponToPickUp)
		{
			if (weaponToPickUp.held || !weaponToPickUp.existsInScene)
				ReleaseWeaponToPickUp();
			else
			{
				Vector3 weaponPosition = weaponToPickUp.transform.position;
				Move(weaponPosition, MoveSpeed, PickUpDistance * 0.5f, dt);
				if (HorizontalDistance(weaponPosition) <= PickUpDistance)
					PickUpWeapon(weaponToPickUp, true);
				return;
			}
		}

		// An unarmed enemy that may use weapons and has an arm left looks for one at most once a
		// second, and only between swings.
		if (weapon == null && settings.canPickUpWeapons && !settings.boxer && (hasLeftArm || hasRightArm) && now >= nextWeaponSearchTime && attackPhase == AttackPhase.None)
		{
			nextWeaponSearchTime = now + WeaponSearchInterval;
			FindWeaponToPickUp();
			if (weaponToPickUp) return;
		}

		if (target == null)
		{
			Move(transform.position, 0f, 0f, dt);
			return;
		}

		Vector3 targetPosition = target.GetTargetPosition();
		float distance = HorizontalDistance(targetPosition);
		// For a target with the default 1.1 and no extra range, the enemy walks when farther than
		// 0.935 and aims to stop at 0.88.
		float attackDistance = AttackDistance();

		if (isLunging)
			Move(targetPosition, MoveSpeed * LungeSpeedMultiplier, attackDistance * 0.8f, dt);
		else if (attackPhase == AttackPhase.None && distance > attackDistance * 0.85f)
			Move(targetPosition, MoveSpeed, attackDistance * 0.8f, dt);
		else
			Move(transform.position, 0f, 0f, dt);

		// The enemy turns to face the target while standing, or once it is within twice the attack
		// distance.
		if (!moving || distance < attackDistance * 2f)
			FaceTowards(targetPosition, dt);

		// A swing may start within attack distance plus 1, such as 2.1; beyond 1.1 it starts with
		// a lunge.
		if (attackPhase == AttackPhase.None && now >= nextAttackTime && distance <= attackDistance + LungeDistance && CanAttack())
			StartAttack(distance > attackDistance);
	}

	public void DoLateUpdate()
	{
		// Run after animation, so the head rotation written here overrides the animated pose.
		if (isDead || headTransform == null) return;

		// In a fight the head follows the target; idle, it follows a player passing close by.
		IEnemyTarget lookAt = null;
		if (allowHeadLook && !knockedDown && !IsShocked)
		{
			if (inCombat)
				lookAt = target;
			else if ((nonCombatAnimaton == null || nonCombatAnimaton.canHeadLook) && CharacterManager.player
				&& CharacterManager.player.DistanceToPointSqr(transform.position) < HeadLookDistance * HeadLookDistance)
				lookAt = CharacterManager.player;
		}
		bool look = lookAt != null;
		// Aims at the target's root plus 1.6, roughly head height.
		Vector3 lookPosition = look ? lookAt.GetTargetPosition() + Vector3.up * HeadLookHeight : Vector3.zero;

		headLookWeight = Mathf.MoveTowards(headLookWeight, look ? 1f : 0f, Time.deltaTime * HeadLookBlendSpeed);
		// With nothing to look at, the head is left to the animation at once, even while the
		// weight is still falling.
		if (headLookWeight <= 0f || !look) return;

		Vector3 toLook = lookPosition - headTransform.position;
		if (toLook.sqrMagnitude < 0.01f) return;

		// Keep the look within what a neck can do, relative to the body.
		Quaternion bodyRotation = transform.rotation;
		// The look is limited to 70 degrees from the body's facing.
		Quaternion lookRotation = Quaternion.RotateTowards(bodyRotation, Quaternion.LookRotation(toLook, Vector3.up), MaxHeadLookAngle);
		headTransform.rotation = Quaternion.Slerp(headTransform.rotation, lookRotation, headLookWeight);
	}

	//----------------------------------------------------------------
	// Targets
	//----------------------------------------------------------------

	bool IsValidTarget(IEnemyTarget t)
	{
		// The Object cast catches destroyed Unity objects behind the interface, which a plain null
		// check misses.
		if ((t as Object) == null || ReferenceEquals(t, this) || t.IsDead() || !t.IsActive()) return false;
		if (t.IsAPlayer())
		{
			if (CheatsManager.EnemiesIgnorePlayer) return false;
			PlayerRelation relation = CharacterManager.GetRelation(faction);
			// Hostile factions always qualify; Neutral ones qualify only after a player provoked
			// them.
			return relation == PlayerRelation.Hostile || (provokedByPlayer && relation != PlayerRelation.Friendly);
		}
		return CharacterManager.AreHostile(this, t);
	}

	void ChooseTarget()
	{
		float now = Time.time;
		nextTargetCheckTime = now + TargetCheckInterval;

		// The chase clock counts from when SetTarget last changed the target.
		bool tiredOfPlayer = target != null && target.IsAPlayer() && settings.stopChasingPlayerAfterTime > 0f
			&& now - chaseStartTime > settings.stopChasingPlayerAfterTime;
		// A still-valid target is kept unless the enemy is tired of chasing that player.
		if (IsValidTarget(target) && !tiredOfPlayer) return;

		IEnemyTarget nearestPlayer = null;
		float nearestPlayerSqr = float.MaxValue;
		List<IEnemyTarget> players = CharacterManager.GetPlayerTargets();
		// Nearest valid player by squared distance.
		for (int i = 0; i < players.Count; i++)
		{
			float sqr = players[i].DistanceToPointSqr(transform.position);
			if (sqr < nearestPlayerSqr && IsValidTarget(players[i]))
			{
				nearestPlayer = players[i];
				nearestPlayerSqr = sqr;
			}
		}

		IEnemyTarget nearestEnemy = null;
		IEnemyTarget randomEnemy = null;
		float nearestEnemySqr = float.MaxValue;
		int hostileEnemies = 0;
		List<Enemy> enemies = CharacterManager.enemies;
		for (int i = 0; i < enemies.Count; i++)
		{
			Enemy e = enemies[i];
			// Only enemies that are already fighting are considered as targets.
			if (e == null || !e.inCombat || !IsValidTarget(e)) continue;
			// Each one replaces the pick with chance 1/n, so every one is equally likely.
			if (RandomIndex(++hostileEnemies) == 0)
				randomEnemy = e;
			float sqr = e.DistanceToPointSqr(transform.position);
			if (sqr < nearestEnemySqr)
			{
				nearestEnemy = e;
				nearestEnemySqr = sqr;
			}
		}

		IEnemyTarget newTarget = null;
		if (nearestPlayer != null && !tiredOfPlayer)
		{
			// Chance, per first pick, of going for a random hostile enemy instead of the player.
			float randomFirstChance = Level.Instance ? Level.Instance.enemiesPickRandomTargetsFirstChange : 0f;
			if (!hasHadTarget && attackPlayerFirst)
				newTarget = nearestPlayer;
			else if (!hasHadTarget && randomEnemy != null && RandomValue() < randomFirstChance)
				newTarget = randomEnemy;
			else if (nearestEnemy == null || CharacterManager.RandomShouldEnemyGoAfterPlayer(nearestPlayer.GetPlayerID()))
				newTarget = nearestPlayer;
		}

		// When no player was chosen, the nearest enemy is used, and failing that the nearest
		// player even if this enemy is tired of them.
		if (newTarget == null)
			newTarget = nearestEnemy != null ? nearestEnemy : nearestPlayer;
		SetTarget(newTarget);
	}

	public void SetTarget(IEnemyTarget newTarget)
	{
		if (isDead || ReferenceEquals(newTarget, this)) return;
		if (newTarget != null && newTarget.IsAPlayer())
		{
			// A friendly enemy refuses player targets outright.
			if (LikesPlayer()) return;
			// Set even when the player is already the target.
			provokedByPlayer = true;
		}
		if (ReferenceEquals(target, newTarget)) return;

		target = newTarget;
		chaseStartTime = Time.time;
		nextTargetCheckTime = Time.time + TargetCheckInterval;
		// A null target stops here, before the combat start and the sync.
		if (newTarget == null) return;
		hasHadTarget = true;

		if (!inCombat && NetworkManager.IsSinglePlayerOrHost)
			StartCombat();

		// Some fight back at whoever picks on them.
		Enemy targetEnemy = newTarget.GetEnemy();
		if (targetEnemy && targetEnemy.settings.targetsTargetThis && CharacterManager.AreHostile(targetEnemy, this))
			targetEnemy.SetTarget(this);

		// Targets without a network object go out as ID zero.
		if (ShouldSync)
			Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_EnemySetTarget, newTarget.GetNetworkID());
	}

	//----------------------------------------------------------------
	// Movement
	//----------------------------------------------------------------

	// Walks towards the destination (or stands still when it is our own position), keeping clear of others.
	void Move(Vector3 destination, float speed, float stopDistance, float dt)
	{
		// A paused frame changes nothing.
		if (dt <= 0f) return;

		Vector3 position = transform.position;
		Vector3 toDestination = destination - position;
		float heightDifference = toDestination.y;
		toDestination.y = 0f;
		float distance = toDestination.magnitude;

		Vector3 desired = Vector3.zero;
		moving = speed > 0f && distance > stopDistance;
		if (moving)
			desired = toDestination * (Mathf.Min(speed, (distance - stopDistance) / dt) / distance);
		if (inCombat && DoAvoidance && avoiding && !isLunging)
			desired += Separation() * MoveSpeed;

		// Velocity moves towards the wanted value by at most 20 times dt, 0.4 per frame at 50 fps.
		Vector3 change = desired - velocity;
		float maxChange = Acceleration * dt;
		velocity = change.sqrMagnitude > maxChange * maxChange ? velocity + change.normalized * maxChange : desired;

		Vector3 step = velocity * dt;
		position += step;

		// Height follows the walked line to the destination; arrived above it, the enemy falls (or snaps, in a snap-down zone) onto it.
		if (ApplyGravityToNavAgent)
		{
			if (moving && distance > 0.001f)
			{
				// Height rises or falls in step with the share of the horizontal gap covered this
				// frame.
				position.y += heightDifference * Mathf.Clamp01(step.magnitude / distance);
				fallSpeed = 0f;
			}
			else if (heightDifference < -0.01f)
			{
				fallSpeed += Gravity * dt;
				// Snap-down drops straight onto the destination height; otherwise gravity falls no
				// lower than that height.
				position.y = navSnapDown ? position.y + heightDifference : Mathf.Max(position.y + heightDifference, position.y - fallSpeed * dt);
			}
		}

		transform.position = position;

		// Walking turns the enemy along its step, except during a lunge, where UpdateCombat does
		// the facing.
		if (moving && step.sqrMagnitude > 0.000001f && !isLunging)
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(new Vector3(step.x, 0f, step.z)), TurnSpeed * dt);

		if (agent && agent.enabled)
		{
			agent.speed = speed;
			agent.destination = destination;
			// The agent only mirrors the hand-computed position.
			agent.nextPosition = position;
		}

		UpdateAnimatorSpeed();
	}

	Vector3 Separation()
	{
		Vector3 push = Vector3.zero;
		Vector3 position = transform.position;
		List<Enemy> enemies = CharacterManager.enemies;
		for (int i = 0; i < enemies.Count; i++)
		{
			Enemy e = enemies[i];
			if (e == null || e == this || e.isDead || e.knockedDown) continue;
			Vector3 away = position - e.transform.position;
			away.y = 0f;
			float sqr = away.sqrMagnitude;
			if (sqr < AvoidRadius * AvoidRadius && sqr > 0.0001f)
			{
				float distance = Mathf.Sqrt(sqr);
				// The push grows linearly as enemies close in: at 0.4 apart it is 0.5 units;
				// exactly overlapping enemies give no direction and are skipped.
				push += away * ((1f - distance / AvoidRadius) / distance);
			}
		}
		return push;
	}

	void FaceTowards(Vector3 point, float dt)
	{
		Vector3 direction = point - transform.position;
		direction.y = 0f;
		if (direction.sqrMagnitude > 0.0001f)
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction), TurnSpeed * dt);
	}

	float HorizontalDistance(Vector3 point)
	{
		Vector3 difference = point - transform.position;
		difference.y = 0f;
		return difference.magnitude;
	}

	void UpdateAnimatorSpeed()
	{
		if (thisAnimator)
			thisAnimator.SetFloat(SpeedHash, new Vector3(velocity.x, 0f, velocity.z).magnitude * MaxSpeedRCP);
	}

	void ResetPosition()
	{
		forcePositionReset = false;
		// The level's reset point is preferred over the enemy's own start position.
		Vector3 position = (Level.Instance && Level.Instance.enemyResetPoint) ? Level.Instance.enemyResetPoint.position : startPosition;
		// A knocked-down enemy starts getting up before it is moved.
		if (knockedDown && !isDead)
			GetUp();
		Teleport(position);
	}

	//----------------------------------------------------------------
	// Attacking
	//----------------------------------------------------------------

	float AttackDistance()
	{
		// The target's own attack distance, such as 1.1 for an enemy, plus this enemy's extra
		// range.
		float distance = target != null ? target.GetTargetAttackDistance() : EnemyAttackDistance;
		return distance + settings.extraAttackRange;
	}

	bool CanAttack()
	{
		return target != null && !inFaceClutchAnimation && !inArmCutAnimation && !knockedDown && !IsShocked && (hasLeftArm || hasRightArm);
	}

	void ScheduleNextAttack()
	{
		float delay;
		// Example: calm with a roll of 2 s, a boxer makes 1.5 s, and attack speed 2 makes 0.75 s.
		if (settings.swingEverySeconds > 0f)
			delay = settings.swingEverySeconds;
		else if (settings.emotionalState == EmotionalState.Angry)
			delay = RandomRange(MinTimeBetweenAttacksAngry, MaxTimeBetweenAttacksAngry);
		else
			delay = RandomRange(MinTimeBetweenAttacks, MaxTimeBetweenAttacks);
		if (settings.boxer)
			delay *= BoxerAttackDelayMultiplier;
		nextAttackTime = Time.time + delay / Mathf.Max(0.1f, settings.attackSpeedMultiplier);
	}

	void StartAttack(bool lunge)
	{
		float attackSpeed = Mathf.Max(0.1f, settings.attackSpeedMultiplier);
		attackPhase = AttackPhase.WindUp;
		attackPhaseEndTime = Time.time + AttackWindUpTime / attackSpeed;

		// Finishing off someone who is down, where the rules let enemies hurt each other.
		Enemy targetEnemy = target.GetEnemy();
		// A hit on an enemy already down counts as a kill shot when these two may hurt each other.
		killShotOnEnemy = (targetEnemy && targetEnemy.knockedDown && CanHurt(targetEnemy)) ? targetEnemy : null;

		SetAnimationTrigger(AttackHash);
		if (weapon)
			weapon.StartAttackingEnemy();
		// A lunge lasts LungeTime, and the strike also ends it.
		if (lunge)
			StartLunging();
	}

	void UpdateAttack(float now)
	{
		if (now < attackPhaseEndTime) return;

		if (attackPhase == AttackPhase.WindUp)
		{
			// The lunge ends as the blow lands.
			StopLunging();
			Strike();
			attackPhase = AttackPhase.Recover;
			attackPhaseEndTime = now + AttackRecoverTime / Mathf.Max(0.1f, settings.attackSpeedMultiplier);
		}
		else
		{
			StopAttack();
			ScheduleNextAttack();
		}
	}

	void StopAttack()
	{
		// Only a running attack is stopped, so the weapon is told to stop just once.
		if (attackPhase == AttackPhase.None) return;
		attackPhase = AttackPhase.None;
		killShotOnEnemy = null;
		StopLunging();
		if (weapon)
			weapon.StopAttacking();
	}

	// The moment the swing lands: hits the target if it is still in reach and in front.
	void Strike()
	{
		// A target that became invalid during the wind-up is simply missed.
		if (!IsValidTarget(target)) return;

		Vector3 targetPosition = target.GetTargetPosition();
		float reach = AttackDistance() + AttackReachTolerance;
		Vector3 toTarget = targetPosition - transform.position;
		if (Mathf.Abs(toTarget.y) > MaxAttackHeightDifference) return;
		toTarget.y = 0f;
		// A target almost exactly on top of the enemy skips the angle check.
		if (toTarget.magnitude > reach || (toTarget.sqrMagnitude > 0.0001f && Vector3.Angle(transform.forward, toTarget) > MaxAttackAngle)) return;

		float damage = weapon ? RandomRange(weapon.minDamage, weapon.maxDamage) : RandomRange(UnarmedDamageMin, UnarmedDamageMax);
		// Gloves only soften punches, not weapon hits.
		if (weapon == null && settings.boxerGloves)
			damage *= BoxerGlovesDamageMultiplier;
		damage *= attackDamageMultiplier;

		// The local player takes the hit here; a remote player's machine is told, and each
		// receiver checks the player ID.
		if (target.IsAPlayer())
		{
			PTTRPlayer player = target as PTTRPlayer;
			if (player)
				player.GetPunched(transform, damage * PlayerDamageScale, reach, weapon);
			else if (ShouldSync)
				Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_EnemyAttackPlayer, target.GetNetworkID(), WeaponNetworkID(weapon), damage * PlayerDamageScale, reach);
		}
		else
			HitEnemy(target.GetEnemy(), damage, toTarget.normalized);
	}

	// Enemies hurt each other only as the bodypart rules allow: cheat on, or one of them on the player's side.
	void HitEnemy(Enemy other, float damage, Vector3 direction)
	{
		if (other == null || other.isDead) return;

		Vector3 hitPoint = other.hipsTransform ? other.hipsTransform.position : other.transform.position + Vector3.up;
		Vector3 hitFrom = transform.position + Vector3.up * HeadLookHeight;
		// The impact plays even when the hit does no damage.
		other.AnimateImpact(true, weapon == null, 0.5f, hitFrom, damage);

		float knockbackForce = weapon ? weapon.knockbackForce : UnarmedKnockbackForce;
		// A kill shot does at least the target's remaining health.
		if (CanHurt(other))
			other.Damage(other == killShotOnEnemy ? Mathf.Max(damage, other.health) : damage, hitPoint, direction * knockbackForce, this);
		else if (!other.IsValidTarget(other.target))
			other.SetTarget(this);

		// Only weapons can knock down, by their knockdownChance.
		if (weapon && !other.IsDeadOrWillDie() && RandomValue() < weapon.knockdownChance)
			other.Knockdown(direction * knockbackForce, hitPoint, false);
	}

	bool CanHurt(Enemy other)
	{
		// Enemies hurt each other when the cheat is on or either of them is on the player's side.
		return CheatsManager.EnemiesKillEachother || other.LikesPlayer() || LikesPlayer();
	}

	void StartLunging()
	{
		if (isLunging) return;
		isLunging = true;
		lungeEndTime = Time.time + LungeTime;

		// A helper component is added for each lunge and given this enemy and its rigidbody.
		EnemyAutoAttackMoveImpacter impacter = gameObject.AddComponent<EnemyAutoAttackMoveImpacter>();
		impacter.enemy = this;
		impacter.thisRigidbody = thisRigidbody;
	}

	public void StopLunging()
	{
		isLunging = false;
	}

	//----------------------------------------------------------------
	// Damage and death
	//----------------------------------------------------------------

	public void Damage(float damage, Vector3 point, Vector3 force, IEnemyTarget attacker)
	{
		if (isDead) return;

		// A client only asks the host; the host uses the hips as the hit point.
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			Send(NetworkManager.SendTarget.Host, PTTRNet.RFC_EnemyDamage, damage, force, attacker != null && attacker.IsAPlayer());
			return;
		}

		Enemy attackingEnemy = attacker != null ? attacker.GetEnemy() : null;
		if (attackingEnemy && attackingEnemy != this)
			damage *= settings.enemyReceivedDamageMultiplier;
		// The WeakEnemies cheat makes every hit count four times over.
		if (CheatsManager.WeakEnemies)
			damage *= 4f;
		if (CheatsManager.OneHitKills || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.OneHitKills))
			damage = Mathf.Max(damage, health);

		health -= damage;
		if (attacker != null)
			lastAttacker = attacker;
		if (force.sqrMagnitude > 0f)
			lastHitDirection = force.normalized;

		if (ShouldSync)
			Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_EnemySyncHealth, health);

		if (health <= 0f)
		{
			Kill();
			return;
		}

		// Being hurt starts the fight and turns the enemy on whoever did it.
		if (attacker != null && !ReferenceEquals(attacker, this))
		{
			// Player hits start the level's fight and always turn the enemy on that player.
			if (attacker.IsAPlayer())
			{
				EntityManager.StartCombat();
				SetTarget(attacker);
			}
			else if (CharacterManager.AreHostile(this, attacker) && (settings.targetsTargetThis || !IsValidTarget(target)))
				SetTarget(attacker);
		}
		if (!inCombat)
			StartCombat();
	}

	public void Kill()
	{
		if (isDead) return;
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			KillByClient();
			return;
		}
		// With no recorded attacker, the kill is credited to the local player.
		bool byLocalPlayer = lastAttacker == null || ReferenceEquals(lastAttacker, CharacterManager.player);
		Die(true, byLocalPlayer);
	}

	// A client saw this enemy die: it dies here at once and the host is told.
	public void KillByClient()
	{
		if (isDead) return;
		// On the host this is the same as Kill.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			Kill();
			return;
		}
		// The host is told, and the enemy dies here at once without counting the kill.
		Send(NetworkManager.SendTarget.Host, PTTRNet.RFCEnemyKill, DeathPosition(), KilledFromFront());
		Die(false, true);
	}

	Vector3 DeathPosition()
	{
		return hipsTransform ? hipsTransform.position : transform.position;
	}

	bool KilledFromFront()
	{
		// The force points away from the attacker, so a dot of zero or less with the facing means
		// a hit from the front; no recorded hit also counts as front.
		return Vector3.Dot(transform.forward, lastHitDirection) <= 0f;
	}

	// countKill: this machine keeps the level's kill count. rewardLocalPlayer: our player made the kill.
	void Die(bool countKill, bool rewardLocalPlayer)
	{
		isDead = true;
		inCombat = false;
		// Health is forced to zero or below so IsDeadOrWillDie agrees.
		health = Mathf.Min(health, 0f);
		knockedDown = false;
		combatStartTime = -1f;
		target = null;

		// The attack is stopped and the weapon released before the ragdoll takes over.
		StopAttack();
		ReleaseWeaponToPickUp();
		DropWeapon();

		if (nonCombatAnimaton && thisAnimator)
			nonCombatAnimaton.StopAnimation(thisAnimator);
		if (agent)
			agent.enabled = false;
		if (ragdoll)
			ragdoll.ForceRagdoll();
		// The death push uses the last hit direction with the unarmed knockback force.
		PushHips(lastHitDirection * UnarmedKnockbackForce, DeathPosition());

		// Stays in CharacterManager.enemies (EnemyManager may be walking the list); CharacterManager.Update drops it.
		if (countKill)
		{
			CharacterManager.EnemiesKilled++;
			if (ShouldSync)
				Send(NetworkManager.SendTarget.Others, PTTRNet.RFCEnemyKill, DeathPosition(), KilledFromFront());
		}

		if (rewardLocalPlayer && addPowerOnDeath)
		{
			PTTRPlayer player = CharacterManager.player;
			if (player && !player.IsDead())
			{
				player.AddSpecial(PowerOnDeath);
				player.EnemyKilled();
				// Stats are read and written here, counting from at least zero.
				StatsManager.SetStat(Stats.Kills, Mathf.Max(0, StatsManager.GetStatInt(Stats.Kills)) + 1);
			}
		}
	}

	void PushHips(Vector3 force, Vector3 point)
	{
		// The hips rigidbody is preferred, then the root rigidbody.
		Rigidbody body = hipsTransform ? hipsTransform.GetComponent<Rigidbody>() : null;
		if (body == null)
			body = thisRigidbody;
		hips = body;
		if (body && force.sqrMagnitude > 0f)
			body.AddForceAtPosition(force, point);
	}

	// Returns whether the enemy went down.
	public bool Knockdown(Vector3 force, Vector3 point, bool fromPlayer)
	{
		// Returns false for the dead, the unknockable and those already down.
		if (isDead || !canBeKnockedDown || knockedDown) return false;

		// A client reports true before the host has confirmed the knockdown.
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			Send(NetworkManager.SendTarget.Host, PTTRNet.RFCEnemyKnockdown, force, point);
			return true;
		}

		DoKnockdown(force, point);

		// A knockdown from a player sends this enemy after the local player unless it is friendly.
		if (fromPlayer)
		{
			EntityManager.StartCombat();
			IEnemyTarget player = CharacterManager.player;
			if (player != null && !LikesPlayer() && (player as Object) != null)
				SetTarget(player);
		}
		if (!inCombat)
			StartCombat();

		if (ShouldSync)
			Send(NetworkManager.SendTarget.Others, PTTRNet.RFCEnemyKnockdown, force, point);
		return true;
	}

	void DoKnockdown(Vector3 force, Vector3 point)
	{
		knockedDown = true;
		gettingUp = false;
		// Down for 2.5 to 4 s before the get-up starts.
		getUpTime = Time.time + RandomRange(KnockdownTimeMin, KnockdownTimeMax);
		velocity = Vector3.zero;
		if (force.sqrMagnitude > 0f)
			lastHitDirection = force.normalized;

		StopAttack();
		ReleaseWeaponToPickUp();
		if (settings.dropsWeaponOnKnockDown)
			DropWeapon();
		if (agent)
			agent.enabled = false;
		// Ragdolled, but alive and able to get up again.
		if (ragdoll)
			ragdoll.Ragdolled = true;
		PushHips(force, point);
	}

	void UpdateKnockedDown(float now)
	{
		// Second stage: once the get-up time is over the agent is re-enabled and warped to where
		// the ragdoll ended.
		if (gettingUp)
		{
			if (now >= getUpTime)
			{
				gettingUp = false;
				knockedDown = false;
				if (agent)
				{
					agent.enabled = true;
					agent.Warp(transform.position);
				}
			}
			return;
		}

		// Enemies ragdolled at start wait for combat instead.
		if (stayDownUntilCombat) return;

		// Pinned to something, or twitching from a shock: stay down a little longer.
		if (numStuckBodyparts > 0 || IsShocked)
		{
			// Pushes the get-up at least half a second past now, for as long as the condition
			// holds.
			getUpTime = Mathf.Max(getUpTime, now + 0.5f);
			return;
		}

		if (now >= getUpTime)
			GetUp();
	}

	void GetUp()
	{
		gettingUp = true;
		stayDownUntilCombat = false;
		// The get-up animation stage lasts 1.25 s.
		getUpTime = Time.time + GetUpTime;
		if (ragdoll && ragdoll.Ragdolled)
			ragdoll.Ragdolled = false;
		if (ShouldSync && !isDead)
			Send(NetworkManager.SendTarget.Others, PTTRNet.RFCEnemyDisableRagdoll);
	}

	//----------------------------------------------------------------
	// Reactions
	//----------------------------------------------------------------

	public void AnimateImpact(bool head, bool body, float amount, Vector3 fromPoint, float damage)
	{
		if (isDead || knockedDown) return;

		Vector3 local = transform.InverseTransformPoint(fromPoint);
		string direction;
		// The larger local axis picks the side: a hit from local (0.3, 0, -1) plays the back
		// impact.
		if (Mathf.Abs(local.z) >= Mathf.Abs(local.x))
			direction = local.z >= 0f ? "front" : "back";
		else
			direction = local.x >= 0f ? "right" : "left";

		if (thisAnimator)
		{
			// The impact layer weight is the amount, clamped to 0 to 1.
			thisAnimator.SetLayerWeight(ImpactAnimationLayer, Mathf.Clamp01(amount));
			if (head)
				thisAnimator.CrossFade(Animator.StringToHash("head_impact_" + direction + "_quick"), 0.05f, ImpactAnimationLayer);
			else if (body)
				thisAnimator.CrossFade(Animator.StringToHash("body_impact_" + direction + "_quick"), 0.05f, ImpactAnimationLayer);
		}

		// A hard hit costs the enemy its next swing.
		if (amount > 0.5f && inCombat)
		{
			// An amount of 1 delays the next attack by at least 0.5 s; the 0.5 that HitEnemy
			// passes is not a hard hit.
			nextAttackTime = Mathf.Max(nextAttackTime, Time.time + amount * 0.5f);
			if (attackPhase == AttackPhase.WindUp)
			{
				StopAttack();
				ScheduleNextAttack();
			}
		}
	}

	public void Shock(float seconds)
	{
		if (isDead) return;

		// Shocks only extend, never shorten, the current one.
		shockEndTime = Mathf.Max(shockEndTime, Time.time + seconds);
		StopAttack();
		if (!knockedDown)
			SetAnimationTrigger(ShockHash);
		// The facing goes with it so clients show the shock the same way.
		if (ShouldSync)
			Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_EnemyShock, seconds, CompressRotation(transform.eulerAngles.y));
		if (!inCombat)
			StartCombat();
	}

	public void SetOnFire()
	{
		// Only the host lights fires, and only once per burn.
		if (onFire || NetworkManager.IsMultiplayerAndNotHost) return;
		onFire = true;
		fireEndTime = Time.time + FireDuration;
		// The first spread roll happens one second after catching fire.
		nextFireSpreadTime = Time.time + 1f;
		CharacterManager.enemiesOnFire.Add(this);
		EntityManager.SetEnemyOnFire(this);
		SyncState();
		if (!inCombat)
			StartCombat();
	}

	// Burns the enemy down while the fire lasts and passes it to whoever stands close.
	public void FireUpdate()
	{
		if (!onFire) return;

		float now = Time.time;
		if (now >= fireEndTime)
		{
			onFire = false;
			CharacterManager.enemiesOnFire.Remove(this);
			SyncState();
			return;
		}

		// Burn damage has no attacker, so it does not retarget the enemy.
		if (!isDead)
			Damage(FireDamagePerSecond * Time.deltaTime * settings.fireDamageReceivedMultiplier, DeathPosition(), Vector3.zero, null);

		if (now >= nextFireSpreadTime)
		{
			nextFireSpreadTime = now + 1f;
			List<Enemy> enemies = CharacterManager.enemies;
			for (int i = 0; i < enemies.Count; i++)
			{
				Enemy e = enemies[i];
				// Someone who has just burnt out does not catch fire again straight away.
				if (e != null && e != this && !e.onFire && !e.isDead && (e.fireEndTime <= 0f || now > e.fireEndTime + FireDuration)
					&& e.DistanceToPointSqr(transform.position) < FireSpreadDistance * FireSpreadDistance
					&& RandomValue() < FireSpreadChancePerSecond)
				{
					e.SetOnFire();
				}
			}
		}
	}

	public void ArmCutReaction(bool leftArm)
	{
		if (isDead) return;

		if (leftArm)
			hasLeftArm = false;
		else
			hasRightArm = false;

		StopAttack();
		// Losing the weapon arm drops the weapon.
		if (weapon && leftArm == leftHanded)
			DropWeapon();
		// With the main arm gone and the other still there, the enemy switches hands: losing the
		// left arm while left-handed makes it right-handed.
		if (leftArm == leftHanded && (hasLeftArm || hasRightArm))
			SetHandedness(leftArm);

		inArmCutAnimation = true;
		armCutEndTime = Time.time + ArmCutTime;
		SetAnimationTrigger(leftArm ? ArmCutLeftHash : ArmCutRightHash);

		if (!inCombat)
			StartCombat();
	}

	public void FaceClutchReaction()
	{
		if (isDead || knockedDown) return;

		StopAttack();
		inFaceClutchAnimation = true;
		faceClutchEndTime = Time.time + FaceClutchTime;
		// With a weapon in hand only one hand can clutch the face.
		SetAnimationTrigger(weapon ? OneHandFaceClutchHash : TwoHandFaceClutchHash);
	}

	//----------------------------------------------------------------
	// Weapons
	//----------------------------------------------------------------

	public void PickUpWeapon(Weapon newWeapon, bool playAnimation)
	{
		if (newWeapon == null || isDead || newWeapon == weapon) return;
		// A weapon held by someone else cannot be taken.
		if (newWeapon.held && !ReferenceEquals(newWeapon.characterHolding, this)) return;

		if (weapon)
			DropWeapon();
		// Picking up the claimed weapon keeps its claim; picking up any other releases the claim.
		if (weaponToPickUp == newWeapon)
			weaponToPickUp = null;
		else
			ReleaseWeaponToPickUp();

		newWeapon.PickUp(this, WeaponHand, null, true);
		weapon = newWeapon;
		// The combat hold is used only once the enemy is in combat.
		HoldWeapon(newWeapon, inCombat);
		SetArmed(true);

		if (playAnimation)
		{
			pickUpEndTime = Time.time + PickUpTime;
			if (thisAnimator)
			{
				float height = newWeapon.transform.position.y - transform.position.y;
				// Height above the feet picks the clip: 0.9 gives pick_up_middle, with a _left
				// variant for left-handers.
				string pickUp = height < 0.6f ? "pick_up_low" : (height < 1.3f ? "pick_up_middle" : "pick_up_high");
				thisAnimator.CrossFade(Animator.StringToHash(leftHanded ? pickUp + "_left" : pickUp), 0.1f, CombatAnimationLayer);
			}
		}

		if (ShouldSync)
			Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_EnemyPickUpWeapon, WeaponNetworkID(newWeapon));
	}

	// Gives the enemy a new weapon made from a prefab.
	public void AddWeapon(Weapon weaponPrefab)
	{
		if (weaponPrefab == null || isDead || NetworkManager.IsMultiplayerAndNotHost) return;

		// Set even when the weapon arrives later through EntityManager.
		weaponRequested = true;
		Transform hand = WeaponHand;
		uint networkID = GetNetworkID();
		// A networked host creates the weapon on all machines; otherwise it is instantiated and
		// picked up at once.
		if (NetworkManager.IsMultiplayerAndHost && networkID != 0)
		{
			// Created on every machine; EntityManager puts it in our hand when it arrives.
			EntityManager.CreateWeapon(weaponPrefab, hand.position, hand.rotation, 0, networkID);
		}
		else
			PickUpWeapon(Instantiate(weaponPrefab, hand.position, hand.rotation), false);
	}

	public void DropWeapon()
	{
		if (weapon == null) return;

		Weapon dropped = weapon;
		// The attack is stopped while the weapon is still set, so the weapon is told to stop
		// attacking.
		StopAttack();
		weapon = null;
		SetArmed(false);
		// Delays the next weapon search by 2 s.
		nextWeaponSearchTime = Time.time + 2f;

		// Only dropped when this enemy is still its holder.
		if (dropped.held && ReferenceEquals(dropped.characterHolding, this))
			dropped.Drop();
	}

	void HoldWeapon(Weapon heldWeapon, bool combatHold)
	{
		Transform hand = WeaponHand;
		heldWeapon.SetHandHold(combatHold, true);
		heldWeapon.SetHandHoldPosition(hand.position, hand.forward, hand.up);
	}

	void SetArmed(bool armed)
	{
		if (thisAnimator)
			thisAnimator.SetBool(ArmedHash, armed);
	}

	// Looks for the nearest free weapon lying around and claims it.
	void FindWeaponToPickUp()
	{
		// Scans every weapon in the scene, at most once a second per enemy.
		Weapon[] weapons = FindObjectsOfType<Weapon>();
		Weapon nearest = null;
		float nearestSqr = WeaponSearchRange * WeaponSearchRange;
		for (int i = 0; i < weapons.Length; i++)
		{
			Weapon w = weapons[i];
			// Held, thrown, already claimed, disallowed and out-of-scene weapons are skipped.
			if (w.held || w.thrown || w.claimed || !w.canBePickedUpByEnemies || !w.existsInScene) continue;
			float sqr = DistanceToPointSqr(w.transform.position);
			if (sqr < nearestSqr)
			{
				nearest = w;
				nearestSqr = sqr;
			}
		}

		if (nearest)
		{
			weaponToPickUp = nearest;
			// The claim keeps other enemies from going for the same weapon.
			nearest.claimed = true;
		}
	}

	void ReleaseWeaponToPickUp()
	{
		if (weaponToPickUp)
		{
			// A weapon already picked up keeps its claimed flag.
			if (!weaponToPickUp.held)
				weaponToPickUp.claimed = false;
		}
		weaponToPickUp = null;
	}

	static uint WeaponNetworkID(Weapon w)
	{
		TNObject weaponTNObject = w ? w.GetComponent<TNObject>() : null;
		// Zero stands for no weapon or a weapon without a network object.
		return weaponTNObject ? weaponTNObject.uid : 0;
	}

	//----------------------------------------------------------------
	// Randomness (seeded per enemy)
	//----------------------------------------------------------------

	float RandomValue()
	{
		// A float in [0, 1), so a chance of 1 always passes a less-than test.
		return (float)rng.NextDouble();
	}

	float RandomRange(float min, float max)
	{
		return min + (max - min) * (float)rng.NextDouble();
	}

	int RandomIndex(int count)
	{
		// A zero or negative count gives index 0; RandomIndex(1) is always 0, so the first
		// candidate in a random pick is always taken.
		return count > 0 ? rng.Next(count) : 0;
	}

	//----------------------------------------------------------------
	// Network
	//----------------------------------------------------------------

	void Send(NetworkManager.SendTarget sendTarget, byte rfc, params object[] parameters)
	{
		// Nothing is sent without a network object or a NetworkManager.
		if (tnObject && NetworkManager.Instance)
			NetworkManager.Instance.TNObjectSendMessage(true, sendTarget, false, null, tnObject, rfc, parameters);
	}

	static ushort CompressRotation(float yRotation)
	{
		// Yaw is wrapped into 0 to 360 and packed into 16 bits: 90 degrees becomes 16384.
		return (ushort)Mathf.RoundToInt(Mathf.Repeat(yRotation, 360f) * (65535f / 360f));
	}

	static float DecompressRotation(ushort rotation)
	{
		// Unpacks the 16 bits: 16384 gives about 90.003 degrees.
		return rotation * (360f / 65535f);
	}

	// State bits: 1 in combat, 2 on fire (the rest comes with the spawn or its own RFC).
	void SyncState()
	{
		if (ShouldSync)
			Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_SyncEnemyState, (inCombat ? 1u : 0u) | (onFire ? 2u : 0u), CompressRotation(transform.eulerAngles.y));
	}

	void SyncMovement(float now)
	{
		if (ShouldSync && now >= nextMovementSyncTime)
		{
			// Position, planar velocity and packed yaw, ten times a second.
			nextMovementSyncTime = now + MovementSyncInterval;
			Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_SyncEnemyMovement, transform.position, new Vector2(velocity.x, velocity.z), CompressRotation(transform.eulerAngles.y));
		}
	}

	// Sends the freshly set up enemy to the clients.
	public void SerializeAndSync()
	{
		// The full state a client needs for a newly spawned enemy, sent in one burst.
		if (!ShouldSync) return;
		SyncState();
		Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_EnemySyncHealth, health);
		Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_SyncEnemyMovement, transform.position, Vector2.zero, CompressRotation(transform.eulerAngles.y));
		if (weapon)
			Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_EnemyPickUpWeapon, WeaponNetworkID(weapon));
		if (target != null)
			Send(NetworkManager.SendTarget.Others, PTTRNet.RFC_EnemySetTarget, target.GetNetworkID());
	}

	// On clients the enemy follows what the host sends.
	void UpdateClient(float dt)
	{
		if (nonCombatAnimaton && thisAnimator && !inCombat)
			nonCombatAnimaton.UpdateAnimation(thisAnimator);
		// The get-up is timed locally, ending when the get-up time passes.
		if (knockedDown)
		{
			if (gettingUp && Time.time >= getUpTime)
			{
				gettingUp = false;
				knockedDown = false;
			}
			return;
		}

		float blend = Mathf.Clamp01(dt * ClientSmoothing);
		// Blends towards the synced position pushed forward by one frame of velocity, so movement
		// between messages stays smooth.
		transform.position = Vector3.Lerp(transform.position, syncPosition + velocity * dt, blend);
		transform.rotation = Quaternion.Slerp(transform.rotation, syncRotation, blend);
		UpdateAnimatorSpeed();
	}

	[RFC(PTTRNet.RFCEnemyKill)]
	void NetKill(Vector3 position, bool front)
	{
		// Counted only where this runs on the host; no player is rewarded here.
		if (isDead) return;
		// From a client (to the host, who counts it and tells everyone) or from the host.
		Die(NetworkManager.IsSinglePlayerOrHost, false);
	}

	[RFC(PTTRNet.RFCEnemyDisableRagdoll)]
	void NetGetUp()
	{
		if (!isDead && knockedDown)
			GetUp();
	}

	[RFC(PTTRNet.RFCEnemyKnockdown)]
	void NetKnockdown(Vector3 force, Vector3 point)
	{
		// On the host the request runs the full Knockdown with fromPlayer set, which targets the
		// host's own player; clients only ragdoll.
		if (NetworkManager.IsSinglePlayerOrHost)
			Knockdown(force, point, true);
		else if (!isDead && !knockedDown)
			DoKnockdown(force, point);
	}

	[RFC(PTTRNet.RFC_SyncEnemyState)]
	void NetSyncState(uint state, ushort rotation)
	{
		// Bit 1 can only start combat on a client; StartCombatAnimation ignores it once already
		// fighting.
		if ((state & 1u) != 0)
			StartCombatAnimation(0.3f, true);
		onFire = (state & 2u) != 0;
		transform.rotation = Quaternion.Euler(0f, DecompressRotation(rotation), 0f);
	}

	[RFC(PTTRNet.RFC_SyncEnemyMovement)]
	void NetSyncMovement(Vector3 position, Vector2 planarVelocity, ushort rotation)
	{
		syncPosition = position;
		velocity = new Vector3(planarVelocity.x, 0f, planarVelocity.y);
		syncRotation = Quaternion.Euler(0f, DecompressRotation(rotation), 0f);
	}

	[RFC(PTTRNet.RFC_EnemyPickUpWeapon)]
	void NetPickUpWeapon(uint weaponID)
	{
		// Weapons not found by ID are ignored.
		GameObject go = EntityManager.GetGameObjectFromTNetID(weaponID);
		Weapon w = go ? go.GetComponent<Weapon>() : null;
		if (w)
			PickUpWeapon(w, false);
	}

	[RFC(PTTRNet.RFC_EnemyAnimationTrigger)]
	void NetAnimationTrigger(int hash)
	{
		if (thisAnimator)
			thisAnimator.SetTrigger(hash);
	}

	[RFC(PTTRNet.RFC_EnemyDamage)]
	void NetDamage(float damage, Vector3 force, bool fromPlayer)
	{
		// Only the host applies damage; a player-caused hit is credited to the sender of the
		// packet.
		if (NetworkManager.IsSinglePlayerOrHost)
			Damage(damage, DeathPosition(), force, fromPlayer ? NetworkManager.Instance.CurrentPacketSender.GetEnemyTarget() : null);
	}

	[RFC(PTTRNet.RFC_EnemyAttackPlayer)]
	void NetAttackPlayer(uint playerID, uint weaponID, float damage, float range)
	{
		PTTRPlayer player = CharacterManager.player;
		// Every machine receives this, but only the one whose local player matches the ID takes
		// the hit.
		if (player && player.GetNetworkID() == playerID)
		{
			GameObject go = EntityManager.GetGameObjectFromTNetID(weaponID);
			player.GetPunched(transform, damage, range, go ? go.GetComponent<Weapon>() : null);
		}
	}

	[RFC(PTTRNet.RFC_EnemySetTarget)]
	void NetSetTarget(uint targetID)
	{
		// Set directly, without the SetTarget rules, which run only on the host.
		target = CharacterManager.FindTarget(targetID);
	}

	[RFC(PTTRNet.RFC_EnemySyncHealth)]
	void NetSyncHealth(float newHealth)
	{
		health = newHealth;
	}

	[RFC(PTTRNet.RFC_EnemyShock)]
	void NetShock(float seconds, ushort rotation)
	{
		// Clients only extend the shock, face the synced yaw and drop any attack.
		shockEndTime = Mathf.Max(shockEndTime, Time.time + seconds);
		transform.rotation = Quaternion.Euler(0f, DecompressRotation(rotation), 0f);
		StopAttack();
	}
}
