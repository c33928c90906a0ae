/*
 * Update runs once a frame while the game is unpaused. It first forgets a weapon that left the
 * hand and advances the running attack. Then, only if the player can act, it reads input in this
 * order: block, kick, pick-up, drop, throw and attack. Every kind of attack shares one state
 * machine. StartAttack fills attackType, attackWeapon and phaseEndTime. UpdateAttack steps the
 * phase from WindUp to Hitting to Recover and back to None each time phaseEndTime passes, and the
 * weapon deals blows only between its StartAttacking and StopAttacking. An attack pressed during
 * Recover waits in pendingAttack until the phase is None.
 */
using System;
using UnityEngine;

// The player's arms and legs. Reads the attack, kick, block, throw, pick-up and drop input and turns it into what the
// held weapon (or the fists, or the foot) does: a tap of attack swings (or punches), holding it charges a stab, an
// overhead or an uppercut; holding throw charges a throw. Each attack winds up, hits for a short window (the weapon's
// collisions land its blows) and recovers.
// Also: picking up the weapon looked at (or the nearest one) and pressing world buttons, blocking, the power
// animations and glow, the finger gun of the smite power, and showing or hiding the arms and legs.
public class WeaponAttack : MonoBehaviour
{
	// How often the player has swung and how long ago (the controls help nags until the player has swung twice).
	public static int timesSwung = 0;
	/// <summary>
	/// Counted up in Update before the pause check, and set back to 0 by CountSwing.
	/// </summary>
	public static float timeSinceSwing = 0f;

	enum AttackType
	{
		None,
		Swing,
		Stab,
		Overhead,
		Punch,
		Uppercut,
		Kick,
		Berserk,
	}

	/// <summary>
	/// None means no attack is running; otherwise each phase lasts the time GetTimings gives for
	/// the attack type.
	/// </summary>
	enum AttackPhase
	{
		None,
		WindUp,
		Hitting,
		Recover,
	}

	// Holding attack longer than this charges the attack; at full charge it goes off by itself.
	const float AttackChargeTime = 0.3f;
	/// <summary>
	/// Example: attack released after 0.2 s is uncharged (Swing or Punch); released after 0.5 s it
	/// is charged; held to 0.7 s it goes off charged without a release.
	/// </summary>
	const float AttackFullChargeTime = 0.7f;
	/// <summary>
	/// Applied once, right after StartAttacking, when a charged attack enters its hitting window.
	/// </summary>
	const float ChargedHitForceMultiplier = 1.5f;

	// Seconds holding throw takes to reach full force; a full charge throws by itself.
	const float ThrowChargeTime = 0.75f;

	const float FingerGunRiseTime = 0.85f;
	const float BerserkAnimationTime = 1.25f;
	/// <summary>
	/// Ray length of a smite shot, and how far the shot is drawn when it hits nothing.
	/// </summary>
	const float SnipeRange = 200f;
	/// <summary>
	/// In unscaled seconds, checked against Time.unscaledTime.
	/// </summary>
	const float TimeBetweenSnipes = 0.35f;
	const float SmiteDamage = 100000f;
	const float SmiteForce = 600f;

	[Header("Body")]
	public ArmsWeapon armsWeapon;
	public WeaponBase punchWeapon;
	public WeaponBase footWeapon;
	public Transform weaponHand;
	public Transform gunHand;
	public Animator armsAnimator;
	public Animator legsAnimator;
	public Renderer[] armRenderers = new Renderer[0];
	public Renderer[] legRenderers = new Renderer[0];
	public Renderer[] glowRenderers = new Renderer[0];

	[Header("Throwing")]
	public float minThrowForce = 10f;
	public float maxThrowForce = 30f;

	[NonSerialized] public WeaponBase currentWeapon;
	[NonSerialized] public bool isSwinging;
	[NonSerialized] public bool isStabbing;
	/// <summary>
	/// From 0 to 1 while throw is held; reset to 0 whenever the charge is cancelled.
	/// </summary>
	[NonSerialized] public float throwCharge;

	PTTRPlayer playerComponent;
	Material[] glowMaterials = new Material[0];
	static readonly int GlowIntensityProperty = Shader.PropertyToID("_Intensity");

	AttackType attackType = AttackType.None;
	AttackPhase attackPhase = AttackPhase.None;
	WeaponBase attackWeapon;
	float phaseEndTime;
	/// <summary>
	/// Fixed when the attack starts, so rage beginning or ending mid-attack does not switch the
	/// clock its phases run on.
	/// </summary>
	bool attackUnscaled;
	bool attackCharged;
	/// <summary>
	/// A single slot: a second press during the same recovery replaces the first.
	/// </summary>
	AttackType pendingAttack = AttackType.None;
	bool pendingCharged;

