/*
 * Keeps StandardMode and ChallengeMode as opposite flags and pushes one of two preset tuning sets
 * into Enemy's static speed and attack-timing values. The challenge presets are faster and have
 * shorter attack intervals than the standard ones. CheatsManager reads ChallengeMode to suppress
 * cheats.
 */
using UnityEngine;

public class DifficultyManager {

	/// <summary>
	/// These initial values push nothing into Enemy; only SetMode copies a preset across.
	/// </summary>
	public static bool StandardMode = true;
	public static bool ChallengeMode = false;

	public static float StandardEnemyMoveSpeed = 4.0f;
	public static float StandardMinTimeBetweenAttacks = 0.4f;
	public static float StandardMaxTimeBetweenAttacks = 2.8f;
	public static float StandardMinTimeBetweenAttacksAngry = 0.1f;
	public static float StandardMaxTimeBetweenAttacksAngry = 2.0f;

	public static float ChallengeEnemyMoveSpeed = 5.5f;
	public static float ChallengeMinTimeBetweenAttacks = 0.32f;
	public static float ChallengeMaxTimeBetweenAttacks = 2.3f;
	public static float ChallengeMinTimeBetweenAttacksAngry = 0.07f;
	public static float ChallengeMaxTimeBetweenAttacksAngry = 1.2f;

	public static void SetMode(bool challenge) {
		ChallengeMode = challenge;
		// Both flags are written together here so they always stay opposite after a call.
		StandardMode = !challenge;
		if (StandardMode) {
			Enemy.MaxSpeed = StandardEnemyMoveSpeed;
			// The reciprocal is cached alongside the speed: 1/4.0 = 0.25 in standard mode and
			// 1/5.5 ≈ 0.1818 in challenge mode. A zero speed preset would give infinity.
			Enemy.MaxSpeedRCP = 1.0f/StandardEnemyMoveSpeed;
			Enemy.MinTimeBetweenAttacks = StandardMinTimeBetweenAttacks;
			Enemy.MaxTimeBetweenAttacks = StandardMaxTimeBetweenAttacks;
			Enemy.MinTimeBetweenAttacksAngry = StandardMinTimeBetweenAttacksAngry;
			Enemy.MaxTimeBetweenAttacksAngry = StandardMaxTimeBetweenAttacksAngry;
		}
		else {
			Enemy.MaxSpeed = ChallengeEnemyMoveSpeed;
			Enemy.MaxSpeedRCP = 1.0f/ChallengeEnemyMoveSpeed;
			Enemy.MinTimeBetweenAttacks = ChallengeMinTimeBetweenAttacks;
			Enemy.MaxTimeBetweenAttacks = ChallengeMaxTimeBetweenAttacks;
			Enemy.MinTimeBetweenAttacksAngry = ChallengeMinTimeBetweenAttacksAngry;
			Enemy.MaxTimeBetweenAttacksAngry = ChallengeMaxTimeBetweenAttacksAngry;
		}
	}
}
