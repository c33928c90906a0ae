/*
 * Drives a physical weapon that can be held through its whole life. It is set up when enabled,
 * picked up and posed by a hand-hold point, swung or stabbed, thrown and dropped. It ends either
 * stuck into a body part or broken into pieces. PickUp, Drop, Throw and Reparent each rewrite the
 * same shared state (held, thrown, characterHolding, weaponAttack, the physics layer, the
 * rigidbody and noCollideTime), and FixedUpdate later returns a slowed thrown weapon or an expired
 * drop to the unused layer. Hit applies damage to an enemy and then rolls, in order, for sticking
 * in and for breaking, while CheckForBreak turns weapon health into a break chance. Every break
 * here goes through Break: single player and the host run DoBreak at once, while a client asks the
 * host with network message 71 and the host relays the break to the other peers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pathfinding.RVO;

public class Weapon : WeaponBase
{
	public const float NonPlayerBloodChance = 0.5f;

	/// <summary>
	/// The player's grip point. OnEnable falls back to the weapon's own transform when it is unset;
	/// handHoldEnemy then falls back to handHold, and handHoldNonCombat falls back to
	/// handHoldEnemy.
	/// </summary>
	public Transform handHold;
	public Transform handHoldEnemy;
	public Transform handHoldNonCombat;
	protected Transform useHandHold;
	/// <summary>
	/// Inverses of each grip's local rotation, cached in OnEnable so SetHandHoldPosition can cancel
	/// the grip's tilt. useHandHoldLocalRotationInverse holds the copy for whichever grip
	/// SetHandHold chose.
	/// </summary>
	protected Quaternion handHoldLocalRotationInverse;
	protected Quaternion handHoldEnemyLocalRotationInverse;
	protected Quaternion handHoldNonCombatLocalRotationInverse;
	protected Quaternion useHandHoldLocalRotationInverse;

	public WeaponHoldType weaponHoldType;

	/// <summary>
	/// Damage range rolled for each hit while thrown, before the struck enemy's
	/// thrownDamageMultiplier is applied.
	/// </summary>
	public float minThrowDamage = .5f;
	public float maxThrowDamage = .5f;

	/// <summary>
	/// Stick-in chances used by Hit. Each attack kind interpolates from the plain value toward its
	/// FullHealth value as the health curve rises, so the plain value applies to a worn-out weapon
	/// and the FullHealth value to an undamaged one.
	/// </summary>
	public float stickInChanceOnThrust;
	public float stickInChanceOnSwing;
	public float stickInChanceOnThrow;
	public float stickInChanceOnThrustFullHealth;
	public float stickInChanceOnSwingFullHealth;
	public float stickInChanceOnThrowFullHealth;
	/// <summary>
	/// Counts of earlier hits or blocks that DamageWeapon requires before it starts lowering
	/// health; zero lets every hit or block cause damage.
	/// </summary>
	public int numHitsBeforeDamage = 0;
	public int numBlocksBeforeDamage = 0;
	public bool attemptToFixStabPosition = true;

	/// <summary>
	/// Moves the stick-in child in its own local space after a stab, and only when
	/// attemptToFixStabPosition is off.
	/// </summary>
	public Vector3 localOffsetOnStab;

	[Header("Breaking and Sticking In")]
	public float breakChanceOnThrust;
	public float breakChanceOnSwing;
	public float breakChanceOnThrow;
	public float breakChanceOnBlock = 0;
	public float breakChanceOnThrustFullHealth;
	public float breakChanceOnSwingFullHealth;
	public float breakChanceOnThrowFullHealth;
	public float breakChanceOnBlockFullHealth = 0;

	/// <summary>
	/// Range for weapon-on-weapon breaks: CheckForBreak picks a uniform random point between these
	/// two values and ignores health.
	/// </summary>
	public float breakChanceWhenHitFromOtherWeaponMin;
	public float breakChanceWhenHitFromOtherWeaponMax;
	/// <summary>
	/// Probability, checked by DoBreak, that replaceWithOnBreak is spawned when the caller does not
	/// skip the roll.
	/// </summary>
	public float breakReplaceChance;
	public bool canBreakOnHitFromWeapon;

	public string breakSound;
	/// <summary>
	/// Set in OnEnable only when breakSound names a clip that SoundLibrary returns. DoBreak plays
	/// the sound only when this is true.
	/// </summary>
	protected bool hasBreakSound;
	public GameObject createOnBreak;
	public bool createOnBreakOnlyOnHost;
	public Weapon replaceWithOnBreak;
	/// <summary>
	/// The piece that stays embedded when StabInto runs; DoBreak can leave it out while it scatters
	/// the other breakChildren.
	/// </summary>
	public Transform breakStickInChild;
	public Transform[] breakChildren;

	[Header("Throwing")]
	public Vector3 cameraRelativePositionOffsetOnThrow;
	public Vector3 cameraRelativeForwardDirectionOnThrow;
	public Vector3 cameraRelativeUpDirectionOnThrow;
	public bool setToCameraRelativeRotationOnThrow = false;
	/// <summary>
	/// Per-axis torque bounds for a throw. One random fraction is shared by all three axes, so with
	/// the defaults a roll of 0.75 gives (22.5, 22.5, 22.5).
	/// </summary>
	public Vector3 randomTorqueOnThrowMin = new Vector3(-45, -45, -45);
	public Vector3 randomTorqueOnThrowMax = new Vector3(45, 45, 45);
	public float minThrowVelocity = 2.0f;
	/// <summary>
	/// Squared form of minThrowVelocity, recomputed in OnEnable so FixedUpdate can compare
	/// sqrMagnitude without a square root; a value of 2 gives 4.
	/// </summary>
	protected float minThrowVelocitySqr = 4.0f;
	/// <summary>
	/// Floor on the mass that a throw's force is divided by. A force of 10 on a 0.5 mass weapon
	/// gives a speed of 12.5, not 20.
	/// </summary>
	protected const float MinThrowMass = 0.8f;

	/// <summary>
	/// Rigidbody mass cached in OnEnable so Drop and the throw methods can restore it on a newly
	/// added Rigidbody.
	/// </summary>
	protected float mass = 1.0f;
	public bool destroyRigidbodyOnPickup = true;

	[Header("Misc")]
	public NavMeshObstacle navMeshObstacle;
	/// <summary>
	/// Taken from the NavMeshObstacle's object before OnEnable destroys that component, and
	/// disabled on pickup.
	/// </summary>
	RVOObstacle rvoObstacle;
	public bool food;

	[NonSerialized]
	public bool claimed = false;
	[NonSerialized]
	public bool existsInScene = false;
	public bool canBePickedUpByEnemies = true;

	protected float throwTime;
	/// <summary>
	/// Time of the last environment break check. It starts far in the past so the first collision
	/// is not held back by the one-second wait in OnCollisionEnter.
	/// </summary>
	protected float EnvironmentCollisionTime = -10.0f;

	public WeaponEffect weaponEffect;

	/// <summary>
	/// Seconds left on the no-collide layer after a drop; FixedUpdate counts it down while the
	/// weapon is not held.
	/// </summary>
	protected float noCollideTime = 0;

	protected bool hasBeenHeldByPlayer;

	public bool hasHighlightMesh;
	public Mesh[] highlightMeshes;

	protected const float MinTimeBetweenHitBreakChecks = 1.0f;
	/// <summary>
	/// Time and height of the previous bounce while thrown; a negative time means no bounce has
	/// been recorded yet.
	/// </summary>
	private float previousThrowCollideTime = -1;
	private float previousThrowCollideY;

	/// <summary>
	/// Added to cameraRelativePositionOffsetOnThrow before the sum is moved into world space by the
	/// player's transform.
	/// </summary>
	protected static Vector3 WeaponThrowOffset = new Vector3(-0.1f, 0.0f, 0.0f);

	protected const float MinDistanceForFixPosition = 0.2f;
	protected const float MinDistanceForFixPositionSqr = 0.2f;

	protected static Vector3 Vector3Zero = Vector3.zero;

	[Header("Instance Stuff")]
	public bool mustBePickedUpByEnemyFirst;
	public bool useFixedJoint;
	public bool rigidbodyKinematicBeforePickup;
	public bool unbreakable;

	/// <summary>
	/// Created only in multiplayer, so every use checks it first.
	/// </summary>
	JALVIRIOSyncRigidbody jalvirioSyncRigidbody;

	protected virtual void OnEnable()
	{
		// Runs each time the component is enabled. It also subscribes to time-scale callbacks,
		// which OnDisable removes again.
		thisTNObject = GetComponent<TNet.TNObject>();
		if (NetworkManager.IsMultiplayer)
			jalvirioSyncRigidbody = gameObject.AddComponent<JALVIRIOSyncRigidbody>();

		// Applies the inspector values through the setters, so the joint is created and the body
		// made kinematic before any pickup.
		SetFixedJoint(this.useFixedJoint);
		SetKinematicBeforePickup(this.rigidbodyKinematicBeforePickup);
		if (breakSound.Length > 0)
			hasBreakSound = SoundLibrary.GetClip(breakSound) != null;

		this.existsInScene = true;

		// Voxel weapons start disabled and are switched on only by PickUp.
		int numVoxelWeapons = voxelWeapons.Length;
		for (int i = 0; i < numVoxelWeapons; i++) {
			voxelWeapons[i].parentWeapon = this;
			voxelWeapons[i].enabled = false;
		}

		// Only the RVO obstacle on the same object is kept. The NavMeshObstacle is destroyed and
		// its reference cleared, so the later check in PickUp finds nothing.
		if (navMeshObstacle)
		{
			rvoObstacle = navMeshObstacle.GetComponent<RVOObstacle>();
			Destroy(navMeshObstacle);
			navMeshObstacle = null;
		}

		impactEffects = GetComponent<ImpactEffects>();

		thisRigidbody = GetComponent<Rigidbody>();
		if (thisRigidbody)
		{
			// Continuous detection from the start; FixedUpdate lowers it to Discrete once a
			// dropped weapon's no-collide time runs out.
			thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
			mass = thisRigidbody.mass;
		}

		// This fallback chain must run before the inverse rotations below are taken, since each of
		// those reads a hand-hold's localRotation.
		if (handHold == null)
			handHold = transform;

		if (handHoldEnemy == null)
			handHoldEnemy = handHold;

		if (handHoldNonCombat == null)
			handHoldNonCombat = handHoldEnemy != null ? handHoldEnemy : handHold;

		handHoldLocalRotationInverse = Quaternion.Inverse(handHold.localRotation);
		handHoldEnemyLocalRotationInverse = Quaternion.Inverse(handHoldEnemy.localRotation);
		handHoldNonCombatLocalRotationInverse = Quaternion.Inverse(handHoldNonCombat.localRotation);
		// The Transform converts to true here because handHold was just given a value, so the
		// weapon starts in the player combat grip.
		SetHandHold(handHold, false);

		minThrowVelocitySqr = minThrowVelocity * minThrowVelocity;

		SetLayerRecursive(LayerManager.UnusedWeaponLayer);

		// Every child collider except voxel weapon ones gets a WeaponChild that points back at
		// this weapon.
		childColliders = GetComponentsInChildren<Collider>();
		int numChildColliders = childColliders.Length;
		for (int i = 0; i < numChildColliders; i++)
		{
			if (childColliders[i].GetComponent<VoxelWeapon>())
				continue;

			WeaponChild weaponChild = childColliders[i].gameObject.AddComponent<WeaponChild>();
			weaponChild.Setup(this);
		}

		StartCoroutine(CheckEnemyHitTimings());

		TimeScaleManager.TimeNormalCallbacks += TimeNormal;
		TimeScaleManager.TimeSlowCallbacks += TimeSlow;
		// Called once directly so interpolation is off before any callback fires.
		TimeNormal();
	}

	protected virtual void OnDisable()
	{
		TimeScaleManager.TimeNormalCallbacks -= TimeNormal;
		TimeScaleManager.TimeSlowCallbacks -= TimeSlow;
	}

	protected virtual void FixedUpdate()
	{
		float timeNow = Time.time;

		// A throw ends once it is older than 0.5 s and the body's speed has dropped below
		// minThrowVelocity. The grace period keeps a slow launch from ending on its first frames.
		if (thrown)
		{
			if (timeNow - throwTime > 0.5f)
			{
				if (thisRigidbody != null)
				{
					if (thisRigidbody.velocity.sqrMagnitude < minThrowVelocitySqr)
					{
						SetLayerRecursive(LayerManager.UnusedWeaponLayer);

						StopThrowSound();
						thrown = false;

						int numVoxelWeapons = voxelWeapons.Length;
						for (int i = 0; i < numVoxelWeapons; i++) {
							voxelWeapons[i].enabled = false;
						}

						currentHitForce = 0;
						SetChildCollision(false);

						RemoveChildRigidbodies();
						// Returns so the drop timer below is not also processed on the frame the
						// throw ends.
						return;
					}
				}
			}
		}

		if (!held)
		{
			// Counts down the 5 s set by Drop; when it expires the weapon rejoins the unused layer
			// and switches to Discrete detection. Inside FixedUpdate, Time.deltaTime returns the
			// fixed step.
			if (noCollideTime > 0)
			{
				noCollideTime -= Time.deltaTime;
				if (noCollideTime < 0)
				{
					SetLayerRecursive(LayerManager.UnusedWeaponLayer);
					if (thisRigidbody)
						thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
				}
			}
		}
	}

	/// <summary>
	/// Records the flag and, when it is on, adds a FixedJoint with a break force of 20 unless some
	/// Joint already exists. Turning the flag off removes nothing here; PickUp removes the joint.
	/// </summary>
	public void SetFixedJoint(bool fixedJoint)
	{
		this.useFixedJoint = fixedJoint;
		if (useFixedJoint)
		{
			Joint joint = GetComponent<Joint>();
			if (!joint)
			{
				joint = gameObject.AddComponent<FixedJoint>();
				joint.breakForce = 20;
			}
		}
	}

	/// <summary>
	/// Acts only when the flag is turned on; PickUp and Drop set the kinematic state afterwards.
	/// </summary>
	public void SetKinematicBeforePickup(bool doKinematic)
	{
		rigidbodyKinematicBeforePickup = doKinematic;
		if (rigidbodyKinematicBeforePickup)
		{
			Rigidbody rb = GetComponent<Rigidbody>();
			if (rb)
				rb.isKinematic = true;
		}
	}

	/// <summary>
	/// Interpolation is on only while time is slowed, and TimeNormal turns it off again.
	/// </summary>
	public void TimeSlow()
	{
		if (thisRigidbody)
		{
			thisRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		}
	}

	public void TimeNormal()
	{
		if (thisRigidbody)
		{
			thisRigidbody.interpolation = RigidbodyInterpolation.None;
		}
	}

	/// <summary>
	/// Removes enemyHits entries older than TimeBetweenEnemyHits. Each weapon draws its own offset
	/// once, so its checks come every 1 to 2 seconds and different weapons are spread across
	/// frames.
	/// </summary>
	protected virtual IEnumerator CheckEnemyHitTimings()
	{
		float randomF = UnityEngine.Random.Range(0.0f, 1.0f);
		while (enabled)
		{
			yield return new WaitForSeconds(1.0f + randomF);

			int numEnemyHits = enemyHits.Count;
			for (int i = 0; i < numEnemyHits; i++)
			{
				if ((Time.time - enemyHits[i].hitTime) > TimeBetweenEnemyHits)
				{
					enemyHits.RemoveAt(i);
					// Steps back after RemoveAt because the next entry has shifted into slot i.
					i--;
					numEnemyHits = enemyHits.Count;
				}
			}
		}
	}

	public override void PickUp(IEnemyTarget characterPickingUp, Transform newParent, WeaponAttack weaponAttack, bool removeRigidbody)
	{
		mustBePickedUpByEnemyFirst = false;

		// The joint that anchored the weapon before pickup is removed, and the flag is cleared so
		// it is not rebuilt.
		if (this.useFixedJoint)
		{
			FixedJoint joint = gameObject.GetComponent<FixedJoint>();
			Destroy(joint);
			this.useFixedJoint = false;
		}

		characterHolding = characterPickingUp;
		if (characterPickingUp == CharacterManager.player)
		{
			SetHandHold(true, false);
			// StatsManager counts each weapon object once, the first time the player holds it.
			if (!hasBeenHeldByPlayer)
				StatsManager.CurrentLevelWeaponsUsed++;

			hasBeenHeldByPlayer = true;
			wasLastHeldByThisPlayer = true;
		}
		else
		{
			wasLastHeldByThisPlayer = false;
		}
		if (heldByPlayer)
		{
			wasLastHeldByPlayer = true;
			if (weaponEffect)
			{
				weaponEffect.PlayerPickUp();
			}
		}
		else
		{
			wasLastHeldByPlayer = false;
			if (weaponEffect)
			{
				weaponEffect.EnemyPickUp();
			}
		}

		claimed = true;

		if (navMeshObstacle)
		{
			navMeshObstacle.enabled = false;
		}
		if (rvoObstacle)
		{
			rvoObstacle.enabled = false;
		}
		this.weaponAttack = weaponAttack;
		if (impactEffects)
		{
			impactEffects.enabled = false;
		}
		this.held = true;
		hasBeenHeld = true;

		this.transform.parent = newParent;

		// The body is destroyed only when both the weapon and the caller allow it. Otherwise it
		// stays without gravity, using continuous detection for the player and turning kinematic
		// for others. Destroy takes effect at frame end, after which thisRigidbody reads as null,
		// and Drop or a throw adds a new body.
		if (destroyRigidbodyOnPickup && removeRigidbody)
		{
			Destroy(thisRigidbody);
		}
		else
		{
			thisRigidbody.useGravity = false;

			if (heldByPlayer)
				thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
			else
				thisRigidbody.isKinematic = true;
		}

		// Cleared so a countdown left over from an earlier drop cannot change the layer after a
		// later throw.
		noCollideTime = 0f;
		SetLayerRecursive(LayerManager.HeldWeaponLayer);

		int numVoxelWeapons = voxelWeapons.Length;
		for (int i = 0; i < numVoxelWeapons; i++) {
			voxelWeapons[i].enabled = true;
		}

		AddChildRigidbodies();

		// Sync is off while the weapon is held; Drop and the throw methods turn it back on.
		if (jalvirioSyncRigidbody)
			jalvirioSyncRigidbody.isActive = false;
	}

	public override void Drop(bool takeTempOwnership = true)
	{
		weaponAttack = null;
		characterHolding = null;
		claimed = false;
		StopWooshSound();
		StopThrowSound();
		if (impactEffects)
		{
			impactEffects.enabled = true;
		}
		if (this.weaponEffect)
		{
			weaponEffect.Drop();
		}
		this.held = false;

		// For 5 s the weapon sits on a no-collide layer; FixedUpdate then moves it to the unused
		// layer.
		SetLayerRecursive(LayerManager.UnusedWeaponNoCollideLayer);
		noCollideTime = 5f;

		// A body destroyed on pickup is rebuilt here with the cached mass.
		if (thisRigidbody == null)
		{
			thisRigidbody = gameObject.AddComponent<Rigidbody>();
			thisRigidbody.mass = mass;
		}

		if (jalvirioSyncRigidbody != null)
		{
			jalvirioSyncRigidbody.mRb = thisRigidbody;
			if(takeTempOwnership)
				jalvirioSyncRigidbody.TakeTemporaryOwnership(false);
		}

		// The weapon starts falling from rest, and SetParent with true keeps its world pose when
		// it is detached.
		thisRigidbody.velocity = Vector3.zero;
		thisRigidbody.useGravity = true;
		thisRigidbody.isKinematic = false;
		thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
		transform.SetParent(null, true);

		int numVoxelWeapons = voxelWeapons.Length;
		for (int i = 0; i < numVoxelWeapons; i++) {
			voxelWeapons[i].enabled = false;
		}
		RemoveChildRigidbodies();

		if (jalvirioSyncRigidbody)
			jalvirioSyncRigidbody.isActive = true;
	}

	/// <summary>
	/// Used by StabInto to attach the weapon to what it hit. Unlike Drop, it adds no body and
	/// starts no no-collide timer, and with destroyRigidbodyOnPickup set it removes the body so the
	/// weapon moves with its new parent.
	/// </summary>
	public override void Reparent(Transform newParent)
	{
		weaponAttack = null;
		this.held = false;
		if (impactEffects)
		{
			impactEffects.enabled = false;
		}
		if (destroyRigidbodyOnPickup)
		{
			Destroy(thisRigidbody);
		}

		SetLayerRecursive(LayerManager.DefaultLayer);
		noCollideTime = 0;

		this.transform.parent = newParent;
	}

	public override void Throw(Vector3 force, float damageMultiplier)
	{
		this.held = false;
		this.thrown = true;
		// Clears the bounce record used by OnCollisionEnter.
		previousThrowCollideTime = -1f;

		PlayThrowSound();

		noCollideTime = 0f;
		// The layer is chosen from heldByPlayer before characterHolding is cleared below.
		SetLayerRecursive(heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);
		weaponAttack = null;
		characterHolding = null;
		claimed = false;

		if (impactEffects)
		{
			impactEffects.enabled = true;
		}
		if (this.weaponEffect)
		{
			weaponEffect.Throw();
		}

		throwTime = Time.time;

		transform.parent = null;

		if (thisRigidbody == null)
		{
			thisRigidbody = gameObject.AddComponent<Rigidbody>();
			thisRigidbody.mass = mass;
		}
		if (jalvirioSyncRigidbody != null)
		{
			jalvirioSyncRigidbody.mRb = thisRigidbody;
			jalvirioSyncRigidbody.TakeTemporaryOwnership(false);
		}

		thisRigidbody.useGravity = true;
		thisRigidbody.isKinematic = false;

		// Speed is force divided by mass with a floor of MinThrowMass: a force of 10 on a mass of
		// 2 gives 5.
		thisRigidbody.velocity = force / Mathf.Max(MinThrowMass, thisRigidbody.mass);

		Vector3 relativePos = cameraRelativePositionOffsetOnThrow;
		relativePos.x += WeaponThrowOffset.x;
		relativePos.y += WeaponThrowOffset.y;
		relativePos.z += WeaponThrowOffset.z;

		// The offset is expressed in the player's local axes; TransformVector also applies the
		// player's scale.
		transform.position += EntityManager.MainPlayerTransform.TransformVector(relativePos);
		if (setToCameraRelativeRotationOnThrow)
			transform.rotation = Quaternion.LookRotation(CameraManager.MainCameraTransform().TransformDirection(cameraRelativeForwardDirectionOnThrow), CameraManager.MainCameraTransform().TransformDirection(cameraRelativeUpDirectionOnThrow));
		Vector3 relativeTorque = Vector3.Lerp(randomTorqueOnThrowMin, randomTorqueOnThrowMax, UnityEngine.Random.value);

		// World angular velocity is set directly, and the same local torque is then added again as
		// an impulse.
		thisRigidbody.angularVelocity = transform.TransformVector(relativeTorque);
		thisRigidbody.AddRelativeTorque(relativeTorque, ForceMode.Impulse);
		currentHitForce = hitForce;

		// Child collision is turned on only when the weapon has some hit force.
		SetChildCollision(currentHitForce > 0f);

		if (jalvirioSyncRigidbody)
			jalvirioSyncRigidbody.isActive = true;
	}

	/// <summary>
	/// Applies a throw whose pose and velocities arrive as arguments. Unlike Throw, it does no
	/// force scaling, camera offset or random spin, and takes no temporary ownership.
	/// </summary>
	public override void ThrowFromOther(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity)
	{
		this.held = false;
		this.thrown = true;
		previousThrowCollideTime = -1f;

		noCollideTime = 0f;
		weaponAttack = null;
		characterHolding = null;
		claimed = false;

		if (transform == null) {
			return;
		}

		PlayThrowSound();

		SetLayerRecursive(heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);

		if (impactEffects)
		{
			impactEffects.enabled = true;
		}
		if (this.weaponEffect)
		{
			weaponEffect.Throw();
		}

		throwTime = Time.time;

		transform.parent = null;

		if (thisRigidbody == null)
		{
			thisRigidbody = gameObject.AddComponent<Rigidbody>();
			thisRigidbody.mass = mass;
		}
		if (jalvirioSyncRigidbody != null)
		{
			jalvirioSyncRigidbody.mRb = thisRigidbody;
		}

		thisRigidbody.useGravity = true;
		thisRigidbody.isKinematic = false;
		thisRigidbody.velocity = velocity;
		transform.position = position;
		transform.rotation = rotation;
		thisRigidbody.angularVelocity = angularVelocity;
		currentHitForce = hitForce;

		SetChildCollision(currentHitForce > 0f);

		if (jalvirioSyncRigidbody)
			jalvirioSyncRigidbody.isActive = true;
	}

	public override void AddTorque(Vector3 torque)
	{
		thisRigidbody.AddTorque(torque);
	}

	/// <summary>
	/// Leaves the object in the scene without its weapon links: WeaponChild components and voxel
	/// weapon objects are removed, and in single player or on the host this component itself is
	/// destroyed while the GameObject stays.
	/// </summary>
	public override void DestroyWeapon(bool environmentOnlyCollision = false)
	{
		StopWooshSound();
		StopThrowSound();
		SetLayerRecursive(environmentOnlyCollision ? LayerManager.EnvironmentOnlyLayer : LayerManager.DefaultLayer);

		WeaponChild[] weaponChildren = GetComponentsInChildren<WeaponChild>();
		int numChildren = weaponChildren.Length;
		for (int i = 0; i < numChildren; i++)
		{
			Destroy(weaponChildren[i]);
		}
		int numVoxelWeapons = voxelWeapons.Length;
		for (int i = 0; i < numVoxelWeapons; i++) {
			Destroy(voxelWeapons[i].gameObject);
		}
		if (NetworkManager.IsSinglePlayerOrHost)
			Destroy(this);
	}

	/// <summary>
	/// The combat grip is handHold for the player or handHoldEnemy for enemies; the non-combat grip
	/// is the same for anyone. Copying the four components is a plain assignment of the cached
	/// inverse.
	/// </summary>
	public void SetHandHold(bool combatHold, bool enemy)
	{
		if (combatHold)
		{
			useHandHold = enemy ? handHoldEnemy : handHold;
			if (!enemy)
			{
				useHandHoldLocalRotationInverse.x = handHoldLocalRotationInverse.x;
				useHandHoldLocalRotationInverse.y = handHoldLocalRotationInverse.y;
				useHandHoldLocalRotationInverse.z = handHoldLocalRotationInverse.z;
				useHandHoldLocalRotationInverse.w = handHoldLocalRotationInverse.w;
			}
			else
			{
				useHandHoldLocalRotationInverse.x = handHoldEnemyLocalRotationInverse.x;
				useHandHoldLocalRotationInverse.y = handHoldEnemyLocalRotationInverse.y;
				useHandHoldLocalRotationInverse.z = handHoldEnemyLocalRotationInverse.z;
				useHandHoldLocalRotationInverse.w = handHoldEnemyLocalRotationInverse.w;
			}
		}
		else
		{
			useHandHold = handHoldNonCombat;
			useHandHoldLocalRotationInverse.x = handHoldNonCombatLocalRotationInverse.x;
			useHandHoldLocalRotationInverse.y = handHoldNonCombatLocalRotationInverse.y;
			useHandHoldLocalRotationInverse.z = handHoldNonCombatLocalRotationInverse.z;
			useHandHoldLocalRotationInverse.w = handHoldNonCombatLocalRotationInverse.w;
		}
	}

	public override void SetHandHoldPosition(Vector3 position, Vector3 forward, Vector3 up)
	{
		// Rotation is set first because turning the weapon moves the grip. The weapon is then
		// shifted by the grip-to-pivot offset so the grip lands on position: with the grip 0.3
		// above the pivot and a target of (0,1,0), the weapon ends at (0,0.7,0).
		transform.rotation = Quaternion.LookRotation(forward, up) * useHandHoldLocalRotationInverse;

		Vector3 handHoldPosition = useHandHold.position;
		Vector3 weaponPosition = transform.position;

		position.x -= handHoldPosition.x - weaponPosition.x;
		position.y -= handHoldPosition.y - weaponPosition.y;
		position.z -= handHoldPosition.z - weaponPosition.z;

		transform.position = position;
	}

	public override void StartAttacking()
	{
		isAttacking = true;

		if (weaponEffect)
		{
			weaponEffect.Attack();
		}

		// Plays the hit sound at the start of the attack rather than on contact, choosing the head
		// sound when one is set.
		if (this.playHitSoundOnAttack)
		{
			if (hasHitHeadSound)
			{
				JALVIRIOSoundManager.PlayOneShot(hitHeadSound, transform.position, transform, hitVolume);
			}
			else if (hasHitSound)
			{
				JALVIRIOSoundManager.PlayOneShot(hitSound, transform.position, transform, hitVolume);
			}
		}

		SetLayerRecursive(heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);
		currentHitForce = hitForce;
		SetChildCollision(currentHitForce > 0f);
	}

	/// <summary>
	/// Same as StartAttacking, except that isAttacking is not set and the sound is not attached to
	/// the weapon's transform.
	/// </summary>
	public override void StartAttackingEnemy()
	{
		if (weaponEffect)
		{
			weaponEffect.Attack();
		}
		if (this.playHitSoundOnAttack)
		{
			if (hasHitHeadSound)
			{
				JALVIRIOSoundManager.PlayOneShot(hitHeadSound, transform.position, null, hitVolume);
			}
			else if (hasHitSound)
			{
				JALVIRIOSoundManager.PlayOneShot(hitSound, transform.position, null, hitVolume);
			}
		}
		SetLayerRecursive(heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);
		currentHitForce = hitForce;
		SetChildCollision(currentHitForce > 0f);
	}

	/// <summary>
	/// Returns to the held layer with zero force and child collision off. A player's woosh sound is
	/// left playing.
	/// </summary>
	public override void StopAttacking()
	{
		isAttacking = false;

		if (!heldByPlayer)
			StopWooshSound();

		SetLayerRecursive(LayerManager.HeldWeaponLayer);
		currentHitForce = 0f;

		SetChildCollision(false);
	}

	protected void OnCollisionEnter(Collision collision)
	{
		// Only a weapon last held by a player reacts here, and in multiplayer only on the host.
		if (!wasLastHeldByPlayer)
			return;

		if (NetworkManager.IsMultiplayerAndNotHost)
			return;

		// Bounce damping: each collision measures the vertical speed since the previous one. Below
		// 0.15 units per second, which includes falling, the spin is zeroed and the record
		// cleared. Example: y of 1.00 at 2.0 s, then 1.05 at 2.5 s, gives 0.1, so the spin stops.
		if (thrown || (GameManager.IsArena && !thisRigidbody.IsSleeping()))
		{
			if (previousThrowCollideTime > 0)
			{
				float relativeY = thisRigidbody.position.y;
				if ((relativeY - previousThrowCollideY) / (Time.time - previousThrowCollideTime) < 0.15f)
				{
					thisRigidbody.angularVelocity = Vector3Zero;
					previousThrowCollideTime = -1;
				}
				else
				{
					previousThrowCollideTime = Time.time;
					previousThrowCollideY = relativeY;
				}
			}
			else
			{
				previousThrowCollideTime = Time.time;
				previousThrowCollideY = thisRigidbody.position.y;
			}
		}

		// Environment checks run at most once per second after the last break check.
		if (Time.time < EnvironmentCollisionTime + 1f)
			return;

		if (stopAttackIfHitEnvironment)
			HitSomething();
		int numContacts = collision.contacts.Length;
		// Only the first contact is examined.
		for (int i = 0; i < Mathf.Min(1, numContacts); i++)
		{
			Vector3 normal = collision.contacts[i].normal;
			if (replaceWithOnBreak && weaponAttack)
			{
				if (weaponAttack.isStabbing || weaponAttack.isSwinging || thrown)
				{
					// The time is recorded before the roll, so a failed roll also starts the
					// one-second wait.
					EnvironmentCollisionTime = Time.time;

					// Passing true for otherWeaponHit changes nothing here, because CheckForBreak
					// tries its stab, swing and throw branches first and one of them always
					// matches. Skipping the replace chance means a break on single player or the
					// host always spawns the replacement.
					if (CheckForBreak(-normal, true, 1.0f, true))
					{
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when health was lowered. Cheats or unbreakable keep it false, and in Hit
	/// that also rules out sticking in and breaking.
	/// </summary>
	public override bool DamageWeapon(float amount, bool wasBlocking = false)
	{
		bool wasDamaged = false;
		if (!CheatsManager.UnbreakableWeapons && !unbreakable)
		{
			if ((!wasBlocking && hitCount >= numHitsBeforeDamage) || (wasBlocking && blockCount >= numBlocksBeforeDamage))
			{
				SetHealth(health - amount);
				wasDamaged = true;
			}
		}
		return wasDamaged;
	}

	public override void StabInto(Transform otherTransform, Vector3 hitOffset, Vector3 normal, Vector3 hitPoint, Vector3 hitFromPoint)
	{
		// When the squared distance to hitPoint exceeds the threshold, moves the weapon along that
		// line until it is 0.2 away: a hit 1.0 away moves it 0.8 closer.
		if (attemptToFixStabPosition) {
			Vector3 dif = hitPoint - transform.position;
			float mag = dif.sqrMagnitude;
			if (mag > MinDistanceForFixPositionSqr) {
				float mag2 = Mathf.Sqrt(mag);
				float extraMag = mag2 - MinDistanceForFixPosition;
				transform.position = transform.position + (dif*(extraMag/mag2));
			}
		}

		// With a stick-in child, the weapon breaks with zero force while leaving that child out,
		// and the child is moved onto otherTransform. Without one, the whole weapon is reparented.
		// DestroyWeapon then removes its weapon behaviour.
		if (breakStickInChild)
		{
			Transform stuckInWeapon = breakStickInChild;

			Reparent(null);
			Break(Vector3Zero, true, false, false);

			stuckInWeapon.SetParent(otherTransform);
			DestroyWeapon();

			if (!attemptToFixStabPosition)
				stuckInWeapon.Translate(localOffsetOnStab, Space.Self);
		}
		else
		{
			Reparent(otherTransform);
			DestroyWeapon();
		}
	}

	public override bool Hit(Bodypart bodyPart, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint, bool playerHitting)
	{
		bool hit = false;

		// Player hits count only for a weapon this player last held.
		if (playerHitting && !wasLastHeldByThisPlayer)
			return hit;

		if (held || thrown)
		{
			bool breakWeaponCheck = false;
			bool stickInCheck = false;
			bool damageWeapon = false;

			StopWooshSound();
			StopThrowSound();

			// Dead state is read before damage is applied, so the later break chance reflects the
			// target as it was.
			bool isDead = bodyPart && bodyPart.enemy.isDead;

			if (bodyPart && HitEnemy(bodyPart.enemy))
			{
				Enemy enemy = characterHolding == null ? null : characterHolding.GetEnemy();
				// Thrown hits roll the throw range scaled by the target's multiplier; held hits
				// roll minDamage to maxDamage. Both can then be scaled for downed targets and by
				// an enemy holder.
				float damage = (thrown ? UnityEngine.Random.Range(minThrowDamage, maxThrowDamage) * bodyPart.enemy.thrownDamageMultiplier : UnityEngine.Random.Range(minDamage, maxDamage));
				if (playerHitting && bodyPart.enemy.IsKnockedDown)
					damage *= damageMultiplierForDownedEnemies;
				if (enemy)
					damage *= enemy.attackDamageMultiplier;

				// The weapon wears only from player hits on attached parts of living enemies.
				if (playerHitting && !bodyPart.severed && !isDead)
				{
					damageWeapon = DamageWeapon(weaponDamageAmountOnHit);
				}

				if (shock)
				{
					if (bodyPart.severed)
					{
						VoxelObject vo = bodyPart.GetComponent<VoxelObject>();
						vo.Shock(2.3f, true);
					}
					else
					{
						bodyPart.enemy.Shock(2.3f);
					}
				}

				float currentKnockbackForce = playerHitting && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.HardHitter) ? knockbackForce * HardHitterForceMultiplier : knockbackForce;

				// Impact animation is scaled by a random factor between 0.5 and 1: a roll of 0
				// gives half, a roll of 1 gives the full amount.
				if ( !bodyPart.severed )
					bodyPart.Hit(damage, hitFromPoint, point, -normal, currentKnockbackForce, impactAnimationAmount + ((UnityEngine.Random.value * 0.5f - 0.5f) * impactAnimationAmount), this);

				// Player hits always get the wound effect; other hits get the minor one half the
				// time.
				if (playerHitting)
					EntityManager.BluntWoundEffect(bodyPart.transform, point, normal, true);
				else if (UnityEngine.Random.value < 0.5f)
					EntityManager.BluntWoundEffectMinor(bodyPart.transform, point, normal, true);
				
				// The hit sound plays here only if StartAttacking did not already play it.
				if (!playHitSoundOnAttack)
				{
					if (hasHitHeadSound && bodyPart.isHead)
					{

						JALVIRIOSoundManager.PlayOneShot(hitHeadSound, point, null, hitVolume);
					}
					else if (hasHitSound)
					{

						JALVIRIOSoundManager.PlayOneShot(hitSound, point, null, hitVolume);
					}
				}

				if (held || thrown)
				{
					if (wasLastHeldByThisPlayer && damageWeapon)
					{
						// Health curve 1 - (1 - health*healthRecip)^2.5 gives 1 at full, about
						// 0.82 at 0.5 and 0 at 0. The roll 1 - (1 - u)^HardHitterForceMultiplier
						// succeeds when it is at most the interpolated chance.
						float stickInMod = 1.0f - Mathf.Pow(1.0f - health * healthRecip, 2.5f);
						float stickInModRandom = 1.0f - Mathf.Pow(1.0f - UnityEngine.Random.value, HardHitterForceMultiplier);

						float breakChanceOnSwingModedRecipOfChance = 0;
						float breakChanceOnSwingModedRecipOfChanceFullHealth = 1.0f;

						if (weaponAttack != null && weaponAttack.isStabbing)
						{
							breakChanceOnSwingModedRecipOfChance = Mathf.Lerp(stickInChanceOnThrust, stickInChanceOnThrustFullHealth, stickInMod);
							breakChanceOnSwingModedRecipOfChanceFullHealth = stickInChanceOnThrustFullHealth;
						}
						else if (weaponAttack != null && weaponAttack.isSwinging)
						{
							breakChanceOnSwingModedRecipOfChance = Mathf.Lerp(stickInChanceOnSwing, stickInChanceOnSwingFullHealth, stickInMod);
							breakChanceOnSwingModedRecipOfChanceFullHealth = stickInChanceOnSwingFullHealth;
						}
						else if (thrown)
						{
							breakChanceOnSwingModedRecipOfChance = Mathf.Lerp(stickInChanceOnThrow, stickInChanceOnThrowFullHealth, stickInMod);
							breakChanceOnSwingModedRecipOfChanceFullHealth = stickInChanceOnThrowFullHealth;
						}

						// Only break if not at full health or unless it would always break in a normal circumstance
						if (breakChanceOnSwingModedRecipOfChanceFullHealth > 0.3f || stickInMod < 0.75f)
						{
							// The gate passes when the full-health chance exceeds 0.3, or when the
							// curve is below 0.75, which happens once health*healthRecip falls
							// under about 0.43.
							if ((stickInModRandom - breakChanceOnSwingModedRecipOfChance) <= 0)
							{
								stickInCheck = true;
								if (thrown)
								{
									// A thrown weapon sticks itself in; a held one goes through
									// its WeaponAttack.
									StabInto(bodyPart.transform, point - farPoint, normal, point, hitFromPoint);
								}
								else
								{
									weaponAttack.StabInto(bodyPart.transform, point - farPoint, normal, point, hitFromPoint);
								}
							}
						}
					}
				}

				// Living, attached targets may be knocked down with chance knockdownChance.
				// Otherwise the part may explode: always when an enemy holder has explodeOnHits,
				// or with explodeVoxelChance for the player or no holder.
				if (!bodyPart.severed && !bodyPart.enemy.IsDeadOrWillDie())
				{
					float knockdownRand = UnityEngine.Random.value;
					if ((knockdownRand - knockdownChance) <= 0)
					{
						bodyPart.enemy.Knockdown(-normal * currentKnockbackForce, point, true);
					}
				}
				else
				{
					if (enemy)
					{
						bodyPart.enemy.addPowerOnDeath = false;

						if (enemy.explodeOnHits)
							bodyPart.Explode(explodeVoxelForceMin, explodeVoxelForceMax, hitFromPoint, UnityEngine.Random.value < 0.2f, false, explodeVoxelSize);
					}
					else
					{
						float explodeRand = UnityEngine.Random.value;
						if ((explodeRand - explodeVoxelChance) <= 0)
						{
							bodyPart.Explode(explodeVoxelForceMin, explodeVoxelForceMax, hitFromPoint, UnityEngine.Random.value < 0.2f, false, explodeVoxelSize);
						}
					}
				}

				// Any hit that did not stick in leads to a break check, so a weapon that stuck in
				// is never also broken here.
				if (!stickInCheck)
				{
					breakWeaponCheck = true;
				}

				if (replaceWithOnBreak && weaponAttack)
				{
					if (weaponAttack.isStabbing || weaponAttack.isSwinging || thrown)
					{
						breakWeaponCheck = true;
					}
				}


				if (damageWeapon && !stickInCheck && breakWeaponCheck)
				{
					if (thrown || (weaponAttack && (weaponAttack.isSwinging || weaponAttack.isStabbing)))
					{
						// When the target was already dead, the chance is multiplied by
						// TimeBetweenEnemyHits instead of 1.
						CheckForBreak(-normal, false, isDead ? TimeBetweenEnemyHits : 1.0f, false);
					}
				}

				if (playerHitting)
				{
					// hitCount rises after the damage check, so each hit is judged against the
					// number of earlier player hits.
					hitCount++;
				}
			}

			// The result is true for any held or thrown weapon, even when HitEnemy rejects the
			// part.
			hit = true;
		}

		return hit;
	}

	public override bool CheckForBreak(Vector3 breakDir, bool otherWeaponHit, float chanceMod, bool ignoreReplaceChance = false)
	{
		float breakChanceOnSwingModedRecipOfChance = 0;
		float breakChanceOnSwingModedRecipOfChanceFullHealth = 1.0f;

		// Same health curve as in Hit: 1 at full health, 0 at none.
		float breakMod = 1.0f - Mathf.Pow(1.0f - health * healthRecip, 2.5f);
		// Branch order decides the case: stab, swing, throw, weapon-on-weapon, then block. Only
		// the weapon-on-weapon case ignores health.
		if (weaponAttack && weaponAttack.isStabbing)
		{
			breakChanceOnSwingModedRecipOfChance = Mathf.Lerp(breakChanceOnThrust, breakChanceOnThrustFullHealth, breakMod);
			breakChanceOnSwingModedRecipOfChanceFullHealth = breakChanceOnThrustFullHealth;
		}
		else if (weaponAttack && weaponAttack.isSwinging)
		{
			breakChanceOnSwingModedRecipOfChance = Mathf.Lerp(breakChanceOnSwing, breakChanceOnSwingFullHealth, breakMod);
			breakChanceOnSwingModedRecipOfChanceFullHealth = breakChanceOnSwingFullHealth;
		}
		else if (thrown)
		{
			breakChanceOnSwingModedRecipOfChance = Mathf.Lerp(breakChanceOnThrow, breakChanceOnThrowFullHealth, breakMod);
			breakChanceOnSwingModedRecipOfChanceFullHealth = breakChanceOnThrowFullHealth;
		}
		else if (otherWeaponHit)
		{
			breakChanceOnSwingModedRecipOfChance = Mathf.Lerp(breakChanceWhenHitFromOtherWeaponMin, breakChanceWhenHitFromOtherWeaponMax, UnityEngine.Random.value);
			breakChanceOnSwingModedRecipOfChanceFullHealth = breakChanceWhenHitFromOtherWeaponMax;
		}
		else
		{
			breakChanceOnSwingModedRecipOfChance = Mathf.Lerp(breakChanceOnBlock, breakChanceOnBlockFullHealth, breakMod);
			breakChanceOnSwingModedRecipOfChanceFullHealth = breakChanceOnBlockFullHealth;
		}

		// chanceMod scales the result: a chance of 0.4 with a chanceMod of 0.5 becomes 0.2.
		breakChanceOnSwingModedRecipOfChance *= chanceMod;

		// Same skewed roll and full-health gate as for sticking in within Hit.
		float breakRand = 1.0f - Mathf.Pow(1.0f - UnityEngine.Random.value, HardHitterForceMultiplier);

		// Only break if not at full health or unless it would always break in a normal circumstance
		if (breakChanceOnSwingModedRecipOfChanceFullHealth > 0.3f || breakMod < 0.75f)
		{
			if ((breakRand - breakChanceOnSwingModedRecipOfChance) <= 0)
			{
				BreakAndReplace(breakDir, ignoreReplaceChance);
				return true;
			}
		}

		return false;
	}

	public void BreakAndReplace(Vector3 breakDir, bool ignoreReplaceChance)
	{
		// The direction is multiplied by 200 to give the force on the pieces, and the replacement
		// is considered.
		Break(breakDir * 200.0f, false, true, ignoreReplaceChance);
	}

	public override void Break(Vector3 force, bool ignoreStickInChild, bool checkReplace, bool ignoreReplaceChance)
	{
		// Single player and the host break at once. A client sends message 71 with the same
		// arguments to the host and breaks only when the host relays it back.
		if (NetworkManager.IsSinglePlayer)
		{
			DoBreak(force, ignoreStickInChild, checkReplace, ignoreReplaceChance);
		}
		else if (NetworkManager.IsMultiplayerAndHost)
		{
			DoBreak(force, ignoreStickInChild, checkReplace, ignoreReplaceChance);
		}
		else if (NetworkManager.IsMultiplayerAndNotHost)
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, 71,
				new object[] { force, ignoreStickInChild, checkReplace, ignoreReplaceChance });
		}
	}

	[TNet.RFC(71)]
	public void DoBreak(Vector3 force, bool ignoreStickInChild, bool checkReplace, bool ignoreReplaceChance)
	{
		// Only the host relays, so clients that receive the relay do not resend it.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, 71,
				new object[] { force, ignoreStickInChild, checkReplace, ignoreReplaceChance });
		}

		// Holding state is captured before DropWeapon clears it.
		bool wasHeld = held;
		IEnemyTarget holder = characterHolding;

		if (wasHeld && weaponAttack)
		{
			weaponAttack.DropWeapon(false);
		}


		if (NetworkManager.IsSinglePlayerOrHost)
		{
			// The replacement is spawned only in single player or on the host. It gets the
			// holder's player ID when the weapon was held, and 0 otherwise.
			if (checkReplace && (replaceWithOnBreak != null))
			{
				if (ignoreReplaceChance || (UnityEngine.Random.value - breakReplaceChance) <= 0)
				{
					if (wasHeld && holder != null)
					{
						EntityManager.CreateWeapon(replaceWithOnBreak, transform.position, transform.rotation, holder.GetPlayerID(), 0, 0, false, false, true);
					}
					else
					{
						EntityManager.CreateWeapon(replaceWithOnBreak, transform.position, transform.rotation, 0, 0, 0, false, false, true);
					}
				}
			}
		}

		if (this == null)
		{
			Debug.Log("Null");
			return;
		}

		// Each break child is detached, given a body if it lacks one, pushed by the force, freed
		// of joints, made visible and handed to RemovePhysicsAndCollision.
		int numBreakChildren = breakChildren.Length;
		for (int i = 0; i < numBreakChildren; i++)
		{
			Transform breakChild = breakChildren[i];

			// Leaves the stick-in child attached when asked, so StabInto can keep it in the
			// target.
			if (ignoreStickInChild && breakStickInChild == breakChild)
				continue;

			breakChild.parent = null;

			Rigidbody rigidBody = breakChild.GetComponent<Rigidbody>();
			if (!rigidBody)
			{
				rigidBody = breakChild.gameObject.AddComponent<Rigidbody>();
			}

			rigidBody.AddForce(force);

			Joint joint = breakChild.GetComponent<Joint>();
			if (joint)
			{
				Destroy(joint);
			}

			Renderer renderer = breakChild.GetComponent<Renderer>();
			if (renderer)
				renderer.enabled = true;

			breakChild.gameObject.AddComponent<RemovePhysicsAndCollision>();

		}

		if (hasBreakSound)
		{
			JALVIRIOSoundManager.PlayOneShot(breakSound, transform.position);
		}

		if (createOnBreak)
		{
			// Other peers create the effect too unless createOnBreakOnlyOnHost is set.
			if (NetworkManager.IsSinglePlayerOrHost || !createOnBreakOnlyOnHost)
			{
				// The effect faces along the break force.
				GameObject breakWeapon = (GameObject)Instantiate(createOnBreak, transform.position, Quaternion.LookRotation(force.normalized));
				// The first renderer's material is handed to the effect's WeaponBreakHandler.
				if (rendererObjects != null && rendererObjects.Length > 0 && rendererObjects[0])
				{
					WeaponBreakHandler weaponBreakHandler = breakWeapon.GetComponent<WeaponBreakHandler>();
					if (weaponBreakHandler)
						weaponBreakHandler.SetMaterial(rendererObjects[0].GetComponent<Renderer>().sharedMaterial);
				}
			}
		}

		if (wasLastHeldByThisPlayer)
			StatsManager.CurrentLevelWeaponsBroken++;

		// Removes the whole object; Unity carries this out at frame end.
		Destroy(gameObject);

	}

	public enum WeaponHoldType
	{
		OneHanded,
		TwoHandedThin,
		TwoHandedThick,
	}

	/// <summary>
	/// Editor menu helper that stores the GameObject of every renderer under the weapon, including
	/// the weapon's own.
	/// </summary>
	[ContextMenu("Find Child Renderers")]
	protected void FillChildRendererArray()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		rendererObjects = new GameObject[renderers.Length];

		for (int i = 0; i < renderers.Length; i++)
		{
			rendererObjects[i] = renderers[i].gameObject;
		}
	}

	/// <summary>
	/// Editor menu helper that fills breakChildren with every collider transform under the weapon,
	/// including the root's own collider if it has one, so DoBreak would detach those as well.
	/// </summary>
	[ContextMenu("Find Child Breakables")]
	protected void FillChildBreakablesArray()
	{
		Collider[] colliders = GetComponentsInChildren<Collider>();
		breakChildren = new Transform[colliders.Length];

		for (int i = 0; i < colliders.Length; i++)
		{
			breakChildren[i] = colliders[i].transform;
		}
	}
}