	bool isKicking;
	bool chargingAttack;
	float attackChargeStartTime;
	bool chargingThrow;

	bool sniping;
	float nextSnipeTime;
	/// <summary>
	/// -1 means no rise is under way, so FingerGunRisingUp returns false.
	/// </summary>
	float fingerGunRaisedTime = -1f;
	float berserkAnimationEndTime = -1f;
	bool showingPickupHelp;
	/// <summary>
	/// Flips for every Punch and Berserk, so consecutive punches alternate hands.
	/// </summary>
	bool nextPunchLeft;

	static readonly int AnimUnarmed = Animator.StringToHash("Unarmed");
	static readonly int Anim1Handed = Animator.StringToHash("1Handed");
	static readonly int Anim2HandedThin = Animator.StringToHash("2HandedThin");
	static readonly int Anim2HandedThick = Animator.StringToHash("2HandedThick");
	static readonly int AnimGun = Animator.StringToHash("Gun");
	static readonly int AnimBlock = Animator.StringToHash("Block");
	static readonly int AnimCharge = Animator.StringToHash("Charge");
	static readonly int AnimThrowCharge = Animator.StringToHash("ThrowCharge");
	static readonly int AnimSwing = Animator.StringToHash("Swing");
	static readonly int AnimStab = Animator.StringToHash("Stab");
	static readonly int AnimOverhead = Animator.StringToHash("Overhead");
	static readonly int AnimUppercut = Animator.StringToHash("Uppercut");
	static readonly int AnimPunchLeft = Animator.StringToHash("PunchLeft");
	static readonly int AnimPunchRight = Animator.StringToHash("PunchRight");
	static readonly int AnimKick = Animator.StringToHash("Kick");
	static readonly int AnimThrow = Animator.StringToHash("Throw");
	static readonly int AnimShoot = Animator.StringToHash("Shoot");
	static readonly int AnimHitSomething = Animator.StringToHash("HitSomething");
	static readonly int AnimShockwave = Animator.StringToHash("Shockwave");
	static readonly int AnimBerserk = Animator.StringToHash("Berserk");
	static readonly int AnimSmite = Animator.StringToHash("Smite");
	static readonly int AnimSmiteShoot = Animator.StringToHash("SmiteShoot");
	static readonly int AnimSmiteEnd = Animator.StringToHash("SmiteEnd");

	// The player these arms belong to (on the same object).
	PTTRPlayer player
	{
		get
		{
			// Cached on first use; Unity's == null is also true for a destroyed component, which
			// makes the getter fetch it again.
			if (playerComponent == null)
				playerComponent = GetComponent<PTTRPlayer>();
			return playerComponent;
		}
	}

	void Awake()
	{
		// The player always has fists, arms and a foot to fight with.
		if (punchWeapon == null)
			punchWeapon = CreateBodyWeapon("Fist");
		if (armsWeapon == null)
			armsWeapon = CreateBodyWeapon("Arms");
		if (footWeapon == null)
			footWeapon = CreateBodyWeapon("Foot");

		punchWeapon.weaponAttack = this;
		armsWeapon.weaponAttack = this;
		footWeapon.weaponAttack = this;
		// Only a foot that is an ArmsWeapon is marked as a kick; any other WeaponBase set in the
		// inspector is left as it is.
		ArmsWeapon foot = footWeapon as ArmsWeapon;
		if (foot)
			foot.isKick = true;

		InitGlowRenderers();
	}

	ArmsWeapon CreateBodyWeapon(string partName)
	{
		GameObject part = new GameObject(partName);
		part.transform.SetParent(transform, false);
		return part.AddComponent<ArmsWeapon>();
	}

	void OnDisable()
	{
		// The attack, its queue and both charges are cleared, so a re-enabled component does not
		// resume a half-finished attack.
		CancelAttack();
		chargingAttack = false;
		CancelThrowCharge();
	}

	bool CanControl()
	{
		return PTTRPlayer.CanControl && player != null && !player.IsDead();
	}

