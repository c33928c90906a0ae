using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// What every weapon shares, whoever holds it: the weapons lying around (Weapon) and the player's own fists and feet (ArmsWeapon).
// Holds the holder and state, the hitting, health and sound tuning, the record of enemies hit lately, and the helpers the
// player's arms (WeaponAttack) and enemies use to pick up, swing, throw, damage and break a weapon without knowing its kind.
public abstract class WeaponBase : MonoBehaviour
{
	// An enemy is hit by the same weapon at most once in this many seconds (one swing hits once).
	public const float TimeBetweenEnemyHits = 0.5f;
	// Knockback multiplier of the Hard Hitter modifier; also skews the break and stick-in rolls towards holding up.
	public const float HardHitterForceMultiplier = 2f;

	// An enemy this weapon hit and when.
	public class EnemyHit
	{
		public Enemy enemy;
		public float hitTime;

		public EnemyHit(Enemy enemy, float hitTime)
		{
			this.enemy = enemy;
			this.hitTime = hitTime;
		}
	}

	[Header("Hitting")]
	public float hitForce = 10f;
	public float knockbackForce = 100f;
	public float knockdownChance = 0.1f;
	public float minDamage = 0.2f;
	public float maxDamage = 0.3f;
	public float impactAnimationAmount = 0.5f;
	public float damageMultiplierForDownedEnemies = 1f;
	public float deadHitForceMod = 1f;
	public bool stopAttackIfHitEnvironment;
	public bool hurtsFace;
	public bool canCutHair = true;
	public bool playHitSoundOnAttack;
	public bool shock;

	[Header("Exploding Voxels")]
	public float explodeVoxelChance;
	public float explodeVoxelSize = 1f;
	public float explodeVoxelForceMin = 100f;
	public float explodeVoxelForceMax = 200f;

	[Header("Health")]
	public float health = 1f;
	public float weaponDamageAmountOnHit = 0.1f;
	public float weaponDamageAmountOnBlock = 0.1f;
	public float blockStrength = 1f;

	[Header("Sounds")]
	public string hitSound = "";
	public string hitHeadSound = "";
	public string hitKnockdownSound = "";
	public string wooshSound = "";
	public string throwSound = "";
	public float hitVolume = 1f;
	public JALVIRIOSoundManager.SurfaceType surfaceType = JALVIRIOSoundManager.SurfaceType.Default;

	[Header("Parts")]
	public VoxelWeapon[] voxelWeapons = new VoxelWeapon[0];
	public GameObject[] rendererObjects = new GameObject[0];

	[NonSerialized] public float currentHitForce;
	[NonSerialized] public float healthRecip = 1f;
	[NonSerialized] public int hitCount;
	[NonSerialized] public int blockCount;

	[NonSerialized] public bool hasHitSound;
	[NonSerialized] public bool hasHitHeadSound;
	[NonSerialized] public bool hasHitKnockdownSound;
	protected bool hasWooshSound;
	protected bool hasThrowSound;

	[NonSerialized] public IEnemyTarget characterHolding;
	[NonSerialized] public WeaponAttack weaponAttack;
	[NonSerialized] public bool held;
	[NonSerialized] public bool thrown;
	[NonSerialized] public bool hasBeenHeld;
	[NonSerialized] public bool isAttacking;
	[NonSerialized] public bool isHighlighted;
	[NonSerialized] public bool wasLastHeldByPlayer;
	[NonSerialized] public bool wasLastHeldByThisPlayer;
	[NonSerialized] public int nearbyHighlightCountId;

	[NonSerialized] public Rigidbody thisRigidbody;
	[NonSerialized] public TNet.TNObject thisTNObject;
	[NonSerialized] public ImpactEffects impactEffects;
	[NonSerialized] public Collider[] childColliders;
	[NonSerialized] public List<EnemyHit> enemyHits = new List<EnemyHit>(4);

	protected float maxHealth;
	bool breakPending;

	JALVIRIOSoundSource wooshSource;
	int wooshPlayCount;
	JALVIRIOSoundSource throwSource;
	int throwPlayCount;

	// The network object of this weapon (the same one under its older name).
	public TNet.TNObject tnObject
	{
		get
		{
			if (thisTNObject == null)
				thisTNObject = GetComponent<TNet.TNObject>();
			return thisTNObject;
		}
	}

	// Held by a player, this machine's or another's (also true while a throw is being let go, before the holder is cleared).
	public bool heldByPlayer
	{
		get { return characterHolding != null && characterHolding.IsAPlayer(); }
	}

