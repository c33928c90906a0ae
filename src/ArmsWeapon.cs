/*
 * Drives a melee weapon whose child voxel weapons, child rigidbodies and collision are switched on
 * while it attacks and off when it stops. When it is enabled, it resets to the stopped state and
 * starts a coroutine that regularly prunes old entries from enemyHits. Hit turns one body-part
 * contact into damage, knockback, shock, wound effects, a knockdown roll, a possible explosion and
 * sounds. Whether an enemy is holding the weapon decides the path: the player's powerups and
 * modifiers apply only when no enemy holds it, and an enemy holder's damage multiplier applies
 * otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArmsWeapon : WeaponBase
{
	public bool forcePlayerForwardForKnockback;

	[NonSerialized]
	public bool isKick;
	/// <summary>
	/// Chance of a minor blunt wound effect on non-player hits; 0.5 gives it to roughly half of
	/// them.
	/// </summary>
	const float NonPlayerBloodChance = 0.5f;

	private void OnEnable()
	{
		held = true;
		// Resets the weapon so that, once re-enabled, it starts with children disabled, no
		// rigidbodies added, zero hit force and collision off.
		StopAttacking();
		for (int i = 0; i < voxelWeapons.Length; i++)
		{
			// Each child points back to this weapon and stays disabled until an attack starts.
			voxelWeapons[i].parentWeapon = this;
			voxelWeapons[i].enabled = false;
		}

		impactEffects = GetComponent<ImpactEffects>();
		StartCoroutine(CheckEnemyHitTimings());
	}

	IEnumerator CheckEnemyHitTimings()
	{
		// The random offset is fixed per run of the coroutine, so pruning happens every 1 to 2
		// seconds, for example every 1.4 seconds if randomF is 0.4.
		float randomF = UnityEngine.Random.Range(0f, 1f);
		while (enabled)
		{
			yield return new WaitForSeconds(1f + randomF);
			int numEnemyHits = enemyHits.Count;
			for (int i = 0; i < numEnemyHits; i++)
			{
				// Stale entries are removed, and i-- with the recount keeps the index on the entry
				// that shifted into the freed slot; with 3 entries and entry 0 stale, i returns to
				// 0 and the count becomes 2.
				if (Time.time - enemyHits[i].hitTime > TimeBetweenEnemyHits)
				{
					enemyHits.RemoveAt(i);
					i--;
					numEnemyHits = enemyHits.Count;
				}
			}
		}
	}

	public override void StartAttacking()
	{
		isAttacking = true;
		// With playHitSoundOnAttack the sound plays as the swing starts, and Hit then skips its
		// own non-knockdown sound; the head sound takes priority.
		if (playHitSoundOnAttack)
		{
			if (hasHitHeadSound)
			{
				JALVIRIOSoundManager.PlayOneShot(hitHeadSound, transform.position, null, hitVolume, 1f, 50f, 1f, false, JALVIRIOSoundManager.SoundType.Effect);
			}
			else if (hasHitSound)
			{
				JALVIRIOSoundManager.PlayOneShot(hitSound, transform.position, null, hitVolume, 1f, 50f, 1f, false, JALVIRIOSoundManager.SoundType.Effect);
			}
		}

		for (int i = 0; i < voxelWeapons.Length; i++)
		{
			voxelWeapons[i].enabled = true;
		}

		AddChildRigidbodies();
		currentHitForce = hitForce;
		// Collision is enabled only when hitForce is positive.
		SetChildCollision(currentHitForce > 0f);
	}

	public override void StopAttacking()
	{
		isAttacking = false;
		StopWooshSound();
		for (int i = 0; i < voxelWeapons.Length; i++)
		{
			// Children that Unity reports as destroyed are skipped.
			if (voxelWeapons[i])
			{
				voxelWeapons[i].enabled = false;
			}
		}

		RemoveChildRigidbodies();
		currentHitForce = 0f;
		SetChildCollision(false);
	}

	/// <summary>
	/// Same as StartAttacking, except that isAttacking is left unchanged and destroyed children are
	/// skipped.
	/// </summary>
	public override void StartAttackingEnemy()
	{
		if (playHitSoundOnAttack)
		{
			if (hasHitHeadSound)
			{
				JALVIRIOSoundManager.PlayOneShot(hitHeadSound, transform.position, null, hitVolume, 1f, 50f, 1f, false, JALVIRIOSoundManager.SoundType.Effect);
			}
			else if (hasHitSound)
			{
				JALVIRIOSoundManager.PlayOneShot(hitSound, transform.position, null, hitVolume, 1f, 50f, 1f, false, JALVIRIOSoundManager.SoundType.Effect);
			}
		}

		for (int i = 0; i < voxelWeapons.Length; i++)
		{
			if (voxelWeapons[i])
			{
				voxelWeapons[i].enabled = true;
			}
		}

		AddChildRigidbodies();
		currentHitForce = hitForce;
		SetChildCollision(currentHitForce > 0f);
	}

	private void OnCollisionEnter(Collision collision)
	{
	}

	/// <summary>
	/// Returns false only for a player hit from a weapon this player did not last hold; every other
	/// call returns true, even when no enemy is hit.
	/// </summary>
	public override bool Hit(Bodypart bodyPart, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint, bool playerHitting)
	{
		if (playerHitting && !wasLastHeldByThisPlayer) return false;

		if (bodyPart && HitEnemy(bodyPart.enemy))
		{
			Enemy holdingEnemy = characterHolding == null ? null : characterHolding.GetEnemy();

			// See if the player is giving the shocking touch powerup.
			bool shockingTouch = !holdingEnemy && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.ShockingTouch);

			Vector3 knockbackDirection;
			if (forcePlayerForwardForKnockback)
			{
				// Weights of 0.3 keep 70% of the main player's forward direction and blend in 30%
				// of the direction into the surface.
				knockbackDirection = Vector3.Lerp(EntityManager.MainPlayerTransform.forward, -normal, 0.3f);
			}
			else
			{
				knockbackDirection = -normal;
			}

			// Ugly, but modify the damage bonus for playing with the damage powerup
			float damage;
			if (!holdingEnemy && EntityManager.MainPlayer.raging)
			{
				// Rage deals a quarter of original health, at least 1; 100 health gives 25, and 2
				// health gives 1.
				damage = Mathf.Max(1f, bodyPart.enemy.originalHealth * 0.25f);
			}
			else
			{
				damage = UnityEngine.Random.Range(minDamage, maxDamage);
			}


			if (!holdingEnemy && bodyPart.enemy.IsKnockedDown)
			{
				damage *= damageMultiplierForDownedEnemies;
			}


			if (shock || shockingTouch)
			{
				if (bodyPart.severed)
				{
					VoxelObject voxelObject = bodyPart.GetComponent<VoxelObject>();
					voxelObject.Shock(2.3f, true);
				}
				else
				{
					bodyPart.enemy.Shock(2.3f);
				}
			}

			float knockbackForceToUse = knockbackForce;

			if (!holdingEnemy)
			{
				if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.HardHitter))
				{
					// Ugly, but modify the knockback bonus for playing with the hard hitter powerup
					knockbackForceToUse = (knockbackForce < 200f ? knockbackForce + 200f : knockbackForce) * HardHitterForceMultiplier;

					if (isKick)
					{
						// A hard-hitter kick also lifts the knockback upward.
						knockbackDirection.y += 0.3f;
					}
				}
			}

			float currentKnockdownChance = shockingTouch ? 1f : knockdownChance;

			if (holdingEnemy)
			{
				damage *= holdingEnemy.attackDamageMultiplier;
			}

			// value * 0.5 - 0.5 lies between -0.5 and 0, so the impact animation ranges from 50%
			// to 100% of impactAnimationAmount.
			bodyPart.Hit(damage, hitFromPoint, point, knockbackDirection, knockbackForceToUse, impactAnimationAmount +
				(UnityEngine.Random.value * 0.5f - 0.5f) * impactAnimationAmount, this);

			if (playerHitting)
			{
				EntityManager.BluntWoundEffect(bodyPart.transform, point, normal, true);
			}
			else
			{
				if (UnityEngine.Random.value < NonPlayerBloodChance)
				{
					EntityManager.BluntWoundEffectMinor(bodyPart.transform, point, normal, true);
				}
			}

			var randomValueForKnockdown = UnityEngine.Random.value;
			// Knockdown succeeds when the roll is at or below the chance, so shocking touch's
			// chance of 1 always succeeds.
			bool shouldKnockdownEnemy = randomValueForKnockdown - currentKnockdownChance <= 0f;

			// Kicks cannot knock down until kickCooldown reaches 1, unless shocking touch applies;
			// a successful kick knockdown below resets the cooldown.
			if (isKick && !shockingTouch && CharacterManager.player.kickCooldown < 1f)
			{
				shouldKnockdownEnemy = false;
			}

			// The && makes Knockdown run only after a successful roll, and knockedDown also needs
			// Knockdown to return true.
			bool knockedDown = shouldKnockdownEnemy && 
							   bodyPart.enemy.Knockdown(knockbackDirection * knockbackForceToUse, point, true);

			if (bodyPart.enemy.IsDeadOrWillDie())
			{
				if (holdingEnemy)
				{
					// Kills by an enemy-held weapon clear addPowerOnDeath, and they explode only
					// when the holder has explodeOnHits.
					bodyPart.enemy.addPowerOnDeath = false;
					if (holdingEnemy.explodeOnHits)
					{
						bodyPart.Explode(explodeVoxelForceMin, explodeVoxelForceMax, hitFromPoint, UnityEngine.Random.value < 0.2f, false,
							explodeVoxelSize);
					}
				}
				else
				{
					float explodeChance = explodeVoxelChance;
					if (shockingTouch)
					{
						// Shocking touch raises the explode chance to 0.8 for killed enemies.
						explodeChance = 0.8f;
					}

					var randomValue = UnityEngine.Random.value;

					// See if we should explode the body part
					if (randomValue - explodeChance <= 0f)
					{
						bodyPart.Explode(explodeVoxelForceMin, explodeVoxelForceMax, hitFromPoint, UnityEngine.Random.value < 0.2f, false,
							explodeVoxelSize);
					}
				}
			}

			if (knockedDown)
			{
				if (isKick && !CheatsManager.AlwaysKOKick)
				{
					CharacterManager.player.kickCooldown = 0f;
				}
			}

			// Play a hit sound
			if (knockedDown && hasHitKnockdownSound)
			{
				// The knockdown sound replaces the normal hit sounds; those play here only when
				// they did not already play at swing start.
				JALVIRIOSoundManager.PlayOneShot(hitKnockdownSound, point, null, hitVolume, 1f, 50f, 1f, false, JALVIRIOSoundManager.SoundType.Effect);
			}
			else
			{
				if (!playHitSoundOnAttack)
				{
					if (hasHitHeadSound && bodyPart.isHead)
					{
						JALVIRIOSoundManager.PlayOneShot(hitHeadSound, point, null, hitVolume, 1f, 50f, 1f, false, JALVIRIOSoundManager.SoundType.Effect);
					}
					else if (hasHitSound)
					{
						JALVIRIOSoundManager.PlayOneShot(hitSound, point, null, hitVolume, 1f, 50f, 1f, false, JALVIRIOSoundManager.SoundType.Effect);
					}
					else
					{
						JALVIRIOSoundManager.GetRandomImpactSound(surfaceType, JALVIRIOSoundManager.SurfaceType.Flesh);
					}
				}
			}
		}

		// The woosh is stopped on every call that is not rejected, misses included.
		StopWooshSound();
		return true;
	}
}