	void Update()
	{
		timeSinceSwing += Time.deltaTime;

		if (GameManager.Paused)
			return;

		// These two calls run even when the player cannot act, so an attack already started still
		// plays out its phases.
		ForgetLostWeapon();
		UpdateAttack();

		if (player != null && player.raging)
		{
			// PingPong goes from 0 to 1 and back over 5 unscaled seconds; cubing it keeps the glow
			// low with short peaks. Example: at 1.25 s, 0.5 cubed is 0.125, giving an intensity of
			// 25.
			float glow = Mathf.Pow(Mathf.PingPong(Time.unscaledTime * 0.4f, 1f), 3f);
			SetGlowRenderers(glow * 200f);
		}

		// Losing control drops both charges, releases the block and clears the highlight.
		if (!CanControl())
		{
			chargingAttack = false;
			CancelThrowCharge();
			if (player != null && player.blocking)
				SetBlocking(false);
			UpdateHighlight(false);
			return;
		}

		if (sniping)
		{
			UpdateHighlight(false);
			// The finger gun is up: the smite's power starts draining.
			if (!FingerGunRisingUp())
				player.smiteCanStartCountingDown = true;
			// A shot needs a fresh press, a finished rise and the snipe cooldown to have run out.
			if (InputSystem.GetButtonDown(InputSystem.ActionAttack) && !FingerGunRisingUp() && Time.unscaledTime >= nextSnipeTime)
				SnipeShoot();
			if (InputSystem.GetButtonDown(InputSystem.ActionKick))
				StartAttack(AttackType.Kick, false);
			return;
		}

		UpdateHighlight(!player.raging);

		// Block while the button is held and nothing else is going on.
		bool block = InputSystem.GetButton(InputSystem.ActionBlock) && attackPhase == AttackPhase.None && !chargingAttack && !chargingThrow;
		// SetBlocking is called only when the wanted state differs, so a network action is sent
		// only on a change.
		if (block != player.blocking)
			SetBlocking(block);

		if (InputSystem.GetButtonDown(InputSystem.ActionKick))
		{
			if (player.blocking)
				SetBlocking(false);
			StartAttack(AttackType.Kick, false);
		}

		if (InputSystem.GetButtonDown(InputSystem.ActionPickUp) && !player.raging)
			PickUpOrPress();

		if (currentWeapon != null && InputSystem.GetButtonDown(InputSystem.ActionDrop))
			DropWeapon(true);

		UpdateThrow();
		UpdateAttackInput();
	}

	//----------------------------------------------------------------
	// Attacking
	//----------------------------------------------------------------

	void UpdateAttackInput()
	{
		// No attack input is read while blocking or charging a throw.
		if (player.blocking || chargingThrow)
			return;

		if (InputSystem.GetButtonDown(InputSystem.ActionAttack))
		{
			WeaponGun gun = currentWeapon as WeaponGun;
			if (player.raging)
			{
				// While raging, a press starts a Berserk at once, with no charge.
				StartAttack(AttackType.Berserk, false);
			}
			else if (gun != null && gun.ammo > 0)
			{
				Transform aim = AimTransform();
				if (gun.Shoot(aim.forward))
				{
					SetTrigger(armsAnimator, AnimShoot);
					// Only a shot that Shoot reports as fired counts as a swing; no attack phase
					// starts for a shot.
					CountSwing();
				}
			}
			else
			{
				chargingAttack = true;
				attackChargeStartTime = Time.time;
				SetBool(armsAnimator, AnimCharge, true);
			}
		}

		if (chargingAttack)
		{
			float heldFor = Time.time - attackChargeStartTime;
			// The charge ends on release or at full charge, whichever comes first.
			if (!InputSystem.GetButton(InputSystem.ActionAttack) || heldFor >= AttackFullChargeTime)
			{
				chargingAttack = false;
				SetBool(armsAnimator, AnimCharge, false);
				bool charged = heldFor >= AttackChargeTime;
				StartAttack(ChooseAttack(charged), charged);
			}
		}
	}

	AttackType ChooseAttack(bool charged)
	{
		// Empty hand: a tap punches and a charge uppercuts. Weapon: a tap swings; a charge gives
		// an Overhead for a two-handed thick Weapon, otherwise a Stab.
		if (currentWeapon == null)
			return charged ? AttackType.Uppercut : AttackType.Punch;
		if (!charged)
			return AttackType.Swing;
		Weapon weapon = currentWeapon as Weapon;
		return (weapon != null && weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick) ? AttackType.Overhead : AttackType.Stab;
	}

	WeaponBase WeaponFor(AttackType type)
	{
		switch (type)
		{
			case AttackType.Kick:
				return footWeapon;
			case AttackType.Punch:
				return punchWeapon;
			case AttackType.Uppercut:
			case AttackType.Berserk:
				return armsWeapon;
			default:
				// Swing, Stab and Overhead use the held weapon, which may be null; StartAttack
				// then does nothing.
				return currentWeapon;
		}
	}