	// Held by the player of this machine.
	public bool heldByThisPlayer
	{
		get { return characterHolding != null && characterHolding is PTTRPlayer; }
	}

	protected virtual void Awake()
	{
		if (health <= 0f)
			health = 1f;
		maxHealth = health;
		healthRecip = 1f / maxHealth;

		if (voxelWeapons == null)
			voxelWeapons = new VoxelWeapon[0];
		if (rendererObjects == null)
			rendererObjects = new GameObject[0];
		if (thisRigidbody == null)
			thisRigidbody = GetComponent<Rigidbody>();
		if (impactEffects == null)
			impactEffects = GetComponent<ImpactEffects>();
		if (thisTNObject == null)
			thisTNObject = GetComponent<TNet.TNObject>();
	}

	protected virtual void Start()
	{
		// The sound library is ready once a level runs.
		hasHitSound = SoundAvailable(hitSound);
		hasHitHeadSound = SoundAvailable(hitHeadSound);
		hasHitKnockdownSound = SoundAvailable(hitKnockdownSound);
		hasWooshSound = SoundAvailable(wooshSound);
		hasThrowSound = SoundAvailable(throwSound);
	}

	protected static bool SoundAvailable(string soundName)
	{
		return !string.IsNullOrEmpty(soundName) && SoundLibrary.Sounds != null && SoundLibrary.SoundsMap.ContainsKey(soundName)
			&& SoundLibrary.GetClip(soundName) != null;
	}

	public bool IsGun()
	{
		return this is WeaponGun;
	}

	//----------------------------------------------------------------
	// Holding, dropping and throwing
	//----------------------------------------------------------------

	public virtual void PickUp(IEnemyTarget characterPickingUp, Transform newParent, WeaponAttack weaponAttack, bool removeRigidbody)
	{
		characterHolding = characterPickingUp;
		this.weaponAttack = weaponAttack;
		wasLastHeldByPlayer = heldByPlayer;
		wasLastHeldByThisPlayer = heldByThisPlayer;
		held = true;
		thrown = false;
		hasBeenHeld = true;

		transform.parent = newParent;
		if (thisRigidbody)
		{
			if (removeRigidbody)
			{
				Destroy(thisRigidbody);
				thisRigidbody = null;
			}
			else
			{
				thisRigidbody.useGravity = false;
				thisRigidbody.isKinematic = true;
			}
		}
		SetLayerRecursive(LayerManager.HeldWeaponLayer);
		AddChildRigidbodies();
	}

	public virtual void Drop(bool takeTempOwnership = true)
	{
		if (isAttacking)
			StopAttacking();
		weaponAttack = null;
		characterHolding = null;
		held = false;
		StopWooshSound();
		StopThrowSound();

		transform.SetParent(null, true);
		ReleaseRigidbody(Vector3.zero);
		SetLayerRecursive(LayerManager.UnusedWeaponLayer);
		RemoveChildRigidbodies();
	}

	public virtual void Reparent(Transform newParent)
	{
		weaponAttack = null;
		held = false;
		if (thisRigidbody)
		{
			Destroy(thisRigidbody);
			thisRigidbody = null;
		}
		SetLayerRecursive(LayerManager.DefaultLayer);
		transform.parent = newParent;
	}

	public virtual void Throw(Vector3 force, float damageMultiplier)
	{
		int layer = heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer;
		held = false;
		thrown = true;
		weaponAttack = null;
		characterHolding = null;

		transform.SetParent(null, true);
		ReleaseRigidbody(force / Mathf.Max(0.8f, thisRigidbody ? thisRigidbody.mass : 1f));
		SetLayerRecursive(layer);
		PlayThrowSound();
		currentHitForce = hitForce;
		SetChildCollision(currentHitForce > 0f);
	}

	public virtual void ThrowFromOther(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity)
	{
		held = false;
		thrown = true;
		weaponAttack = null;
		characterHolding = null;

		transform.SetParent(null, true);
		transform.position = position;
		transform.rotation = rotation;
		ReleaseRigidbody(velocity);
		thisRigidbody.angularVelocity = angularVelocity;
		SetLayerRecursive(LayerManager.EnemyWeaponLayer);
		PlayThrowSound();
		currentHitForce = hitForce;
		SetChildCollision(currentHitForce > 0f);
	}

