/*
 * Runs the local first-person player: health, the power meter and its three powers, hit reactions,
 * death and resurrection, weapon pickup highlighting and network position sync. Update reads input
 * each frame and spends or drains power. Power1 is a force push, Power2 is berserk rage and Power3
 * is smite sniping, and each one starts coroutines that ramp camera effects and time scale up and
 * back down. Health and power go through SetHealth and SetSpecial, which clamp, check the value
 * was stored, replicate it and trigger Die. Die and Resurrect detach and reattach the main camera
 * to the parent captured in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PTTRPlayer : MonoBehaviour, IEnemyTarget
{
	/// <summary>
	/// LateUpdate sends the transform at this rate, so one update goes out about every 0.0667
	/// seconds of real time.
	/// </summary>
	public const float PositionUpdatesPerSecond = 15f;
	public const float PositionUpdateFrequency = 1f / PositionUpdatesPerSecond;

	/// <summary>
	/// Time scale applied during rage in single player only, unless the NoSlowMo modifier is set.
	/// </summary>
	public const float BerserkTimeScale = 0.2f;

	public const float SmiteTimeScale = 0.1f;

	/// <summary>
	/// Rage drains the 40 power it costs over this many seconds in single player.
	/// </summary>
	const float RageLengthSeconds = 19f;

	const float SniperLengthSeconds = 22f;

	const float RageLengthSecondsRecip = 1f / RageLengthSeconds;

	const float SniperLengthSecondsRecip = 1f / SniperLengthSeconds;

	/// <summary>
	/// Multiplayer drain periods are shorter; the matching drain speeds below are RageRequiredPower
	/// or 40 divided by these lengths.
	/// </summary>
	const float RageLengthSecondsMultiplayer = 9f;

	const float SniperLengthSecondsMultiplayer = 7.5f;

	const float RageLengthSecondsMultiplayerRecip = 1f / RageLengthSecondsMultiplayer;

	const float SniperLengthSecondsMultiplayerRecip = 1f / SniperLengthSecondsMultiplayer;

	public const float ForcePushRequiredPower = 20f;

	public const float RageRequiredPower = 40f;

	public const float SniperRequiredPower = 60f;

	public static bool CanControl = true;

	public const float SmiteUsedPower = 40f;

	/// <summary>
	/// Equals RageRequiredPower / RageLengthSeconds (40/19), so the 40 bits of a rage drain in
	/// about 19 unscaled seconds.
	/// </summary>
	const float RagePowerSubtractSpeed = 2.1052632f;

	/// <summary>
	/// Equals the 40 bits between SniperRequiredPower and ForcePushRequiredPower divided by
	/// SniperLengthSeconds (40/22).
	/// </summary>
	const float SniperPowerSubtractSpeed = 1.8181819f;

	const float RagePowerSubtractSpeedMultiplayer = 4.4444447f;//=40/9

	const float SniperPowerSubtractSpeedMultiplayer = 5.3333335f;//=40/7.5

	public const float RageExplodeVoxelForceMin = 300f;

	public const float RageExplodeVoxelForceMax = 600f;

	public const float RageExplodeVoxelSizeMin = 1f;

	public const float RageExplodeVoxelSizeMax = 2f;

	const float VignetteRage = 1f;

	const float VignetteSmite = 1f;

	float VignetteNormal = 0.1f;

	const float WhitePointNormal = 7f;

	const float WhitePointShock = 1f;

	public const float MaxHeightDifferenceForEnemyToHit = 2.5f;

	const float MaxBlockAngle = 80f;

	const float MaxPunchAngle = 35f;

	/// <summary>
	/// Per second of scaled time, so a fully spent kick (0) takes about 4.26 s to reach 1.
	/// </summary>
	const float KickCooldownRecoverSpeed = 0.235f;

	public const float PickupDistance = 3f;

	const float ColourGradingEnemyKilledBlendMax = 0.2f;

	const float ColourGradingShockBlendMax = 5f;

	/// <summary>
	/// Shockwave applies forceMax * (range - dist) + forceMin, with these as forceMax, range and
	/// forceMin.
	/// </summary>
	const float ForcePushPower = 70f;

	const float ForcePushRange = 8f;

	const float ForcePushPowerMin = 20f;

	const float NearbyEnemiesRange = 6f;

	/// <summary>
	/// Squared so distance checks can skip a square root.
	/// </summary>
	const float NearbyEnemiesRangeSqr = NearbyEnemiesRange * NearbyEnemiesRange;

	const float KillFlashTime = 0.4f;

	const float KillFlashTimeRecip = 1f / KillFlashTime;

	const float ShockFlashTime = 2f;
	const float ShockFlashTimeRecip = 1f / ShockFlashTime;

	/// <summary>
	/// Power at the moment rage started; rage ends once power falls RageRequiredPower below it, and
	/// Power2End restores exactly that remainder.
	/// </summary>
	float powerWhenStartedRage = RageRequiredPower;

	/// <summary>
	/// Health, power and kick cooldown are held in SecureFloat and reached only through the
	/// properties below.
	/// </summary>
	SecureFloat SHealth;
	public float health
	{
		get { return SHealth.GetValue(); }
		set { SHealth.SetValue(value); }
	}
	
	SecureFloat SPower;
	public float power
	{
		get { return SPower.GetValue(); }
		set { SPower.SetValue(value); }
	}

	SecureFloat SKickCooldown;
	public float kickCooldown
	{
		get { return SKickCooldown.GetValue(); }
		set { SKickCooldown.SetValue(value); }
	}

	public AudioClip hitSound;

	public AudioClip blockSound;

	public CameraEffects cameraEffects;

	/// <summary>
	/// These three flags let the kill, shock and shockwave effects yield to one another and to rage
	/// or smite before resetting the camera.
	/// </summary>
	bool enemyKillEffectActive = false;

	bool shockEffectActive = false;

	bool shockwaveEffectActive = false;

	public UnityStandardAssets.ImageEffects.ScreenOverlay bloodOverlay;

	public Texture2D hitUpTex;

	public Texture2D hitDownTex;

	public Texture2D hitLeftTex;

	public Texture2D hitRightTex;

	public Texture2D colourGradingShockwave;

	public Texture2D colourGradingBerserk;

	public Texture2D colourGradingEnemyKilled;

	public Texture2D colourGradingShock;

	public Texture2D blackTexture;

	/// <summary>
	/// Set by BlackScreen so that blocked hits stop swapping the blood overlay texture.
	/// </summary>
	bool blackScreen = false;

	public Camera mainCamera;

	public Camera highlightCamera;

    public bool blocking;
	public bool sniping;
	public LayerMask snipeLayerMask;

	public bool raging = false;
	public float rageIntensity = 0f;

	public float rageTime = 0f;
	/// <summary>
	/// Set true only when the rage ramp-up in Power2Part2 finishes; Update does not drain rage
	/// power before then.
	/// </summary>
	bool berserkCanStartCountingDown = false;
	[System.NonSerialized] public bool smiteCanStartCountingDown = false;

	/// <summary>
	/// Latched true once the power animation ends; the drain runs only after this.
	/// </summary>
	bool berserkStartCountingDown = false;
	bool smiteStartCountingDown = false;

	public JALVIRIOSoundSource heartbeatSound;


	WeaponAttack weaponAttack;

	public Transform lookAtTransform;
	Transform cameraParent;

	public Behaviour[] disableWhenDead;

	public Material[] bodyMaterials;

	public Renderer[] bodyRenderers;

	/// <summary>
	/// Weapons currently highlighted as pickable; kept in sync by FindNearbyWeapons.
	/// </summary>
	[System.NonSerialized]
	public List<WeaponBase> nearbyWeapons = new List<WeaponBase>();

	/// <summary>
	/// Only enemies in this set are hit by Shockwave.
	/// </summary>
	public HashSet<Enemy> nearbyEnemies = new HashSet<Enemy>();

	PTTRFirstPersonController characterController;

	TNet.TNObject tnObject;
	
	/// <summary>
	/// Real-time deadline for the next network position send; zero forces a send on the next
	/// LateUpdate.
	/// </summary>
	float nextPositionUpdateTime = 0;
	public bool sendNextPositionAsTeleport = false;

	/// <summary>
	/// Pass counter stamped onto weapons by FindNearbyWeapons so stale entries can be told apart;
	/// reset in Awake.
	/// </summary>
	public static int NearbyWeaponCheckCount = 0;

	/// <summary>
	/// The next LateUpdate position is sent flagged as a teleport, and the flag is cleared after
	/// that one send.
	/// </summary>
	public void SendPositionAsTeleport()
	{
		nextPositionUpdateTime = 0f;//Send next update as soon as possible
		sendNextPositionAsTeleport = true;
	}

	/// <summary>
	/// Offset from the transform to the bottom of the CharacterController capsule, filled in by
	/// Awake.
	/// </summary>
	Vector3 groundOffset = new Vector3();

	//----------------------------------------------------------------
	//IEnemyTarget start
	//----------------------------------------------------------------

	bool dead = false;

	public bool IsDead()
	{
		return dead;
	}
	public bool IsActive()
	{
		return !dead;
	}
	public bool IsDown()
	{
		return dead;
	}

	public bool InCombat()
	{
		return true;
	}
	public bool IsFightingPlayer()
	{
		return false;
	}

	public bool IsFightingAPlayer()
	{
		return false;
	}

	/// <summary>
	/// Caches the TNObject on first use and returns 0 when the object has none.
	/// </summary>
	public uint GetNetworkID()
	{
		if(tnObject == null)
		{
			tnObject = GetComponent<TNet.TNObject>();
			if(tnObject == null)
			{
				return 0;
			}
		}
		return tnObject.uid;
	}
	public ulong GetPlayerID()
	{
		return NetworkManager.PlayerID;
	}
	public bool IsAPlayer()
	{
		return true;
	}
	public int GetFaction()
	{
		return 0;
	}

	public Transform GetTransform()
	{
        return transform;

	}
	public IEnemyTarget GetTarget()
    {
		return null;
    }
	public Vector3 GetTargetPosition()
    {
		// Enemies aim one unit below the transform position.
		Vector3 pos = transform.position;
		pos.y--;
		return pos;
    }
	public Vector3 GetTargetLookAtPosition()
    {
		return lookAtTransform.position;
    }
	public float GetTargetAttackDistance()
	{
		return 4f / 3f;
	}

	/// <summary>
	/// The square of GetTargetAttackDistance, (4/3)^2.
	/// </summary>
	public float GetTargetAttackDistanceSqr()
	{
		return 1.7777779f;
	}

	public float DistanceToPointSqr(Vector3 point)
	{
		return Vector3.SqrMagnitude(point - transform.position);
	}

	public Enemy GetEnemy()
	{
		return null;
	}

	//----------------------------------------------------------------
	//IEnemyTarget end
	//----------------------------------------------------------------

	void Awake()
	{
		// Awake gathers components, registers the player with EntityManager and initialises the
		// secure values: health starts full at 1, power empty at 0 and the kick ready at 1.
		tnObject = GetComponent<TNet.TNObject>();

		// Remembered so Resurrect can reattach the camera after Die has detached it.
		cameraParent = Camera.main.transform.parent;
 
		SHealth = new SecureFloat(1f);
		SPower = new SecureFloat(0f);
		SKickCooldown = new SecureFloat(1f);

		EntityManager.SetPlayer(this);

		NearbyWeaponCheckCount = 0;

		CharacterController characterController = GetComponent<CharacterController>();
		// The capsule bottom is -height/2 + center.y; for example height 2 and center.y 0.1 give
		// -0.9.
		groundOffset.y = (characterController.height * -0.5f) + characterController.center.y;
	}



	void OnEnable()
	{
		EntityManager.SetPlayer(this);
		// Rage turns off collisions between characters and voxel objects; turning them back on
		// here covers a re-enable that happens mid-rage.
		Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, false);
		
		characterController = GetComponent<PTTRFirstPersonController>();
		weaponAttack = GetComponent<WeaponAttack>();

		// Tells the built-in arm, punch and foot weapons that this player holds them, for use by
		// other code that tracks weapon ownership.
		weaponAttack.armsWeapon.characterHolding = this;
		weaponAttack.punchWeapon.characterHolding = this;
		weaponAttack.footWeapon.characterHolding = this;

		weaponAttack.armsWeapon.wasLastHeldByPlayer = true;
		weaponAttack.punchWeapon.wasLastHeldByPlayer = true;
		weaponAttack.footWeapon.wasLastHeldByPlayer = true;

		weaponAttack.armsWeapon.wasLastHeldByThisPlayer = true;
		weaponAttack.punchWeapon.wasLastHeldByThisPlayer = true;
		weaponAttack.footWeapon.wasLastHeldByThisPlayer = true;
	}

	IEnumerator Start()
	{
		CameraManager.SetCameraPlanes(Level.CameraNearClip, Level.CameraFarClip);
		// Clamps power to 0 at level start and runs the secure-value check.
		SetSpecial(0f);
		StartCoroutine(FindNearbyWeapons());
		StartCoroutine(SetBodyMaterialForLevel());

		yield return null;
	}

	/// <summary>
	/// Update runs only while alive: it fades the blood overlay, recovers the kick, then handles
	/// smite, rage and force push in that order. Each power can only start while the others are
	/// inactive.
	/// </summary>
	void Update()
	{
		if (!dead)
		{
			// Fades at 1 per second of scaled time, so a full-intensity hit clears in one second.
			if (bloodOverlay && bloodOverlay.intensity > 0)
			{
				bloodOverlay.intensity -= Time.deltaTime;
				if (bloodOverlay.intensity < 0)
				{
					bloodOverlay.intensity = 0f;
				}
			}

			if (kickCooldown < 1f)
			{
				kickCooldown += Time.deltaTime * KickCooldownRecoverSpeed;
				if (kickCooldown > 1f)
				{
					kickCooldown = 1f;
				}
			}

			// With the cheat on, power is refilled to the maximum whenever no power is active.
			if(CheatsManager.UnlimitedPower)
			{
				if (!sniping && !raging)
				{
					SetSpecial(SniperRequiredPower);
				}
			}

			// Smite section: start on input when power is full, otherwise drain while sniping.
			if (!raging)
			{
				if (power >= SniperRequiredPower && !sniping)
				{
					if (CanControl && InputSystem.GetButtonDown(InputSystem.ActionPower3))
					{
						Power3();
					}
				}
				else if (sniping && smiteCanStartCountingDown)
				{
					// The drain waits until the finger gun has finished rising, and the latch
					// keeps it running after that.
					if (!smiteStartCountingDown && !weaponAttack.FingerGunRisingUp())
					{
						smiteStartCountingDown = true;
					}

					if (smiteStartCountingDown)
					{
						// Unscaled delta time is used so that slow motion does not lengthen the
						// smite.
						SubtractSpecial(TimeScaleManager.UnscaledUnPausedDeltaTime * (NetworkManager.IsMultiplayer ? SniperPowerSubtractSpeedMultiplayer : SniperPowerSubtractSpeed));
						// Smite ends when power reaches 20, which leaves exactly enough for a
						// force push.
						if (power <= ForcePushRequiredPower)
						{
							Power3End();
						}
					}
				}
			}

			// Rage section, with the same structure as smite but gated by the berserk animation.
			if (!sniping)
			{
				if (power >= RageRequiredPower && !raging)
				{
					if (CanControl && InputSystem.GetButtonDown(InputSystem.ActionPower2))
					{
						Power2();
					}
				}
				else if (raging && berserkCanStartCountingDown)
				{
					if (!berserkStartCountingDown && !weaponAttack.BerserkAnimationPlaying())
					{					
						berserkStartCountingDown = true;
					}

					if (berserkStartCountingDown)
					{
						SubtractSpecial(TimeScaleManager.UnscaledUnPausedDeltaTime * (NetworkManager.IsMultiplayer ? RagePowerSubtractSpeedMultiplayer : RagePowerSubtractSpeed));

						// Example: rage started at 55 power ends at 15 or below.
						if (power <= (powerWhenStartedRage - RageRequiredPower))
						{
							StartCoroutine(Power2End());
						}
					}
				}
			}

			// Force push is instant; Power1 spends the power at once and needs no drain.
			if (!sniping && !raging && power >= ForcePushRequiredPower)
			{
				if (CanControl && InputSystem.GetButtonDown(InputSystem.ActionPower1))
				{
					Power1();
				}
			}
		}
	}

	/// <summary>
	/// In multiplayer it sends position, yaw, pitch, stand amount and last movement at the
	/// PositionUpdateFrequency rate and also records our position in the shared list.
	/// </summary>
	void LateUpdate()
	{
		if(NetworkManager.IsMultiplayer && Time.realtimeSinceStartup > nextPositionUpdateTime)
		{
			Vector3 forward = CameraManager.MainCameraTransform().forward;
			
			// Flattening the forward vector gives the horizontal direction; the angle between the
			// two is the pitch magnitude.
			Vector3 up = new Vector3(forward.x, 0, forward.z).normalized;
			float angle = Vector3.Angle(up, forward);

			// Pitch is normalised by 80 degrees and signed negative when looking down.
			float absAngle = Mathf.Clamp01(angle / MaxBlockAngle);
			if(forward.y < 0)
			{
				absAngle *= -1f;
			}
			// Maps -1..1 to 0..1: looking level sends 0.5, 40 degrees up sends 0.75, and 80 or
			// more degrees down sends 0.
			absAngle = (absAngle * 0.5f) + 0.5f;

			nextPositionUpdateTime = Time.realtimeSinceStartup + PositionUpdateFrequency;

			Vector3 charMovement = characterController.PreviousMovement;

			// Sends the capsule bottom rather than the transform centre.
			NetPlayerManager.Instance.SendPlayerTransform(false, transform.position + groundOffset, transform.rotation.eulerAngles.y, absAngle, characterController.standAmount, charMovement.x, charMovement.z, sendNextPositionAsTeleport);
			sendNextPositionAsTeleport = false;

			NetworkManager.SetOurPlayerListIndex();
			NetworkManager.ConstantPlayerPositions[NetworkManager.OurPlayerListIndex] = transform.position + groundOffset;
		}
	}

	/// <summary>
	/// Runs forever from Start. While the pickup button is held it rescans, stamps every nearby
	/// unused weapon with the current NearbyWeaponCheckCount, highlights those stamped and drops
	/// any with an older stamp. On release it unhighlights and clears everything.
	/// </summary>
	IEnumerator FindNearbyWeapons()
	{
		bool showing = false;

		float t = 0.5f;
		while(true)
		{
			bool pickupButton = CanControl && InputSystem.GetButton(InputSystem.ActionPickUp);

			// Waits 0.5 s on the first pass and 0.25 s afterwards in unscaled time, but cuts the
			// wait short as soon as the button state differs from what is showing.
			while(t > 0f)
			{
				if((!showing && pickupButton) || (showing && !pickupButton))
				{
					break;//break out of while loop from setting showing
				}
				t -= Time.unscaledDeltaTime;
				yield return null;
			}
			t = 0.25f;

			showing = pickupButton;

			NearbyWeaponCheckCount++;

			if(showing)
			{
				// Triggers are ignored, and only colliders with a rigidbody carrying WeaponBase
				// count.
				Collider[] colliders = Physics.OverlapSphere(transform.position, PickupDistance, LayerManager.UnusedWeaponsMask, QueryTriggerInteraction.Ignore);
				
				int numColliders = colliders.Length;

				for(int i = 0; i < numColliders; i++)
				{
					if(colliders[i].attachedRigidbody)
					{
						WeaponBase wb = colliders[i].attachedRigidbody.GetComponent<WeaponBase>();
						if(wb)
						{
							wb.nearbyHighlightCountId = NearbyWeaponCheckCount;
							if (!nearbyWeapons.Contains(wb))
							{
								nearbyWeapons.Add(wb);
							}
						}
					}
				}
				int numNearbyWeapons = nearbyWeapons.Count;
				// Decrementing both the index and the count after RemoveAt keeps the next element
				// from being skipped.
				for (int i = 0; i < numNearbyWeapons; i++)
				{
					WeaponBase nearbyWeapon = nearbyWeapons[i];
					
					if (nearbyWeapon.nearbyHighlightCountId < NearbyWeaponCheckCount)
					{
						EntityManager.UnhighlightNearbyWeapon(nearbyWeapon);
						nearbyWeapons.RemoveAt(i);
						numNearbyWeapons--;
						i--;
					}
					else
					{
						EntityManager.HighlightNearbyWeapon(nearbyWeapon);
					}
				}
			}
			else
			{
				int numNearbyWeapons = nearbyWeapons.Count;
				for (int i = 0; i < numNearbyWeapons; i++)
				{
					WeaponBase nearbyWeapon = nearbyWeapons[i];
					EntityManager.UnhighlightNearbyWeapon(nearbyWeapon);
				}
				nearbyWeapons.Clear();
			}
		}
	}

	public void ApplyImpulseForce(Vector3 force)
	{
		characterController.ApplyImpulseForce(force);
	}

	public bool IsJumping()
	{
		return characterController.IsJumping();
	}

	public bool IsCrouching()
	{
		return characterController.IsCrouching();
	}

	public bool RecentCrouch()
	{
		return characterController.RecentCrouch();
	}

	public float ThrowCharge()
	{
		return weaponAttack.throwCharge;
	}

	public bool HasWeapon()
	{
		return weaponAttack.currentWeapon != null;
	}

	public WeaponBase CurrentWeapon()
	{
		return weaponAttack.currentWeapon;
	}

	public void DropWeapon(bool takeTempOwnership = true)
	{
		weaponAttack.DropWeapon(takeTempOwnership);
	}

	public void PickUpWeapon(WeaponBase weapon)
	{
		weaponAttack.PickUpWeapon(weapon);
	}

	/// <summary>
	/// Child mouse rotators are zeroed and reset so their stored look angles do not override the
	/// new rotation; a rotator on this transform itself keeps the rotation just set.
	/// </summary>
	public void SetRotation(Quaternion rotation)
	{
		transform.rotation = rotation;

		SimpleMouseRotator[] mouseRotators = GetComponentsInChildren<SimpleMouseRotator>();
		for (int i = 0; i < mouseRotators.Length; i++)
		{
			if (mouseRotators[i].transform != transform)
			{
				mouseRotators[i].transform.localRotation = Quaternion.identity;
			}
			mouseRotators[i].Reset();
		}
	}



	/// <summary>
	/// Does nothing unless mainCamera is assigned; when it is, it uses bloodOverlay to cover the
	/// screen with blackTexture at full alpha.
	/// </summary>
	public void BlackScreen()
	{
		if(mainCamera)
		{
			bloodOverlay.blendMode = UnityStandardAssets.ImageEffects.ScreenOverlay.OverlayBlendMode.AlphaBlend;
			bloodOverlay.texture = blackTexture;
			bloodOverlay.intensity = 1f;
			blackScreen = true;
		}
	}

	public bool CanDoPower1()
	{
		return !raging && !sniping && power >= ForcePushRequiredPower;
	}
	/// <summary>
	/// Force push: spends 20 power at once, drops the held weapon and runs the ForcePush coroutine,
	/// then reports the use over the network and to analytics.
	/// </summary>
	public void Power1()
	{
		StatsManager.CurrentLevelShockwaves++;
		
		EntityManager.StartCombat();

		power -= ForcePushRequiredPower;
		
		StartCoroutine(ForcePush());

		weaponAttack.DropWeapon(true);

		weaponAttack.Power1Animation();

		if(NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerAction(10 + 2, false);
		}

		string event1 = "Power1Used";
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("LevelName", GameManager.LastGameLevel);
		data.Add("GameTime", GameManager.LevelTime);

		JALVIRIOAnalytics.LogUnityEvent(event1, data);
		JALVIRIOAnalytics.LogGoogleEvent("Power1Used", GameManager.LastGameLevel, (int)GameManager.LevelTime);
	}

	public bool CanDoPower2()
	{
		return !raging && !sniping && power >= RageRequiredPower;
	}

	/// <summary>
	/// Starts rage. It records the starting power, disables character and voxel collisions and
	/// begins the ramp in Power2Part2. Update starts draining only after that ramp finishes.
	/// </summary>
	public void Power2()
	{
		StatsManager.CurrentLevelBerserks++;
		
		berserkStartCountingDown = false;
		berserkCanStartCountingDown = false;

		JALVIRIOSoundManager.PlayOneShot2D("Power2Used", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Effect);

		weaponAttack.Power2Animation();

		raging = true;

		powerWhenStartedRage = power;

		weaponAttack.DropWeapon(true);

		StartCoroutine(Power2Part2());

		if(NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerAction(10 + 3, false);
		}

		// Stays off until Power2End finishes, or until a death or win ends one of the rage
		// coroutines.
		Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, true);

		// The HUD highlights the bits from powerWhenStartedRage-40 to powerWhenStartedRage, which
		// are the ones this rage will consume.
		PowerHUD.Instance.HighlightBits((int)powerWhenStartedRage - (int)RageRequiredPower, (int)powerWhenStartedRage);

		string event1 = "Power2Used";
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("LevelName", GameManager.LastGameLevel);
		data.Add("GameTime", GameManager.LevelTime);

		JALVIRIOAnalytics.LogUnityEvent(event1, data);
		JALVIRIOAnalytics.LogGoogleEvent("Power2Used", GameManager.LastGameLevel, (int)GameManager.LevelTime);
	}

	/// <summary>
	/// Ramps rageIntensity from 0 to 1 over 1.25 unscaled seconds. On death or win it undoes the
	/// rage state and stops.
	/// </summary>
	IEnumerator Power2Part2()
	{
		cameraEffects.SetEffectsToDefault();

		bool startedVibrating = false;

		float tRecip = 4f / 5f;
		float t = 5f / 4f;
		while(t > 0f)
		{
			t -= TimeScaleManager.UnscaledUnPausedDeltaTime;
			if(t < 0f)
			{
				t = 0f;
			}

			// For example, at t = 0.625 the ratio is 0.5, so rageIntensity is 0.5 and the squared
			// effect amount is 0.25.
			float ttr = t * tRecip;
			rageIntensity = 1 - ttr;

			// The vibration lasts 0.85 s, which is about the time left in the ramp when it starts.
			if(!startedVibrating && t < 0.85)
			{
				startedVibrating = true;
				InputSystem.Vibrate(1f, 1f, 0.85f);
			}

			float lT = Mathf.Pow(rageIntensity, 2f);
			cameraEffects.SetBerserkEffectAmount(lT);

			if(GameManager.DeadOrWon)
			{
				Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, false);
				weaponAttack.HideGlowRenderers();
				
				rageIntensity = 0f;
				
				cameraEffects.SetEffectsToDefault();

				berserkStartCountingDown = false;
				berserkCanStartCountingDown = false;
				raging = false;

				yield break;
			}

			yield return null;
		}

		// Time.time is scaled, so this mark is about half a second of game time after the ramp
		// ends.
		rageTime = Time.time + 0.5f;

		rageIntensity = 1f;
		cameraEffects.SetBerserkEffectAmount(1f);

		if(!NetworkManager.IsMultiplayer && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo))
		{
			TimeScaleManager.SetTimeScale(BerserkTimeScale, 0.4f);
		}
		// From here on Update may drain power once the berserk animation has stopped.
		berserkCanStartCountingDown = true;
	}

	/// <summary>
	/// Clears raging at once and restores the exact remaining power, then fades the berserk effect
	/// from 1 to 0 over 0.7 unscaled seconds before collisions and glow are reset.
	/// </summary>
	IEnumerator Power2End()
	{
		raging = false;

		// Any overshoot from per-frame draining is cancelled, so exactly 40 bits are consumed.
		power = powerWhenStartedRage - RageRequiredPower;

		if(!NetworkManager.IsMultiplayer && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo))
		{
			TimeScaleManager.SetTimeScale(1f, 0.7f);
		}
		else if(NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerAction(10 + 4, false);
		}

		float tRecip = 1f / 0.7f;
		float t = 0.7f;
		while(t > 0f)
		{
			t -= TimeScaleManager.UnscaledUnPausedDeltaTime;
			if(t < 0f)
			{
				t = 0f;
			}

			rageIntensity = t * tRecip;

			cameraEffects.SetBerserkEffectAmount(rageIntensity);
			
			if(GameManager.DeadOrWon)
			{
				Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, false);
				weaponAttack.HideGlowRenderers();
				
				rageIntensity = 0f;

				cameraEffects.SetEffectsToDefault();

				yield break;
			}

			yield return null;
		}
	
		Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, false);
		weaponAttack.HideGlowRenderers();

		rageIntensity = 0f;

		cameraEffects.SetEffectsToDefault();
	}
	
	public bool CanDoPower3()
	{
		return !raging && !sniping && power >= SniperRequiredPower;
	}
	/// <summary>
	/// Starts smite. Power stays full here and is drained by Update afterwards, and Power3Part2
	/// handles the slow motion and camera effect.
	/// </summary>
	public void Power3()
	{
		StatsManager.CurrentLevelSmites++;
		
		smiteStartCountingDown = false;
		smiteCanStartCountingDown = false;

		JALVIRIOSoundManager.PlayOneShot2D("Power3Used", CharacterManager.player.transform.position, JALVIRIOSoundManager.SoundType.Effect);

		sniping = true;
		weaponAttack.StartSniping();
		
		weaponAttack.Power3Animation();
		
		StartCoroutine(Power3Part2());
		
		if(NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerAction(10 + 5, false);
		}

		// Marks the bits from 20 to 60 as the ones this smite will consume.
		PowerHUD.Instance.HighlightBits((int)ForcePushRequiredPower, (int)SniperRequiredPower);

		string event1 = "Power3Used";
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("LevelName", GameManager.LastGameLevel);
		data.Add("GameTime", GameManager.LevelTime);

		JALVIRIOAnalytics.LogUnityEvent(event1, data);
		JALVIRIOAnalytics.LogGoogleEvent("Power3Used", GameManager.LastGameLevel, (int)GameManager.LevelTime);
	}

	/// <summary>
	/// Waits 0.85 unscaled seconds before applying slow motion, then fades the smite effect from 1
	/// to 0 over 1.3 s and finally sets it to 1.
	/// </summary>
	IEnumerator Power3Part2()
	{
		float t = 0.75f + 0.1f;//value from Audio team the random .1 after the value
		while(t > 0f)
		{
			t -= TimeScaleManager.UnscaledUnPausedDeltaTime;
			yield return null;
		}

		// Single player only, and skipped when the NoSlowMo modifier is set.
		if(!NetworkManager.IsMultiplayer && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo))
		{
			TimeScaleManager.SetTimeScale(SmiteTimeScale, 1.5f);
		}

		cameraEffects.SetEffectsToDefault();

		float tRecip = 1f / 1.3f;
		t = 1.3f;
		while(t > 0f)
		{
			t -= TimeScaleManager.UnscaledUnPausedDeltaTime;
			if(t < 0f)
			{
				t = 0f;
			}

			float intensity = t * tRecip;

			cameraEffects.SetSmiteEffectAmount(intensity);

			if(GameManager.DeadOrWon)
			{
				Physics.IgnoreLayerCollision(LayerManager.CharactersLayer, LayerManager.VoxelObjectLayer, false);
				weaponAttack.HideGlowRenderers();
				
				rageIntensity = 0f;
				
				smiteStartCountingDown = false;
				smiteCanStartCountingDown = false;

				yield break;
			}

			yield return null;
		}

		cameraEffects.SetSmiteEffectAmount(1f);
	}

	/// <summary>
	/// Ends smite. Power is forced to 20, time scale goes back to normal over 0.34 s unless
	/// NoSlowMo is set, and the smite effect fades out.
	/// </summary>
	void Power3End()
	{
		power = ForcePushRequiredPower;

		if(NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerAction(10 + 7, false);
		}

		if(!LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo))
		{
			TimeScaleManager.SetTimeScale(1f, 0.34f);
		}
		sniping = false;
		weaponAttack.StopSniping();
		
		StartCoroutine(Power3EndRoutine());
	}

	/// <summary>
	/// Fades the smite effect from 1 to 0 over 0.7 unscaled seconds, then resets the camera
	/// effects.
	/// </summary>
	IEnumerator Power3EndRoutine()
	{
		float tRecip = 1f / 0.7f;
		float t = 0.7f;
		while(t > 0f)
		{
			t -= TimeScaleManager.UnscaledUnPausedDeltaTime;
			if(t < 0f)
			{
				t = 0f;
			}

			float intensity = t * tRecip;
			
			cameraEffects.SetSmiteEffectAmount(intensity);

			yield return null;
		}

		cameraEffects.SetEffectsToDefault();
	}

	/// <summary>
	/// Flash on a kill, skipped while rage or smite owns the camera effects.
	/// </summary>
	public void EnemyKilled()
	{
		if(!raging && !sniping)
		{
			cameraEffects.SetEnemyKillEffectAmount(1f);
			enemyKillEffectActive = true;
			StartCoroutine(EnemyKilled2());
		}
	}

	/// <summary>
	/// Fades the kill flash over 0.4 s of scaled time. If another effect takes over, it stops
	/// touching the camera and leaves the reset to that effect.
	/// </summary>
	IEnumerator EnemyKilled2()
    {
		float t = KillFlashTime;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			if (t < 0f)
			{
				t = 0f;
			}

			if (raging || sniping || shockEffectActive || shockwaveEffectActive)
			{
				enemyKillEffectActive = false;
			}
			else
			{
				cameraEffects.SetEnemyKillEffectAmount(t * KillFlashTimeRecip);
			}

			yield return null;
		}

		// The flag is false when another effect took over, so this avoids resetting effects that
		// are still in use.
		if (enemyKillEffectActive)
		{
			cameraEffects.SetEffectsToDefault();
			enemyKillEffectActive = false;
		}
	}

	/// <summary>
	/// Shock effect with a vignette blur; the context menu entry allows triggering it from the
	/// editor.
	/// </summary>
	[ContextMenu("Shock")]
	public void Shock()
	{
		if (!raging && !sniping)
		{
			cameraEffects.SetShockEffectAmount(1f);
			CameraEffects.VignetteBlur(0.5f, 1f, ShockFlashTime);
			shockEffectActive = true;
			StartCoroutine(Shock2());
		}
	}

	/// <summary>
	/// Fades the shock over 2 s of scaled time. At t = 0.2 the amount is 0.5, and it reaches 0 at t
	/// = 0.
	/// </summary>
	IEnumerator Shock2()
	{
		float t = ShockFlashTime;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			if (t < 0f)
			{
				t = 0f;
			}

			// Rage or smite started during the shock, so the loop stops and leaves their camera
			// effects alone.
			if (raging || sniping)
			{
				shockEffectActive = false;
				break;
			}
			else
			{
				float tAmount = Mathf.Clamp01(t * ShockFlashTimeRecip * 5f);//5f is to make that when the intensity goes below 0.2 it has already gone to 0 and it doenst last as long at the end
				cameraEffects.SetShockEffectAmount(tAmount);
			}

			yield return null;
		}

		if (!raging && !sniping)
		{
			shockEffectActive = false;
			cameraEffects.SetEffectsToDefault();
		}
	}

	public void AddHealth(float amount)
	{
		SetHealth(health + amount);
	}

	/// <summary>
	/// Damage is halved while raging or sniping, and ignored entirely under invincibility, arena
	/// end or a win. The blur and hit sound play in every case.
	/// </summary>
	public void SubtractHealth(float amount)
	{
		if(!CheatsManager.Invincibility && !GameManager.ArenaEnd && !GameManager.HasWon)
		{
			if (raging || sniping)
			{
				amount *= 0.5f;
			}
			if(CheatsManager.WeakPlayer)
			{
				amount = 10000f;
			}
			SetHealth(health - amount);
		}

		CameraEffects.VignetteBlur(0.5f, 0.7f, 0.25f);//these are default values
        JALVIRIOSoundManager.PlayOneShot(hitSound, transform.position, JALVIRIOSoundManager.SoundType.Effect);
	}

	/// <summary>
	/// Clamps health to 0..1, writes it, then reads it back. It resurrects when a dead player gains
	/// health, replicates the value and starts Die when health reaches 0.
	/// </summary>
	public void SetHealth(float setHealthTo)
	{
		float oldVal = health;
		float val = Mathf.Clamp01(setHealthTo);
		health = val;
        // Read back immediately after the write; if the value changed but the read-back still
        // equals the old value, the store did not take and CheatDetected is reported.
        float valOld = health;

		if (val != oldVal && valOld == oldVal && Mathf.Abs(val - valOld) > 0.0025f)//0.0025f is a rough 1/400 value to allow for inadvertant rounding, tested this with UAlytics and no false positives show up even when healing with large amounts of power bits, but if it is ever to be adjusted that should be tested first
		{
			UAlyticsRec.CheatDetected();
		}

		if (dead && health > 0f)
		{
			Resurrect();
		}

		// In multiplayer health goes out as an integer scaled by 100000, so 0.5 is sent as 50000.
		if(health > 0 || !dead)
		{
			if(NetworkManager.IsMultiplayer)
			{
				NetPlayerManager.Instance.SendPlayerActionWithData(10 + 8, (uint)(health * 100000f), false);
			}
		}

		if (health <= 0f && !dead)
		{
			StartCoroutine(Die());
		}
	}

	/// <summary>
	/// Power cannot be gained while rage or smite is running.
	/// </summary>
	public void AddSpecial(float amount)
	{
		if(!raging && !sniping)
		{
			SetSpecial(power + amount);
		}
	}

	/// <summary>
	/// Fraction of a power bit carried between SubtractSpecial calls.
	/// </summary>
	float subAmount = 0;

	/// <summary>
	/// Removes power in whole bits. Fractional amounts build up in subAmount and one bit is taken
	/// each time it passes 1, while whole amounts are taken at once. Unlimited power blocks this
	/// only while no power is active.
	/// </summary>
	public void SubtractSpecial(float amount)
	{
		if (!CheatsManager.UnlimitedPower || sniping || raging)
		{
			// Example: a per-frame drain of 0.07 adds to subAmount and takes one bit on about the
			// 15th frame, when the total first passes 1.
			if (Mathf.Floor(amount) != amount)
			{
				subAmount += amount;
				while (subAmount > 1f)
				{
					subAmount--;
					SetSpecial(power - 1);
				}
			}
			else
			{
				SetSpecial(power - amount);
			}
			// The carried fraction is dropped at empty so it cannot take a bit from the next power
			// gained.
			if (power == 0)
			{
				subAmount = 0;
			}
		}
	}

	/// <summary>
	/// Same clamp-and-verify pattern as SetHealth, with the range being 0 to SniperRequiredPower
	/// (60).
	/// </summary>
	public void SetSpecial(float setSpecialTo)
	{
		float oldVal = power;
		float val = Mathf.Clamp(setSpecialTo, 0f, SniperRequiredPower);
		power = val;
        float valOld = power;

		if (val != oldVal && valOld == oldVal && Mathf.Abs(val - valOld) > 0.0025f)//0.0025f is a rough 1/400 value to allow for inadvertant rounding, tested this with UAlytics and no false positives show up even when healing with large amounts of power bits, but if it is ever to be adjusted that should be tested first
		{
			UAlyticsRec.CheatDetected();
		}
	}

	/// <summary>
	/// Length in seconds of the force push charge-up and of the fade-out.
	/// </summary>
	float push1 = 0.55f;
	float push1Recip = 1f / 0.55f;

	/// <summary>
	/// Force push sequence in scaled time: the glow charges for 0.55 s, then the shockwave visual
	/// appears, and after 0.1 s the camera effect starts. After another 0.1 s the screen shakes and
	/// enemies are knocked down, then effect and glow fade for 0.55 s.
	/// </summary>
	public IEnumerator ForcePush()
	{
		float t = push1;
		while(t > 0f)
		{
			t -= Time.deltaTime;
			if(t < 0f)
			{
				t = 0f;
			}

			// Charge curve (1 - t/0.55)^4; halfway through, the glow is 0.5^4 * 200 = 12.5.
			float intensity = 1f - (t * push1Recip);

			intensity = Mathf.Pow(intensity, 4f);

			weaponAttack.SetGlowRenderers(intensity * 200f);

			yield return null;
		}
		
		EntityManager.CreateShockwaveEffect(transform.position + Vector3.up * 0.3f, Quaternion.identity, true);

		// SmiteTimeScale is used here as a plain 0.1 s wait.
		t = SmiteTimeScale;
		while(t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}

		// Blocks kill flashes from taking over the camera while the shockwave effect plays.
		shockwaveEffectActive = true;

		cameraEffects.SetShockwaveEffectAmount(1f);

		t = SmiteTimeScale;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}

		CameraEffects.Shake(0.03f, 0.03f, 0.7f);

		Shockwave(ForcePushPowerMin, ForcePushPower, ForcePushRange, true);

		t = push1;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			if (t < 0f)
			{
				t = 0f;
			}

			float intensity = t * push1Recip;

			intensity = Mathf.Pow(intensity, 3f);

			cameraEffects.SetShockwaveEffectAmount(intensity);

			weaponAttack.SetGlowRenderers(intensity * 200f);

			yield return null;
		}
		
		shockwaveEffectActive = false;
		weaponAttack.HideGlowRenderers();
	}

	/// <summary>
	/// Knocks down each live nearby enemy within range, pushing it horizontally away from a point
	/// 0.75 below the player, and can make those enemies target the player.
	/// </summary>
	void Shockwave(float forceMin, float forceMax, float range, bool targetPlayerIfHit)
	{
		Vector3 ourPos = transform.position;
		ourPos.y -= 0.75f;

        foreach(Enemy enemy in nearbyEnemies)
        {
			if (enemy == null)
            {
				continue;
            }


			Vector3 enemyPos = enemy.transform.position;
			// The enemy point is set one unit above ourPos, so the push direction always tilts
			// upward.
			enemyPos.y = ourPos.y + 1f;

			Vector3 difference = enemyPos - ourPos;

			//need also distance so we know how much force to apply
			float dist = difference.magnitude;
			difference /= dist;

			if(dist < ForcePushRange)
			{
				// Force falls off linearly: at distance 3 the magnitude is 70 * (8 - 3) + 20 =
				// 370.
				enemy.Knockdown(difference * ((forceMax * (range - dist)) + forceMin), ourPos, true);
				if(targetPlayerIfHit)
				{
						CharacterManager.SetEnemyTarget(enemy, CharacterManager.player);
				}
			}
		}
	}

	static Vector3 Vector3Forward = new Vector3(0f, 0f, 1f);
	static Vector3 Vector3Right = new Vector3(1f, 0f, 0f);

	/// <summary>
	/// Applies an enemy melee hit after checking height, range and the enemy's facing. A block
	/// works when blocking and the enemy is within 80 degrees of the player's forward. Blocked hits
	/// lose part of the damage and wear the held weapon. Unblocked hits take full damage and one
	/// power bit.
	/// </summary>
	public void GetPunched(Transform enemyTransform, float damageAmount, float weaponRange, WeaponBase weapon)
	{
		Vector3 myPos = transform.position;
		
		// Compared from a point one unit below the transform; a hit is ignored when the enemy is
		// more than 2.5 below that point or 1.5 above it.
		float enemyYDif = (myPos.y - 1f) - enemyTransform.position.y;
		if (enemyYDif > MaxHeightDifferenceForEnemyToHit || enemyYDif < -1.5f)
		{
			return;
		}
		myPos.y = enemyTransform.position.y;

		Vector3 toEnemyP = myPos - enemyTransform.position;
		float toEnemyMagSqr = toEnemyP.sqrMagnitude;

		// A small tolerance so that a hit at exactly weapon range still lands.
		weaponRange += 0.01f;

		float weaponRangeSqr = weaponRange * weaponRange;
		if (toEnemyMagSqr > weaponRangeSqr)
		{
			return;
		}
		
		// The player must lie within 35 degrees of the enemy's own forward.
		Vector3 enemyToPlayerDir = enemyTransform.InverseTransformPoint(myPos).normalized;
		if (Vector3.Angle(Vector3Forward, enemyToPlayerDir) > MaxPunchAngle)
		{
			return;
		}



		Vector3 myEnemyPos = enemyTransform.position;
		myEnemyPos.y = transform.position.y;
		// The angle from the player's forward to the enemy picks both the block and which hit
		// direction is shown.
		Vector3 playerToEnemyDir = transform.InverseTransformPoint(myEnemyPos).normalized;

		float angle = Vector3.Angle(Vector3Forward, playerToEnemyDir);

		if (blocking && angle < MaxBlockAngle)
		{
			JALVIRIOSoundManager.PlayOneShot(blockSound, transform.position, JALVIRIOSoundManager.SoundType.Effect);
			kickCooldown = 1f;

			// Blocking removes 0.129 times the held weapon's blockStrength, or 0.129 when unarmed;
			// for example 0.2 damage with blockStrength 1 leaves 0.071.
			float blockedDamageAmount = damageAmount - (weaponAttack.currentWeapon ? weaponAttack.currentWeapon.blockStrength * 0.129f : 0.129f);

			if(blockedDamageAmount > 0)
			{
				if(!blackScreen && bloodOverlay)
				{
					bool enemyIsRightOfPlayer = Vector3.Dot(Vector3Right, playerToEnemyDir) > 0f;

					if(!dead)
					{
						// Under 45 degrees the hit counts as from the front, from 45 to 135
						// degrees from the side given by the dot product, and otherwise from
						// behind.
						if(angle < 45f)
						{
							bloodOverlay.texture = hitUpTex;
							CameraEffects.SnapBack();
							InputSystem.Vibrate(0.4f, 0.4f, 0.2f);
						}
						else if(angle < 135f && enemyIsRightOfPlayer)
						{
							bloodOverlay.texture = hitRightTex;
							CameraEffects.SnapLeft();
							InputSystem.Vibrate(0.05f, 0.4f, 0.2f);
						}
						else if(angle < 135f && !enemyIsRightOfPlayer)
						{
							bloodOverlay.texture = hitLeftTex;
							CameraEffects.SnapRight();
							InputSystem.Vibrate(0.4f, 0.05f, 0.2f);
						}
						else
						{
							bloodOverlay.texture = hitDownTex;
							CameraEffects.SnapForward();
							InputSystem.Vibrate(0.4f, 0.4f, 0.2f);
						}
						bloodOverlay.intensity = 0.4f;
					}
				}

				SubtractHealth(blockedDamageAmount);


				if (blockedDamageAmount > 0 && weapon && weapon.shock)
				{
					Shock();
				}
			}
			else
			{
				InputSystem.Vibrate(0.25f, 0.25f, 0.2f);
			}

			// Blocking always costs the held weapon durability, and a break check follows when
			// DamageWeapon returns true.
			if(weaponAttack.currentWeapon && weaponAttack.currentWeapon.DamageWeapon(weaponAttack.currentWeapon.weaponDamageAmountOnBlock, true))//damage the weapon and but then break it if needed
			{
				weaponAttack.currentWeapon.CheckForBreak(-transform.forward, false, 1f, false);
			}

			if(weaponAttack.currentWeapon)
			{
				weaponAttack.currentWeapon.blockCount++;
			}
		}
		else
		{
			// Unblocked hits use the same direction mapping as blocked ones, with stronger
			// vibration and a full-intensity overlay.
			if(bloodOverlay)
			{
				bool enemyIsRightOfPlayer = Vector3.Dot(Vector3Right, playerToEnemyDir) > 0f;

				if(!dead)
				{
					if(angle < 45f)
					{
						bloodOverlay.texture = hitUpTex;
						CameraEffects.SnapBack();
						InputSystem.Vibrate(0.75f, 0.75f, 0.2f);
					}
					else if(angle < 135f && enemyIsRightOfPlayer)
					{
						bloodOverlay.texture = hitRightTex;
						CameraEffects.SnapLeft();
						InputSystem.Vibrate(0.15f, 0.75f, 0.2f);
					}
					else if(angle < 135f && !enemyIsRightOfPlayer)
					{
						bloodOverlay.texture = hitLeftTex;
						CameraEffects.SnapRight();
						InputSystem.Vibrate(0.75f, 0.15f, 0.2f);
					}
					else
					{
						bloodOverlay.texture = hitDownTex;
						CameraEffects.SnapForward();
						InputSystem.Vibrate(0.75f, 0.75f, 0.2f);
					}
					bloodOverlay.intensity = 1f;
				}
			}
			
			SubtractHealth(damageAmount);
			
			if (damageAmount > 0 && weapon && weapon.shock)
			{
				Shock();
			}
			// A whole-number amount, so one power bit is removed at once.
			SubtractSpecial(1f);
		}
	}

	/// <summary>
	/// Reverses the camera detachment done by SeparateCameraAndHide. It reparents the camera to the
	/// parent saved in Awake and re-enables the disabled behaviours, rotators, arms and legs.
	/// </summary>
	void Resurrect()
	{
		if(dead)
		{
			dead = false;
			GameManager.IsDead = false;
			Transform cameraTransform = Camera.main.transform;
			Vector3 pos = cameraTransform.position;
			Quaternion rot = cameraTransform.rotation;
			cameraTransform.SetParent(cameraParent);
			cameraTransform.localPosition = Vector3.zero;
			cameraTransform.localRotation = Quaternion.identity;
			for (int i = 0; i < disableWhenDead.Length; i++)
			{
				if(disableWhenDead[i])
				{
					disableWhenDead[i].enabled = true;
				}
			}
			// Passes true so that the rotators disabled at death are found too.
			SimpleMouseRotator[] mouseRotators = GetComponentsInChildren<SimpleMouseRotator>(true);
			for (int i = 0; i < mouseRotators.Length; i++)
			{
				mouseRotators[i].enabled = true;
			}

			weaponAttack.SetArmVisibility(true);
			weaponAttack.SetLegVisibility(true);

			LevelProgression levelProgression = FindObjectOfType<LevelProgression>();
			if(levelProgression)
			{
				levelProgression.StopEndCameraRoutine();
			}
		}
	}

	/// <summary>
	/// Handles the first death by clearing power visuals and logging the loss, then marks the
	/// player dead. In single player the camera falls as a physics body pushed by a random force,
	/// and in multiplayer the end camera routine starts.
	/// </summary>
	IEnumerator Die()
	{
		// The logging and chat notice run only when the player was not already dead; the state
		// changes below run every time.
		if(!dead)
		{
			weaponAttack.HideGlowRenderers();
			
			rageIntensity = 0f;

			cameraEffects.SetEffectsToDefault();
						
			if(NetworkManager.IsSinglePlayerOrHost)
			{
				float killPercent = 0;
				if (LevelProgression.Instance)
				{
					killPercent = LevelProgression.Instance.killsP;
				}

				string event1 = "LevelLost";
				Dictionary<string, object> data = new Dictionary<string, object>();
				data.Add("LevelName", GameManager.LastGameLevel);
				data.Add("GameTime", GameManager.LevelTime);
				data.Add("KillsPercent", killPercent);
				
				JALVIRIOAnalytics.LogUnityEvent(event1, data);
				JALVIRIOAnalytics.LogGoogleEvent("LevelLost", GameManager.LastGameLevel, (int)(killPercent * 100f));
				Debug.Log(string.Format("Player died. Level: {0}. Kills {1}%", GameManager.LastGameLevel, (int)(killPercent * 100f)));
			}
			else
			{
				Debug.Log(string.Format("Player died. Level: {0}", GameManager.LastGameLevel));
			}

			if(NetworkManager.IsMultiplayer)
			{
				NetChat.AddChatNotification(NetworkManager.SelfPlayer.playerName + " has died!", Color.red);
			}

		}

		dead = true;
        bloodOverlay.intensity = 1f;
		GameManager.IsDead = true;
		Transform cameraTransform = Camera.main.transform;
		Vector3 pos = cameraTransform.position;
		Quaternion rot = cameraTransform.rotation;
		SeparateCameraAndHide();
		// The camera gets a collider and a rigidbody at its current world pose, then a random push
		// of strength 1 to 10 with upward or zero vertical direction.
		if(!NetworkManager.IsMultiplayer)
		{
			cameraTransform.gameObject.GetComponent<MeshCollider>().enabled = true;
			Rigidbody rBody = cameraTransform.gameObject.AddComponent<Rigidbody>();
            cameraTransform.position = pos;
            cameraTransform.rotation = rot;
            rBody.position = pos;
            rBody.rotation = rot;
			Vector3 randomForce = new Vector3(Random.Range(-1f, 1f), Random.Range(0f, 1f), Random.Range(-1f, 1f));
			rBody.AddForce(randomForce * Random.Range(1f, 10f));
		}
		else if(NetworkManager.IsMultiplayer)
		{
			LevelProgression levelProgression = FindObjectOfType<LevelProgression>();
			if(levelProgression)
			{
				levelProgression.StartEndCameraRoutine();
			}
		}
		yield break;
	}

	/// <summary>
	/// Drops the weapon, then detaches the camera keeping its world pose and hides the body and
	/// controls.
	/// </summary>
	public void SeparateCameraAndHide()
	{
		GetComponent<WeaponAttack>().DropWeapon(true);

		Transform cameraTransform = Camera.main.transform;
		// The parent check keeps a second call from repeating the hiding work.
		if (cameraTransform.parent != null)
		{
			cameraTransform.SetParent(null, true);
			for (int i = 0; i < disableWhenDead.Length; i++)
			{
				if(disableWhenDead[i])
				{
					disableWhenDead[i].enabled = false;
				}
			}
			SimpleMouseRotator[] mouseRotators = GetComponentsInChildren<SimpleMouseRotator>();
			for (int i = 0; i < mouseRotators.Length; i++)
			{
				mouseRotators[i].enabled = false;
			}

			
			weaponAttack.SetArmVisibility(false);
			weaponAttack.SetLegVisibility(false);
		}
	}

	/// <summary>
	/// Picks the body material whose name matches the level name, with "-Challenge" or "-Standard"
	/// removed or the name given for a user-made level. Falls back to the first material and
	/// applies the result to every body renderer.
	/// </summary>
	IEnumerator SetBodyMaterialForLevel()
	{
		Material bodyMat = null;
		string levelName = null;
		if(!GameManager.IsUGC)
		{
			levelName = Application.loadedLevelName;
			if(levelName.EndsWith("-Challenge"))
			{
				levelName = levelName.Replace("-Challenge", string.Empty);
			}
			if(levelName.EndsWith("-Standard"))
			{
				levelName = levelName.Replace("-Standard", string.Empty);
			}
		}
		else
		{
			// For user-made levels one frame is skipped when the level object is not set yet, and
			// the lookup runs after that.
			if(LevelEditorPlay.Instance.ugcLevel == null)
			{
				//Waits until end of frame to run UGCLevel's Start()
				yield return null;
			}

			levelName = LevelEditorPlay.Instance.GetPlayerTextureLevelName();
		}
		int numMats = bodyMaterials.Length;
		for(int i = 0; i < numMats; i++)
		{
			if(levelName == bodyMaterials[i].name)
			{
				bodyMat = bodyMaterials[i];
				break;
			}
		}

		//if its a ugc level not using one that exists then use default skin
		if(bodyMat == null)
		{
			bodyMat = bodyMaterials[0];
		}

		if(bodyMat != null)
		{
			int numBodyRs = bodyRenderers.Length;
			for(int i = 0; i < numBodyRs; i++)
			{
				bodyRenderers[i].sharedMaterial = bodyMat;
			}
		}
		yield break;
	}

	/// <summary>
	/// Editor helper that fills bodyRenderers with every child renderer whose shared material name
	/// starts with "body".
	/// </summary>
	[ContextMenu("Find Body Renderers")]
	void FindBodyRenderers()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		List<Renderer> bodyRenderers = new List<Renderer>();
		for (int i = 0, count = renderers.Length; i < count; i++)
		{
			if (renderers[i].sharedMaterial.name.StartsWith("body"))
			{
				bodyRenderers.Add(renderers[i]);
			}
		}

		this.bodyRenderers = bodyRenderers.ToArray();
	}
}