	// Wind-up, hitting and recovery times of each attack.
	static void GetTimings(AttackType type, out float windUp, out float hitting, out float recover)
	{
		switch (type)
		{
			case AttackType.Stab: windUp = 0.12f; hitting = 0.18f; recover = 0.3f; break;
			case AttackType.Overhead: windUp = 0.2f; hitting = 0.25f; recover = 0.3f; break;
			case AttackType.Punch: windUp = 0.05f; hitting = 0.15f; recover = 0.15f; break;
			case AttackType.Uppercut: windUp = 0.15f; hitting = 0.2f; recover = 0.25f; break;
			case AttackType.Kick: windUp = 0.12f; hitting = 0.2f; recover = 0.3f; break;
			case AttackType.Berserk: windUp = 0.03f; hitting = 0.15f; recover = 0.07f; break;
			// Example: a Swing lasts 0.1 + 0.22 + 0.25 = 0.57 s in all, and a Berserk only 0.25 s.
			default: windUp = 0.1f; hitting = 0.22f; recover = 0.25f; break;
		}
	}

	float AttackClock()
	{
		return attackUnscaled ? Time.unscaledTime : Time.time;
	}

	void StartAttack(AttackType type, bool charged)
	{
		// A press during WindUp or Hitting is dropped. During Recover it is queued, except a kick,
		// which is dropped.
		if (attackPhase != AttackPhase.None)
		{
			// Still recovering from the last one: it follows as soon as the arms are free.
			if (attackPhase == AttackPhase.Recover && type != AttackType.Kick)
			{
				pendingAttack = type;
				pendingCharged = charged;
			}
			return;
		}

		WeaponBase weapon = WeaponFor(type);
		if (weapon == null)
			return;

		attackType = type;
		attackWeapon = weapon;
		attackCharged = charged;
		attackUnscaled = player != null && player.raging;
		isKicking = type == AttackType.Kick;
		isStabbing = type == AttackType.Stab;
		isSwinging = !isKicking && !isStabbing;

		float windUp, hitting, recover;
		GetTimings(type, out windUp, out hitting, out recover);
		attackPhase = AttackPhase.WindUp;
		phaseEndTime = AttackClock() + windUp;

		// Punch and Berserk send this default swing action too.
		byte netAction = NetPlayerModel.Action_Swing;
		switch (type)
		{
			case AttackType.Stab: SetTrigger(armsAnimator, AnimStab); netAction = NetPlayerModel.Action_Stab; break;
			case AttackType.Overhead: SetTrigger(armsAnimator, AnimOverhead); netAction = NetPlayerModel.Action_Overhead; break;
			case AttackType.Uppercut: SetTrigger(armsAnimator, AnimUppercut); netAction = NetPlayerModel.Action_Uppercut; break;
			case AttackType.Kick: SetTrigger(legsAnimator, AnimKick); netAction = NetPlayerModel.Action_Kick; break;
			case AttackType.Punch:
			case AttackType.Berserk:
				SetTrigger(armsAnimator, nextPunchLeft ? AnimPunchLeft : AnimPunchRight);
				nextPunchLeft = !nextPunchLeft;
				break;
			default: SetTrigger(armsAnimator, AnimSwing); break;
		}
		SendAction(netAction);

		// Kicks do not count toward timesSwung.
		if (!isKicking)
			CountSwing();
	}

	static void CountSwing()
	{
		timesSwung++;
		timeSinceSwing = 0f;
	}

	void UpdateAttack()
	{
		if (attackPhase == AttackPhase.None)
		{
			if (pendingAttack != AttackType.None)
			{
				AttackType next = pendingAttack;
				pendingAttack = AttackType.None;
				// A queued attack starts only if the player can still act; otherwise it is thrown
				// away.
				if (CanControl())
					StartAttack(next, pendingCharged);
			}
			return;
		}

		// The weapon left the hand (thrown, dropped, stuck or broken) mid-attack.
		if (attackWeapon == null || (attackWeapon != footWeapon && attackWeapon != punchWeapon && attackWeapon != armsWeapon && attackWeapon != currentWeapon))
		{
			EndAttack();
			return;
		}

		float now = AttackClock();
		// At most one phase change per frame, and the next phase is timed from now rather than
		// from phaseEndTime. Example: a 0.1 s wind-up seen 0.03 s late makes the whole attack 0.03
		// s longer.
		if (now < phaseEndTime)
			return;

		float windUp, hitting, recover;
		GetTimings(attackType, out windUp, out hitting, out recover);

		if (attackPhase == AttackPhase.WindUp)
		{
			attackPhase = AttackPhase.Hitting;
			phaseEndTime = now + hitting;
			attackWeapon.StartAttacking();
			if (attackCharged)
				attackWeapon.currentHitForce *= ChargedHitForceMultiplier;
			attackWeapon.PlayWooshSound();
		}
		else if (attackPhase == AttackPhase.Hitting)
		{
			StopHitting();
			phaseEndTime = now + recover;
		}
		else
		{
			EndAttack();
		}
	}