	// Gives the weapon a free, falling body moving at the velocity given.
	void ReleaseRigidbody(Vector3 velocity)
	{
		if (thisRigidbody == null)
			thisRigidbody = gameObject.AddComponent<Rigidbody>();
		thisRigidbody.isKinematic = false;
		thisRigidbody.useGravity = true;
		thisRigidbody.velocity = velocity;
	}

	public virtual void AddTorque(Vector3 torque)
	{
		if (thisRigidbody)
			thisRigidbody.AddTorque(torque);
	}

	// Stops being a weapon: what is left is a plain object (stuck in a body, or debris).
	public virtual void DestroyWeapon(bool environmentOnlyCollision = false)
	{
		StopWooshSound();
		StopThrowSound();
		SetLayerRecursive(environmentOnlyCollision ? LayerManager.EnvironmentOnlyLayer : LayerManager.DefaultLayer);
		for (int i = 0; i < voxelWeapons.Length; i++)
		{
			if (voxelWeapons[i])
				Destroy(voxelWeapons[i].gameObject);
		}
		Destroy(this);
	}

	public virtual void SetHandHoldPosition(Vector3 position, Vector3 forward, Vector3 up)
	{
		transform.rotation = Quaternion.LookRotation(forward, up);
		transform.position = position;
	}

	//----------------------------------------------------------------
	// Attacking
	//----------------------------------------------------------------

	public virtual void StartAttacking()
	{
		isAttacking = true;
		for (int i = 0; i < voxelWeapons.Length; i++)
		{
			if (voxelWeapons[i])
				voxelWeapons[i].enabled = true;
		}
		AddChildRigidbodies();
		currentHitForce = hitForce;
		SetChildCollision(currentHitForce > 0f);
	}

	public virtual void StartAttackingEnemy()
	{
		StartAttacking();
	}

	public virtual void StopAttacking()
	{
		isAttacking = false;
		StopWooshSound();
		currentHitForce = 0f;
		SetChildCollision(false);
	}

	// A hit on an enemy's body part; true when it counted.
	public virtual bool Hit(Bodypart bodyPart, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint, bool playerHitting)
	{
		if (playerHitting && !wasLastHeldByThisPlayer)
			return false;
		if (bodyPart == null || !HitEnemy(bodyPart.enemy))
			return false;

		Enemy holdingEnemy = characterHolding == null ? null : characterHolding.GetEnemy();
		float damage = UnityEngine.Random.Range(minDamage, maxDamage);
		if (holdingEnemy)
			damage *= holdingEnemy.attackDamageMultiplier;

		if (!bodyPart.severed)
		{
			bodyPart.Hit(damage, hitFromPoint, point, -normal, knockbackForce, impactAnimationAmount, this);
			if (!bodyPart.enemy.IsDeadOrWillDie() && UnityEngine.Random.value < knockdownChance)
				bodyPart.enemy.Knockdown(-normal * knockbackForce, point, playerHitting);
		}
		if (hasHitSound)
			JALVIRIOSoundManager.PlayOneShot(hitSound, point, null, hitVolume);
		return true;
	}

	// Whether the enemy may be hit now; records the hit. An enemy is not hit twice within TimeBetweenEnemyHits,
	// and never by the weapon in its own hand.
	public bool HitEnemy(Enemy enemy)
	{
		if (enemy == null)
			return false;
		if (characterHolding != null && characterHolding.GetEnemy() == enemy)
			return false;

		float now = Time.time;
		for (int i = 0; i < enemyHits.Count; i++)
		{
			EnemyHit enemyHit = enemyHits[i];
			if (enemyHit.enemy == enemy)
			{
				if (now - enemyHit.hitTime < TimeBetweenEnemyHits)
					return false;
				enemyHit.hitTime = now;
				return true;
			}
		}
		enemyHits.Add(new EnemyHit(enemy, now));
		return true;
	}

	// The weapon was stopped by what it hit: the swing ends.
	public void HitSomething()
	{
		StopWooshSound();
		if (weaponAttack != null)
			weaponAttack.WeaponHitSomething(this);
	}

	public virtual void StabInto(Transform otherTransform, Vector3 hitOffset, Vector3 normal, Vector3 hitPoint, Vector3 hitFromPoint)
	{
		Reparent(otherTransform);
		DestroyWeapon();
	}

	//----------------------------------------------------------------
	// Health and breaking
	//----------------------------------------------------------------