	void StopHitting()
	{
		// The caller sets phaseEndTime for the recovery.
		attackPhase = AttackPhase.Recover;
		if (attackWeapon != null && attackWeapon.isAttacking)
			attackWeapon.StopAttacking();
		isSwinging = false;
		isStabbing = false;
		isKicking = false;
	}

	void EndAttack()
	{
		if (attackWeapon != null && attackWeapon.isAttacking)
			attackWeapon.StopAttacking();
		attackPhase = AttackPhase.None;
		attackType = AttackType.None;
		attackWeapon = null;
		attackCharged = false;
		isSwinging = false;
		isStabbing = false;
		isKicking = false;
	}

	void CancelAttack()
	{
		// Clears the queued attack as well as the running one.
		pendingAttack = AttackType.None;
		if (attackPhase != AttackPhase.None)
			EndAttack();
	}

	// Told by a weapon that what it hit stopped it (a body it could not cut through, a wall): the swing ends there.
	public void WeaponHitSomething(WeaponBase weapon)
	{
		// Only the attack's own weapon, in its hitting window, cuts that window short and goes
		// straight to Recover.
		if (weapon == attackWeapon && attackPhase == AttackPhase.Hitting)
		{
			SetTrigger(isKicking ? legsAnimator : armsAnimator, AnimHitSomething);
			float windUp, hitting, recover;
			GetTimings(attackType, out windUp, out hitting, out recover);
			StopHitting();
			phaseEndTime = AttackClock() + recover;
		}
	}

	//----------------------------------------------------------------
	// Blocking
	//----------------------------------------------------------------

	void SetBlocking(bool block)
	{
		// The flag on the player, the arms animation and the network state are kept in step.
		player.blocking = block;
		SetBool(armsAnimator, AnimBlock, block);
		SendAction(block ? NetPlayerModel.Action_BlockStart : NetPlayerModel.Action_BlockEnd);
	}

	//----------------------------------------------------------------
	// Throwing
	//----------------------------------------------------------------

	void UpdateThrow()
	{
		if (currentWeapon == null)
		{
			// With nothing in hand, any throw charge is dropped.
			CancelThrowCharge();
			return;
		}

		if (InputSystem.GetButtonDown(InputSystem.ActionThrow) && !chargingThrow)
		{
			// Starting a throw cancels the attack charge and any running attack.
			chargingAttack = false;
			SetBool(armsAnimator, AnimCharge, false);
			CancelAttack();
			chargingThrow = true;
			throwCharge = 0f;
			SetBool(armsAnimator, AnimThrowCharge, true);
		}

		if (chargingThrow)
		{
			if (InputSystem.GetButton(InputSystem.ActionThrow))
			{
				// Scaled time. Example: holding for 0.375 s gives 0.5, which throws with a force
				// of 20 between 10 and 30 and a second argument of 0.75.
				throwCharge = Mathf.Min(1f, throwCharge + Time.deltaTime / ThrowChargeTime);
				if (throwCharge >= 1f)
					ThrowWeapon();
			}
			else
			{
				ThrowWeapon();
			}
		}
	}

	void CancelThrowCharge()
	{
		if (chargingThrow)
			SetBool(armsAnimator, AnimThrowCharge, false);
		chargingThrow = false;
		throwCharge = 0f;
	}

	// Throws the held weapon where the player looks, harder the longer throw was held.
	void ThrowWeapon()
	{
		// Both values are read before CancelThrowCharge resets throwCharge to 0.
		WeaponBase weapon = currentWeapon;
		float charge = throwCharge;
		CancelThrowCharge();
		if (weapon == null)
			return;

		CancelAttack();
		// The hand is emptied before Throw, so the thrown weapon is no longer tracked as held.
		ForgetCurrentWeapon();

		Transform aim = AimTransform();
		// Aimed slightly above the view direction.
		Vector3 direction = (aim.forward + aim.up * 0.05f).normalized;
		weapon.Throw(direction * Mathf.Lerp(minThrowForce, maxThrowForce, charge), Mathf.Lerp(0.5f, 1f, charge));
		SetTrigger(armsAnimator, AnimThrow);

		if (NetworkManager.IsMultiplayer && NetPlayerManager.Instance && weapon.thisRigidbody)
		{
			NetPlayerManager.Instance.SendPlayerThrowAction(weapon.transform.position, weapon.transform.rotation,
				weapon.thisRigidbody.velocity, weapon.thisRigidbody.angularVelocity);
		}
	}

	//----------------------------------------------------------------
	// Picking up and dropping
	//----------------------------------------------------------------

	void PickUpOrPress()
	{
		// A highlighted world button takes priority over picking up.
		if (EntityManager.HighlightedButton != null)
		{
			EntityManager.HighlightedButton.PressButton();
			return;
		}

		Weapon weapon = FindWeaponToPickUp();
		if (weapon != null)
			PickUpWeapon(weapon);
	}

	bool CanPickUp(WeaponBase weapon)
	{
		// Weapons that are held, in flight, disabled, already in hand or marked to be picked up by
		// an enemy first cannot be taken.
		if (weapon == null || weapon.held || weapon.thrown || !weapon.enabled || weapon == currentWeapon)
			return false;
		Weapon w = weapon as Weapon;
		return w == null || !w.mustBePickedUpByEnemyFirst;
	}

	// The weapon looked at, else the nearest free one in reach (those in front count as nearer).
	Weapon FindWeaponToPickUp()
	{
		Weapon highlighted = EntityManager.HighlightedWeapon;
		if (highlighted != null && CanPickUp(highlighted))
			return highlighted;

		Transform aim = AimTransform();
		Vector3 position = transform.position;
		float maxSqr = PTTRPlayer.PickupDistance * PTTRPlayer.PickupDistance;
		float bestScore = float.MaxValue;
		Weapon best = null;
		Weapon[] weapons = FindObjectsOfType<Weapon>();
		for (int i = 0; i < weapons.Length; i++)
		{
			Weapon weapon = weapons[i];
			if (!CanPickUp(weapon))
				continue;
			Vector3 toWeapon = weapon.transform.position - position;
			float sqr = toWeapon.sqrMagnitude;
			if (sqr > maxSqr)
				continue;
			// The distance is scaled by 1 + angle / 90. Example: 2 m straight ahead scores 2,
			// while 1.5 m at 90 degrees scores 3, so the weapon ahead wins. A weapon behind counts
			// three times its distance.
			float score = Mathf.Sqrt(sqr) * (1f + Vector3.Angle(aim.forward, toWeapon) / 90f);
			if (score < bestScore)
			{
				bestScore = score;
				best = weapon;
			}
		}
		return best;
	}

	public void PickUpWeapon(WeaponBase weapon)
	{
		if (weapon == null || weapon == currentWeapon)
			return;
		// A weapon held by another character is refused.
		if (weapon.held && weapon.characterHolding != null && !ReferenceEquals(weapon.characterHolding, player))
			return;

		if (currentWeapon != null)
			DropWeapon(true);
		CancelAttack();
		chargingAttack = false;
		CancelThrowCharge();

		if (ReferenceEquals(EntityManager.HighlightedWeapon, weapon))
			EntityManager.UnHighlightWeaponorButton();
		if (weapon.isHighlighted)
			EntityManager.UnhighlightNearbyWeapon(weapon);
		if (player != null)
			player.nearbyWeapons.Remove(weapon);

		// A gun goes to gunHand if one is set; anything else goes to weaponHand, or to the view
		// transform when no hand is set.
		Transform hand = weapon.IsGun() && gunHand != null ? gunHand : (weaponHand != null ? weaponHand : AimTransform());
		weapon.PickUp(player, hand, this, true);
		weapon.SetHandHoldPosition(hand.position, hand.forward, hand.up);
		currentWeapon = weapon;
		SetHoldAnimation(weapon);

		if (EntityManager.Instance)
		{
			EntityManager.HidePickupHelp();
			EntityManager.ShowWeaponHelp();
		}
		showingPickupHelp = false;

		if (NetworkManager.IsMultiplayer && NetPlayerManager.Instance && weapon.tnObject)
			NetPlayerManager.Instance.SendPlayerActionWithData(NetPlayerModel.Action_PickUp, weapon.tnObject.uid);
	}

	public void DropWeapon(bool takeTempOwnership)
	{
		WeaponBase weapon = currentWeapon;
		CancelThrowCharge();
		if (weapon == null)
			return;

		// The attack is cancelled only if it uses this weapon, so a kick in progress continues.
		if (attackWeapon == weapon)
			CancelAttack();
		ForgetCurrentWeapon();
		weapon.Drop(takeTempOwnership);
		SendAction(NetPlayerModel.Action_Drop);
	}

	// The held weapon sticks into what it hit and leaves the hand.
	public void StabInto(Transform otherTransform, Vector3 hitOffset, Vector3 normal, Vector3 hitPoint, Vector3 hitFromPoint)
	{
		WeaponBase weapon = currentWeapon;
		if (weapon == null)
			return;

		if (attackWeapon == weapon)
			CancelAttack();
		ForgetCurrentWeapon();
		weapon.StabInto(otherTransform, hitOffset, normal, hitPoint, hitFromPoint);
		SendAction(NetPlayerModel.Action_Drop);
	}