	// Wears the weapon down; true when it took the damage.
	public virtual bool DamageWeapon(float amount, bool wasBlocking = false)
	{
		if (CheatsManager.UnbreakableWeapons || amount <= 0f)
			return false;
		SetHealth(health - amount);
		return true;
	}

	// Sets the health; a weapon with none left breaks (at the end of the hit that did it, once).
	public void SetHealth(float newHealth)
	{
		if (maxHealth <= 0f)
		{
			maxHealth = Mathf.Max(health, 1f);
			healthRecip = 1f / maxHealth;
		}
		health = Mathf.Clamp(newHealth, 0f, maxHealth);

		if (health <= 0f && !breakPending)
		{
			breakPending = true;
			if (isActiveAndEnabled)
				StartCoroutine(BreakWithNoHealth());
			else
				Break(Vector3.zero, false, true, false);
		}
	}

	IEnumerator BreakWithNoHealth()
	{
		yield return null;
		breakPending = false;
		if (health <= 0f)
			Break(Vector3.up * 100f, false, true, false);
	}

	public virtual bool CheckForBreak(Vector3 breakDir, bool otherWeaponHit, float chanceMod, bool ignoreReplaceChance = false)
	{
		if (health > 0f)
			return false;
		Break(breakDir * 200f, false, true, ignoreReplaceChance);
		return true;
	}

	public virtual void Break(Vector3 force, bool ignoreStickInChild, bool checkReplace, bool ignoreReplaceChance)
	{
		if (held && weaponAttack != null)
			weaponAttack.DropWeapon(false);
		if (wasLastHeldByThisPlayer)
			StatsManager.CurrentLevelWeaponsBroken++;
		StopWooshSound();
		StopThrowSound();
		Destroy(gameObject);
	}

	//----------------------------------------------------------------
	// Helpers
	//----------------------------------------------------------------

	// Puts the weapon and its children on a layer; the cutting parts (VoxelWeapon) and highlight meshes keep their own.
	public void SetLayerRecursive(int layer)
	{
		if (layer >= 0)
			SetLayerRecursive(transform, layer);
	}

	static void SetLayerRecursive(Transform t, int layer)
	{
		GameObject go = t.gameObject;
		if (go.layer != LayerManager.WeaponHighlightLayer && go.GetComponent<VoxelWeapon>() == null)
			go.layer = layer;
		foreach (Transform child in t)
		{
			SetLayerRecursive(child, layer);
		}
	}

	// Turns the cutting parts' collision on (while the weapon has force to hit with) or off.
	public void SetChildCollision(bool collide)
	{
		for (int i = 0; i < voxelWeapons.Length; i++)
		{
			if (voxelWeapons[i])
				voxelWeapons[i].SetCollision(collide);
		}
	}

	// Cutting parts need bodies to collide while the weapon is held or flies.
	public void AddChildRigidbodies()
	{
		for (int i = 0; i < voxelWeapons.Length; i++)
		{
			if (voxelWeapons[i])
				voxelWeapons[i].CreateRigidbody();
		}
	}

	public void RemoveChildRigidbodies()
	{
		for (int i = 0; i < voxelWeapons.Length; i++)
		{
			if (voxelWeapons[i] && !voxelWeapons[i].keepRigidbody)
				voxelWeapons[i].DestroyRigidbody();
		}
	}

	//----------------------------------------------------------------
	// Sounds
	//----------------------------------------------------------------

	public void PlayWooshSound()
	{
		StopWooshSound();
		if (hasWooshSound)
		{
			wooshSource = JALVIRIOSoundManager.PlayOneShot(wooshSound, transform.position, transform, hitVolume);
			wooshPlayCount = wooshSource != null ? wooshSource.playCount : 0;
		}
	}

	public void StopWooshSound()
	{
		StopSound(ref wooshSource, wooshPlayCount);
	}

	public void PlayThrowSound()
	{
		StopThrowSound();
		if (hasThrowSound)
		{
			throwSource = JALVIRIOSoundManager.PlayOneShot(throwSound, transform.position, transform, 1f);
			throwPlayCount = throwSource != null ? throwSource.playCount : 0;
		}
	}

	public void StopThrowSound()
	{
		StopSound(ref throwSource, throwPlayCount);
	}

	// Stops a sound this weapon started, unless its (pooled) source has since gone back to play something else.
	static void StopSound(ref JALVIRIOSoundSource source, int playCount)
	{
		if (source != null && source.playCount == playCount && source.IsPlaying)
			source.Stop();
		source = null;
	}
}