	// The hand is empty again (the weapon itself was already let go).
	void ForgetCurrentWeapon()
	{
		currentWeapon = null;
		SetHoldAnimation(null);
		if (EntityManager.Instance)
			EntityManager.HideWeaponHelp();
	}

	// A weapon destroyed, or taken out of the hand by something else, is no longer held.
	void ForgetLostWeapon()
	{
		// Nothing held at all: nothing to check.
		if (ReferenceEquals(currentWeapon, null))
			return;
		// Unity's == null catches a destroyed weapon. The other two tests catch a weapon that was
		// let go or taken by another holder.
		if (currentWeapon == null || !currentWeapon.held || currentWeapon.weaponAttack != this)
		{
			if (attackPhase != AttackPhase.None && attackWeapon == currentWeapon)
				CancelAttack();
			ForgetCurrentWeapon();
		}
	}

	void SetHoldAnimation(WeaponBase weapon)
	{
		Weapon held = weapon as Weapon;
		// Every hold bool is written on each call, so no flag from the previous weapon stays set.
		SetBool(armsAnimator, AnimUnarmed, weapon == null);
		SetBool(armsAnimator, AnimGun, weapon != null && weapon.IsGun());
		SetBool(armsAnimator, Anim1Handed, held != null && held.weaponHoldType == Weapon.WeaponHoldType.OneHanded);
		SetBool(armsAnimator, Anim2HandedThin, held != null && held.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin);
		SetBool(armsAnimator, Anim2HandedThick, held != null && held.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick);
	}

	// Highlights the weapon or world button under the crosshair and shows the pick-up help for it.
	void UpdateHighlight(bool allowed)
	{
		Weapon weapon = null;
		WorldButton button = null;

		RaycastHit hit;
		Transform aim = AimTransform();
		int mask = LayerManager.UnusedWeaponsMask | LayerManager.DefaultMask | LayerManager.StaticDefaultMask;
		// Trigger colliders are hit too, within pick-up reach.
		if (allowed && Physics.Raycast(aim.position, aim.forward, out hit, PTTRPlayer.PickupDistance, mask, QueryTriggerInteraction.Collide) && hit.collider != null)
		{
			Rigidbody body = hit.collider.attachedRigidbody;
			// The weapon is looked for on the hit rigidbody, else among the collider's parents.
			weapon = body != null ? body.GetComponent<Weapon>() : hit.collider.GetComponentInParent<Weapon>();
			if (weapon != null && !CanPickUp(weapon))
				weapon = null;
			if (weapon == null)
				button = hit.collider.GetComponentInParent<WorldButton>();
		}

		if (EntityManager.Instance)
		{
			if (weapon != null)
				EntityManager.HighlightWeapon(weapon);
			else if (button != null)
				EntityManager.HighlightButton(button);
			else if (EntityManager.HighlightedWeapon != null || EntityManager.HighlightedButton != null)
				EntityManager.UnHighlightWeaponorButton();

			// The help shows only with an empty hand, and is shown or hidden only when that
			// changes.
			bool showHelp = (weapon != null || button != null) && currentWeapon == null;
			if (showHelp != showingPickupHelp)
			{
				showingPickupHelp = showHelp;
				if (showHelp)
					EntityManager.ShowPickupHelp();
				else
					EntityManager.HidePickupHelp();
			}
		}
	}

	//----------------------------------------------------------------
	// Powers
	//----------------------------------------------------------------

	public void Power1Animation()
	{
		CancelAttack();
		SetTrigger(armsAnimator, AnimShockwave);
	}

	public void Power2Animation()
	{
		CancelAttack();
		SetTrigger(armsAnimator, AnimBerserk);
		berserkAnimationEndTime = Time.unscaledTime + BerserkAnimationTime;
	}

	public void Power3Animation()
	{
		SetTrigger(armsAnimator, AnimSmite);
		// No attack is cancelled here; StartSniping does that when the finger gun takes over.
		fingerGunRaisedTime = Time.unscaledTime + FingerGunRiseTime;
	}

	public bool BerserkAnimationPlaying()
	{
		return Time.unscaledTime < berserkAnimationEndTime;
	}

	public bool FingerGunRisingUp()
	{
		return Time.unscaledTime < fingerGunRaisedTime;
	}

	// The hand becomes a finger gun: the weapon goes, attack shoots.
	public void StartSniping()
	{
		DropWeapon(true);
		CancelAttack();
		chargingAttack = false;
		if (player != null && player.blocking)
			SetBlocking(false);
		sniping = true;
		// 0 lets the first shot wait only for the finger gun to rise.
		nextSnipeTime = 0f;
	}

	public void StopSniping()
	{
		sniping = false;
		fingerGunRaisedTime = -1f;
		SetTrigger(armsAnimator, AnimSmiteEnd);
	}

	// Smite: a shot along the view that kills the enemy whose body part it hits.
	void SnipeShoot()
	{
		nextSnipeTime = Time.unscaledTime + TimeBetweenSnipes;
		Transform aim = AimTransform();
		Vector3 target = aim.position + aim.forward * SnipeRange;
		Bodypart bodyPart = null;

		RaycastHit hit;
		// Without a player, Unity's default raycast layers are used.
		int mask = player != null ? (int)player.snipeLayerMask : Physics.DefaultRaycastLayers;
		if (Physics.Raycast(aim.position, aim.forward, out hit, SnipeRange, mask, QueryTriggerInteraction.Ignore))
		{
			target = hit.point;
			if (hit.collider != null)
				bodyPart = hit.collider.GetComponentInParent<Bodypart>();
		}

		SetTrigger(armsAnimator, AnimSmiteShoot);
		SendAction(NetPlayerModel.Action_SmiteShoot);
		if (EntityManager.Instance && EntityManager.Instance.sniperBullet && EntityManager.Instance.sniperPoint)
			EntityManager.SniperShoot(target);
		if (EntityManager.Instance && EntityManager.Instance.sniperSound)
			EntityManager.SniperShootSound();

		// Only a living enemy whose body part was hit takes the smite damage.
		if (bodyPart != null && bodyPart.enemy != null && !bodyPart.enemy.isDead)
		{
			Enemy enemy = bodyPart.enemy;
			if (EntityManager.Instance && EntityManager.Instance.smiteBeam)
				EntityManager.CreateSmiteBeamEffect(enemy.transform.position, Quaternion.identity, enemy, NetworkManager.IsMultiplayer);
			enemy.Damage(SmiteDamage, target, aim.forward * SmiteForce, player);
		}
	}

	//----------------------------------------------------------------
	// Glow, arms and legs
	//----------------------------------------------------------------

	void InitGlowRenderers()
	{
		if (glowRenderers == null)
			glowRenderers = new Renderer[0];
		glowMaterials = new Material[glowRenderers.Length];
		for (int i = 0; i < glowRenderers.Length; i++)
		{
			if (glowRenderers[i])
			{
				// Renderer.material gives each renderer its own material instance, so intensity
				// changes affect only these renderers. The glow starts hidden.
				glowMaterials[i] = glowRenderers[i].material;
				glowRenderers[i].enabled = false;
			}
		}
	}

	public void SetGlowRenderers(float intensity)
	{
		// An intensity at or below 0.0001 hides the renderers rather than drawing a nearly
		// invisible glow.
		bool show = intensity > 0.0001f;
		for (int i = 0; i < glowRenderers.Length; i++)
		{
			if (glowRenderers[i])
			{
				glowRenderers[i].enabled = show;
				if (glowMaterials[i])
					glowMaterials[i].SetFloat(GlowIntensityProperty, intensity);
			}
		}
	}

	public void HideGlowRenderers()
	{
		SetGlowRenderers(0f);
	}

	public void SetArmVisibility(bool visible)
	{
		SetRenderersEnabled(armRenderers, visible);
	}

	public void SetLegVisibility(bool visible)
	{
		SetRenderersEnabled(legRenderers, visible);
	}

	static void SetRenderersEnabled(Renderer[] renderers, bool visible)
	{
		if (renderers == null)
			return;
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i])
				renderers[i].enabled = visible;
		}
	}

	//----------------------------------------------------------------
	// Helpers
	//----------------------------------------------------------------

	// Where the player looks from.
	Transform AimTransform()
	{
		// Falls back to Camera.main, then to this transform.
		if (player != null && player.mainCamera != null)
			return player.mainCamera.transform;
		Camera main = Camera.main;
		return main != null ? main.transform : transform;
	}

	static void SetTrigger(Animator animator, int id)
	{
		// A missing animator is skipped silently.
		if (animator)
			animator.SetTrigger(id);
	}

	static void SetBool(Animator animator, int id, bool value)
	{
		if (animator)
			animator.SetBool(id, value);
	}

	static void SendAction(byte action)
	{
		// Sent only in multiplayer with a live NetPlayerManager.
		if (NetworkManager.IsMultiplayer && NetPlayerManager.Instance)
			NetPlayerManager.Instance.SendPlayerAction(action);
	}
}
